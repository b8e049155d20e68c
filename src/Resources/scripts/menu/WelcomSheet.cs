/*
 * Main menu welcome sheet. On activation it shows the version and profile name, sets the skybox,
 * shows or hides the Special objects from PTSGlobals.Special bit flags, and starts a timer loop
 * that makes a random character wave. The first activation in a run also initializes achievements
 * and requests the profile's server stats. When that request succeeds, the callbacks chain: the
 * profile is upgraded, saved or left as it is, and each route ends at the server save check. The
 * same response also supplies news notifications, ad configuration, special flags and achievement
 * progress.
 */
using UnityEngine;
using System.Collections.Generic;
using static SSTools;

public class WelcomSheet : MenuSheet
{
	
	public UILabel Version;
	public UILabel ProfileName;
	
	public Animator[] Characters;
	
	public OptionsSheet 	Options;
	public MenuSheet		Leaderboards;
	public MenuSheet		Photos;
	public MenuSheet		Shop;
	public ChangeNameSheet	ChangeProfile;
	public SelectSaveSheet	SelectSave;	// if there is more than one savegame
	
	public MainMenuManager MainMenu;

	public UILabel Lbl;
	
	public Material SkyBox;
	
	public GameObject Special1;
	public GameObject Special2;
	
	public GameObject Achievements;
	
	/// <summary>
	/// Timer for the next wave; it is cancelled on deactivate and on destroy so that OnWaveTimeout
	/// does not keep running.
	/// </summary>
	vp_Timer _waveTimer;
	Animator _activeWave;

	/// <summary>
	/// Static, so it is shared by every instance: achievement setup and the stats request happen
	/// once per run, not once per activation.
	/// </summary>
	static bool gbFirstTime = true;
	public override void ActivateSheet ()
	{
		base.ActivateSheet();
		
		Version.text = PTSGlobals.VERSION;
		ProfileName.text = _local.ActiveProfile.Name;
		
		Achievements.SetActive(_local.Services);
		
		_waveTimer = vp_Timer.In(Random.Range(2f, 10f), OnWaveTimeout);
		
		if (gbFirstTime) {
			gbFirstTime = false;
			AchievementManager.Instance.Initialize(_local.Services);
			_api.SendRequest("/ptsauth/info/" + _local.ActiveProfile.ID + "/stats", null, GetInfoCallback);
		}
				
		if (Special1) {
			// Bit 1 controls Special1 and bit 2 controls Special2, so Special = 3 shows both.
			Special1.SetActive((PTSGlobals.Special & 1) > 0);
		}
		
		if (Special2) {
			Special2.SetActive((PTSGlobals.Special & 2) > 0);
		}
		
		RenderSettings.skybox = SkyBox;
	}
	
	public override void DeactivateSheet ()
	{
		base.DeactivateSheet();

		if (_waveTimer) {
			_waveTimer.Cancel();
			_waveTimer = null;
		}
		
		RenderSettings.skybox = null;
	}
	
	/// <summary>
	/// Raises Wave on a random character, lowers it 0.1 seconds later, and schedules itself again
	/// in 2 to 10 seconds. Characters must not be empty.
	/// </summary>
	void OnWaveTimeout()
	{
		_activeWave = Characters[ Random.Range(0, Characters.Length) ];
		
		_activeWave.SetBool("Wave", true);
		
		vp_Timer.In(0.1f, delegate() {
			if (_activeWave != null) {_activeWave.SetBool( "Wave", false); } } ); 
		
		_waveTimer = vp_Timer.In(Random.Range(2f, 10f), OnWaveTimeout);
	}
	
	protected override void OnDestroy ()
	{
		base.OnDestroy ();
		
		if (_waveTimer) {
			_waveTimer.Cancel();
			_waveTimer = null;
		}
	}
	
	public void OnOptionsButton()
	{
		_manager.ActivateSheet(Options);
	}
	
	public void OnLeaderboardsButton()
	{
		_manager.ActivateSheet(Leaderboards);
		
	}
	
	public void OnPhotosButton()
	{
		_manager.ActivateSheet(Photos);
	}
	
