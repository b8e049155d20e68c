/*
 * Shows the player's XP and a coming-soon notice, and plays the main ad if it is ready. Next
 * saves, sets BusPro as the next level and loads the LevelLoader scene.
 */
using UnityEngine;

public class MapSelectionSheet : MenuSheet {

	public UILabel XPValue;

	public override void ActivateSheet() {
		base.ActivateSheet();
		if (_local.MainAdReady) {
			_local.ShowMainAd(true);
		}
		XPValue.text = _local.XP.ToString();
	}

	public override void OnFadeInCompleted() {
		base.OnFadeInCompleted();
		_manager.Notification.Add("Map selection is coming soon!", true);
	}

	public override void OnNextButton() {
		_local.Save(_data);
		PTSGlobals.NextLevelName = "BusPro";
		Application.LoadLevel("LevelLoader");
	}
}
