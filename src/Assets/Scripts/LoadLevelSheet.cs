/*
 * On activation, unloads all loaded bundles and then loads the Levelloader scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadLevelSheet : MenuSheet {
	public override void ActivateSheet() {
		base.ActivateSheet();
		SSBundleManager.Instance.UnloadAll();
		SceneManager.LoadScene("Levelloader");
	}
}
