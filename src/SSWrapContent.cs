/*
 * Wrap-content list adding RedrawAll, which reruns UpdateItem on every child with index 0.
 */
using UnityEngine;

public class SSWrapContent: UIWrapContent
{
	public void RedrawAll()
	{
		int childCount = transform.childCount;
		for (int i = 0; i < childCount; ++i) {
			Transform t = transform.GetChild(i);
			UpdateItem(t, 0);
		}
	}

}
