/*
 * Custom stop asset whose OppositeSide flag is saved as a one-element list holding 1 or 0.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class IWCustomStop : IWAsset
{
	public bool OppositeSide = false;

	public override object SerializeCustom ()
	{
		int[] ret = new int[] { OppositeSide ? 1 : 0 };
		return new List<int> (ret);
	}

	public override void DeSerializeCustom (object custom)
	{
		IList customIList = custom as IList;
		if (customIList != null) {
			int opposite = System.Convert.ToInt32 (customIList [0]);
			// Any nonzero value counts as the opposite side; a null or non-list value leaves the
			// flag unchanged.
			OppositeSide = opposite == 0 ? false : true;
		}
	}
}
