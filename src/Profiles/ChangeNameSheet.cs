/*
 * Lets the player rename the active profile and optionally set a password, sending both to the
 * server's profile save endpoint and applying the reply to local data. The call path is
 * OnSaveButton, then SaveProfile, then SaveProfileCallback, which may start a second upload
 * handled by OnSendSave. _pwdvalue carries the entered password from the request to its callback
 * and is cleared in both the success and failure branches.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChangeNameSheet : MenuSheet {

	public UIInput ProfileName;
	public UIInput Password;
	public UIButton SaveBtn;
	public SelectSaveSheet SelectSave;

	string _pwdvalue;

	public override void ActivateSheet() {
		base.ActivateSheet();

		ProfileName.value = _local.ActiveProfile.Name;
		ProfileName.defaultText = _local.ActiveProfile.Name;
	}

	public void OnSaveButton() {

		string newname = ProfileName.value;
		// Names of two characters or fewer are rejected before any request is made.
		if (newname.Length < 3) {
			_manager.Notification.Add("Profile name must be at least 3 characters!", true);
			return;
		}

		// A request is sent when the name changed, a password was typed, or the profile is not yet
		// marked saved. The errNoAccess and errNoDeviceSlots replies leave it unsaved, so the next
		// press retries.
		if (newname != _local.ActiveProfile.Name || !string.IsNullOrEmpty(Password.value) || !_local.ActiveProfile.Saved) {
			_local.ActiveProfile.Saved = false;
			_local.ActiveProfile.Name = newname;
			// An already held password is kept rather than replaced by the field.
			if (string.IsNullOrEmpty(_pwdvalue)) {
				_pwdvalue = Password.value;
			}
			SaveProfile(_local.ActiveProfile);
		}
	}

	void SaveProfile(Profile pro) {
		Dictionary<string, object> data = new Dictionary<string, object>();

		data.Add("uniqueid", pro.UniqueId);
		data.Add("description", SSTools.GetDeviceDescription());

		data.Add("name", pro.Name);
		// The password and the device identifier travel together and only when a password is
		// present. The id is omitted while the profile ID is 0.
		if (string.IsNullOrEmpty(_pwdvalue) == false) {
			data.Add("password", _pwdvalue);
			data.Add("device", SystemInfo.deviceUniqueIdentifier);
		}
		if (pro.ID != 0) {
			data.Add("id", pro.ID);
		}

		// The button stays disabled until SaveProfileCallback runs, which prevents a second
		// overlapping request.
		SaveBtn.isEnabled = false;
		_api.SendRequest("/ptsauth/save/", data, SaveProfileCallback, null);
	}

	void SaveProfileCallback (APIResponse r) {

		SaveBtn.isEnabled = true;
		Password.value = string.Empty;
		if (r.IsResponseSuccess()) {
			_local.ActiveProfile.Saved = true;
			_local.ActiveProfile.ID = SSTools.GetDictInt("id", r.Dict);
			_local.ActiveProfile.Name = r.Dict["name"] as string;
			_local.ActiveProfile.UniqueId = r.Dict["uniqueid"] as string;
			_local.ActiveProfile.Token = r.Dict["token"] as string;
			ProfileName.value = _local.ActiveProfile.Name;

			// A non-empty server save takes precedence and replaces local progress. Otherwise, a
			// returned save key triggers an upload of the local save with a serial computed from
			// the save, key and offset.
			if (r.Dict.Contains("save") && string.IsNullOrEmpty(r.Dict["save"] as string)==false) {
				if (_local.LoadServerSave(r.Dict, _data, _api.Offset)) {
					_local.Save(_data);
					_manager.Notification.Add("Server save game loaded!", false);
				}
				else {
					_manager.Notification.Add("Unable to load server save game!", false);
				}
			}
			else if (r.Dict.Contains("savekey")) {
				_local.ActiveProfile.SaveKey = r.Dict["savekey"] as string;
				string save = _local.GetSaveForServer(_data);
				Dictionary<string, object> dict = new Dictionary<string, object>();
				dict.Add("save", save);
				dict.Add("ss", LocalPlayer.GetSaveSerial(save, _local.ActiveProfile.SaveKey, _api.Offset));
				dict.Add("id", _local.ActiveProfile.ID);

				_api.SendRequest("/ptsauth/putsave/", dict, OnSendSave, null);
			}

			_manager.Notification.Add("Success!", false);

			if (r.Dict.Contains("info")) {
				_manager.Notification.Add(r.Dict["info"] as string, true);
			}

			_local.Save(_data);
			// The password achievement is granted only when this request carried a password.
			if (!string.IsNullOrEmpty(_pwdvalue)) {
				AchievementManager.Instance.SetProgress("password", true);
			}
			_pwdvalue = null;
		}
		else {
			_pwdvalue = null;
			// On name conflicts and access errors, the profile adopts the identity the server
			// returns. Only the name-taken case marks it saved.
			if (r.Error == "errNameNotAvailable") {
				_manager.Notification.Add("Sorry '" + _local.ActiveProfile.Name + "' is taken!", false);
				_local.ActiveProfile.ID = SSTools.GetDictInt("id", r.Dict);
				_local.ActiveProfile.Name = r.Dict["name"] as string;
				_local.ActiveProfile.UniqueId = r.Dict["uniqueid"] as string;
				_local.ActiveProfile.Token = r.Dict["token"] as string;
				_local.ActiveProfile.Saved = true;
				ProfileName.value = _local.ActiveProfile.Name;
				_local.Save(_data);
			}
			else if (r.Error == "errNoAccess") {
				_manager.Notification.Add("Profile not available!", true);
				_local.ActiveProfile.ID = SSTools.GetDictInt("id", r.Dict);
				_local.ActiveProfile.Name = r.Dict["name"] as string;
				_local.ActiveProfile.UniqueId = r.Dict["uniqueid"] as string;
				_local.ActiveProfile.Token = r.Dict["token"] as string;
				_local.ActiveProfile.Saved = false;
				ProfileName.value = _local.ActiveProfile.Name;
				_local.Save(_data);
			}
			else if (r.Error == "errNoDeviceSlots") {
				_manager.Notification.Add("No free devices for that profile!", true);
				_local.ActiveProfile.ID = SSTools.GetDictInt("id", r.Dict);
				_local.ActiveProfile.Name = r.Dict["name"] as string;
				_local.ActiveProfile.UniqueId = r.Dict["uniqueid"] as string;
				_local.ActiveProfile.Token = r.Dict["token"] as string;
				_local.ActiveProfile.Saved = false;
				ProfileName.value = _local.ActiveProfile.Name;
				_local.Save(_data);
			}
			else {
				_manager.Notification.Add(r.Error, true);
			}
		}
	}

	/// <summary>
	/// Maps the upload result to a notification; unrecognised errors are shown as their raw code.
	/// </summary>
	void OnSendSave(APIResponse r) {
		if (r.IsResponseSuccess()) {
			_manager.Notification.Add("Saved to server!", true);
		}
		else if (r.Error == "errSaveSerial") {
			_manager.Notification.Add("Unable to save, other player playing?", true);
		}
		else if (r.Error == "errNotAvailable") {
			_manager.Notification.Add("Server save game not available!", true);
		}
		else {
			_manager.Notification.Add(r.Error, true);
		}

	}
}
