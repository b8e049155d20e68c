/*
 * Holds one mission entry's data and UI references, and passes OnChecked on to an optional
 * callback.
 */
using UnityEngine;

public class MissionHelper : MonoBehaviour {
	public MissionData Mission;
	public int MissionIdx;
	public int Level;
	public GameObject Locked;
	public UILabel NumberLabel;
	public UISprite Background;
	public SSTools.Callback OnCheckedCallback;

	public void OnChecked() {
		if (OnCheckedCallback != null) {
			OnCheckedCallback();
		}
	}
}
