/*
 * Lets the player choose a gearbox with toggles. Activation checks the toggle for the current
 * setting, a change stores the type from the toggle's Tag and shows its text, and Next saves only
 * if something changed.
 */
using UnityEngine;

public class GearboxSheet : MenuSheet {
	public UIToggle[] Gearbox;

	private bool _changed;
	
	public override void ActivateSheet() {
		base.ActivateSheet();
		_changed = false;
		if (_local.Gearbox == GearboxType.eNone) {
			Gearbox[0].value = true;
		}
		else {
			Gearbox[(int)_local.Gearbox].value = true;
		}
	}

	public void OnGearboxChanged() {
		if (!UIToggle.current.value) {
			return;
		}
		// Changes made before the fade-in completes, such as the toggle set by ActivateSheet,
		// don't count as choices.
		if (!_sheetVisible) {
			return;
		}
		var tag = UIToggle.current.GetComponent<Tag>();
		_local.Gearbox = (GearboxType)tag.IntValue;
		_manager.Notification.Add(tag.StringValue, false);
		_changed = true;
	}
	
	public override void OnNextButton() {
		if (_changed) {
			_local.Save(_data);
		}
		base.OnNextButton();
	}
}