	public void OnShopButton()
	{
		Shop.PrevSheet = this;
		_manager.ActivateSheet(Shop);
	}
	
	public void OnFacebookButton()
	{
		StaticInterop.CallOpenFacebookProfile();
	}
	
	// Needs to be called through player Login
	public void OnAchievementsButton()
	{
		if (_local.Services) {
			Social.ShowAchievementsUI();
		}
	}
	
	public void OnProfileNameChanged()
	{
		string val = UIInput.current.value;
		
		// Names shorter than three characters are dropped without any feedback.
		if (val.Length < 3) {
			return;
		}
		
		if (val != _local.ActiveProfile.Name) {
			// Saved is cleared before the request, so if it fails, the next stats response tries
			// the save again.
			_local.ActiveProfile.Saved = false;
			_local.ActiveProfile.Name = val;
			SaveProfile(_local.ActiveProfile);
		}
	}
	
	void GetInfoCallback(APIResponse r)
	{
		if (r.IsResponseSuccess()) {
			
			// Incase we couldn't upload consumable ID
			if (string.IsNullOrEmpty(_local.ActiveProfile.UniqueId) && _local.ActiveProfile.ID > 0)
			{
				Dictionary<string, object> dict = new Dictionary<string, object>();
				
				dict.Add ("deviceid", SystemInfo.deviceUniqueIdentifier);
				dict.Add ("description", SSTools.GetDeviceDescription());
				dict.Add ("id", _local.ActiveProfile.ID);
				dict.Add ("name", _local.ActiveProfile.Name);
				
				_api.SendRequest("/ptsauth/upgrade/", dict, UpgradeProfileCallback);
			}
			// we could not save the name or there is no id
			else if (!_local.ActiveProfile.Saved) {
				SaveProfile(_local.ActiveProfile);
			}
			else {
				CheckServerSaveGame();
			}
			
			string news = r.Data as string;
			
			if (!string.IsNullOrEmpty(news)) {
				string[] lines = news.Split('\n');
				
				foreach (string line in lines) {
					_manager.Notification.Add(line, true);
				}
			}
			else {
				_manager.Notification.Add("Connected to server!", true);
			}
			
			// adconf and special are read only when the response contains them, so existing values
			// stay otherwise.
			if(r.Dict.Contains("adconf")){
				_local.AdConf = SSTools.GetDictInt("adconf", r.Dict);
			}

			if (r.Dict.Contains("special"))
			{
				PTSGlobals.Special = SSTools.GetDictInt("special", r.Dict);
				
				// While the sheet is visible, the new flags take effect at once instead of on the
				// next activation.
				if (_sheetVisible) {
					if (Special1) {
						Special1.SetActive((PTSGlobals.Special & 1) > 0);
					}

					if (Special2) {
						Special2.SetActive((PTSGlobals.Special & 2) > 0);
					}
				}
				
				// Bit value 4 reinitializes the local profile from _data.
				if ((PTSGlobals.Special & (1 << 2)) > 0) {
					_local.InitializeProfile(_data);
				}
			}
			
			// Server totals for these keys are passed to the achievement manager as progress.
			if (r.Dict.Contains("bus_passengers"))
			{
				int value = SSTools.GetDictInt("bus_passengers", r.Dict);
				AchievementManager.Instance.SetProgress("bus_passengers", value); 
			}
			
			if (r.Dict.Contains("taxi_passengers"))
			{
				int value = SSTools.GetDictInt("taxi_passengers", r.Dict);
				AchievementManager.Instance.SetProgress("taxi_passengers", value); 
			}
			
			if (r.Dict.Contains("distance"))
			{
				int value = SSTools.GetDictInt("distance", r.Dict);
				AchievementManager.Instance.SetProgress("distance", value); 
			}
			
			if (r.Dict.Contains("play_time"))
			{
				int value = SSTools.GetDictInt("play_time", r.Dict);
				AchievementManager.Instance.SetProgress("play_time", value); 
			}

		}
	}
	
