/*
 * When a collider tagged IWTrigger enters, it asks the effect manager for effect 2 if Snow, else
 * 1, active when Outdoors.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class IWEffectTrigger : IWAsset
{
	public	bool	Snow = false;
	public	bool	Outdoors = true;
	
	public override void DeSerializeCustom (object custom)
	{
		IList	data = custom as IList;
		Outdoors = Convert.ToInt32(data[0]) > 0;
		Snow = Convert.ToInt32(data[1]) == 2;
	}

	public override object SerializeCustom()
	{
		// Stored as [Outdoors 1/0, Snow 2/1]; on reading, any positive first value means outdoors
		// and only 2 means snow.
		return new List<int>(new int[] { (Outdoors ? 1 : 0), (Snow ? 2 : 1) });
	}

	void	OnTriggerEnter(Collider other)
	{
		IWEffectManager	ge = IWEffectManager.Instance;
		if (ge != null && other.tag == "IWTrigger")
			ge.ActivateEffect(Snow ? 2 : 1, Outdoors);
	}
}