	void CheckServerSaveGame()
	{
		// Without a SaveKey, no request is sent and the chain ends here.
		if(!string.IsNullOrEmpty(_local.ActiveProfile.SaveKey)){
			Dictionary<string, object> dict = new Dictionary<string, object>();
				
			dict.Add ("id", _local.ActiveProfile.ID);
			dict.Add ("device", SystemInfo.deviceUniqueIdentifier);
			dict.Add ("savekey", _local.ActiveProfile.SaveKey);
			
			_api.SendRequest("/ptsauth/getsave/", dict, GetSaveCallback);
		}
	}
	
	void GetSaveCallback(APIResponse r)
	{
		if (r.IsResponseSuccess())
		{			
			// After a server save loads, achievements are initialized again from the loaded state
			// and the data is saved locally.
			if(_local.LoadServerSave(r.Dict, _data, _api.Offset))
			{
				AchievementManager.Instance.Initialize(_local.Services);
				_local.Save(_data);
			}
		}
		else if(r.Error == "errNoAccess") {
			_manager.Notification.Add("Unable to access server save game", true);
		}
	}
		
	void UpgradeProfileCallback(APIResponse r)
	{
		if (r.IsResponseSuccess()) {
			_local.ActiveProfile.ID = SSTools.GetDictInt("id", r.Dict);
			_local.ActiveProfile.UniqueId = r.Dict["uniqueid"] as string;
			
			ProfileName.text = _local.ActiveProfile.Name;
			
			_local.Save(_data);
			
			if (!_local.ActiveProfile.Saved) {
				SaveProfile(_local.ActiveProfile);
			}
			else {
				CheckServerSaveGame();
			}
		}
		else {
			// After a failed upgrade the ID is reset to 0, so SaveProfile sends only the unique id
			// and description.
			_local.ActiveProfile.ID = 0;
			SaveProfile(_local.ActiveProfile);
		}
	}
	
	void SaveProfile(Profile pro)
	{
		Dictionary<string, object> dict = new Dictionary<string, object>();
			
		dict.Add ("uniqueid", pro.UniqueId);
		dict.Add ("description", SSTools.GetDeviceDescription());
		
		// Name and id are sent only for a profile that already has a server id.
		if (pro.ID != 0) {
			dict.Add ("name", pro.Name);
			dict.Add ("id", pro.ID);
		}
		
		_api.SendRequest("/ptsauth/save/", dict, SaveProfileCallback);
	}
	
	void SaveProfileCallback(APIResponse r)
	{
		if (r.IsResponseSuccess()) {
			_local.ActiveProfile.Saved = true;

			_local.ActiveProfile.ID = SSTools.GetDictInt("id", r.Dict);
			_local.ActiveProfile.Name = r.Dict["name"] as string;
			_local.ActiveProfile.UniqueId = r.Dict["uniqueid"] as string;
			_local.ActiveProfile.Token = r.Dict["token"] as string;
			
			ProfileName.text = _local.ActiveProfile.Name;

			_local.Save(_data);

			_manager.Notification.Add("Saved", false);
			
			_local.AdOffers.SetUserId(_local.ActiveProfile.ID.ToString());
		}
		else if(r.Error == "errNameNotAvailable") {
			// When the name is taken, the server's returned profile values are accepted and marked
			// saved, so the local name is replaced with the server's.
			_manager.Notification.Add("Sorry '" + _local.ActiveProfile.Name + "' is taken!", false);
			
			_local.ActiveProfile.ID = SSTools.GetDictInt("id", r.Dict);
			_local.ActiveProfile.Name = r.Dict["name"] as string;
			_local.ActiveProfile.UniqueId = r.Dict["uniqueid"] as string;
			_local.ActiveProfile.Token = r.Dict["token"] as string;

			_local.ActiveProfile.Saved = true;
			
			ProfileName.text = _local.ActiveProfile.Name;
			
			_local.Save(_data);
		}
		else {
			_manager.Notification.Add(r.Error, true);
		}

		// Runs after every outcome, so the server save check follows any save attempt.
		CheckServerSaveGame();
	}
	
    public void OnChangeProfile()
	{
		_manager.ActivateSheet(ChangeProfile);
	}
}
