/*
 * Options menu that mirrors the player's settings into its sliders and toggles when it opens, and
 * writes user changes back to the player through its event handlers. The handlers set _changed,
 * and on close DeactivateSheet saves only if something changed. It also applies the engine quality
 * level, but only if quality differs from the value captured on opening. A development panel,
 * shown only in beta builds, offers unlock, reset and achievement-clearing actions that save or
 * quit straight away.
 */
using UnityEngine;

public class OptionsSheet : MenuSheet {
    // Inspector properties
    public UISlider Music;
    public UISlider SoundFx;
    public UIToggle[] PlayerInput;
    public UIToggle[] Quality;
    public UIToggle[] Gearbox;
    public UIToggle Force512;
    public UIToggle Traffic;

    public GameObject Development;

    // Private properties
    private bool _changed;
    private AudioSource _menuAudio;
    private PTSQuality _quality;

    protected override void Start() {
        base.Start();

        Development.SetActive(PTSGlobals.Beta);
    }

    protected override void Update() {
        base.Update();
    }

    public override void ActivateSheet() {
        base.ActivateSheet();

        Music.value = _local.MusicVolume;
        SoundFx.value = _local.SoundFxVolume;

        // Each toggle array is indexed by the enum's integer value. The Tag on each toggle carries
        // the same value back in the handlers below.
        PlayerInput[(int)_local.InputMode].value = true;
        Quality[(int)_local.GameQuality].value = true;

        // With no gearbox chosen yet, the first gearbox toggle is shown as selected.
        if (_local.Gearbox == GearboxType.eNone) {
            Gearbox[0].value = true;
        } else {
            Gearbox[(int)_local.Gearbox].value = true;
        }

        // Quality as it was on opening, compared on close to decide whether the engine level must
        // change.
        _quality = _local.GameQuality;
        Force512.value = PTSGlobals.Force512MB;
        // The traffic toggle is inverted: checked means traffic is off.
        Traffic.value = !_local.Traffic;
    }

    public override void DeactivateSheet() {
        base.DeactivateSheet();

        if (_changed == true) {
            if (_quality != _local.GameQuality) {
                // Low quality maps to engine quality level 0 and every other setting to 1, with
                // expensive changes applied too.
                if (_local.GameQuality == PTSQuality.eLow) {
                    QualitySettings.SetQualityLevel(0, true);
                } else {
                    QualitySettings.SetQualityLevel(1, true);
                }
            }
            _local.Save(_data);
        }
    }

    #region Event handlers
    public void OnMusicVolumeChanged() {
        // Handlers act only while _sheetVisible is set, so value changes made while it is false
        // neither flag a change nor alter the player.
        if (_sheetVisible) {
            _changed = true;
            _local.MusicVolume = UIProgressBar.current.value;
            GetMenuAudio().volume = _local.MusicVolume;
            // The menu music source is switched off entirely at volumes of 0.01 or less.
            GetMenuAudio().enabled = _local.MusicVolume > 0.01f;
        }
    }

    public void OnSoundFXVolumeChanged() {
        if (_sheetVisible) {
            _changed = true;
            _local.SoundFxVolume = UIProgressBar.current.value;
        }
    }

    public void OnUnlockAll() {
        // XP is set one above the last vehicle's UnlockCost. Every vehicle gets 5000 XP, and every
        // level gets MaxMission 11, which opens missions 0 to 11 in the mission picker, with its
        // chosen mission reset to 0.
        _local.XP = _data.Vehicles[_data.Vehicles.Length - 1].UnlockCost + 1;
        foreach (VehicleProperties vp in _data.Vehicles) {
            vp.XP = 5000;
            foreach (LevelProperties lp in vp.Levels) {
                lp.MaxMission = 11;
                lp.ActiveMission = 0;
            }
        }

        _local.Save(_data);
    }

    public void OnUnlockCars() {
        _local.XP = _data.Vehicles[_data.Vehicles.Length - 1].UnlockCost + 1;
        foreach (VehicleProperties vp in _data.Vehicles) {
            vp.XP = 5000;
        }

        _local.Save(_data);
    }

    public void OnUnlockLevels() {
        foreach (VehicleProperties vp in _data.Vehicles) {
            foreach (LevelProperties lp in vp.Levels) {
                lp.MaxMission = 11;
                lp.ActiveMission = 0;
            }
        }

        _local.Save(_data);
    }

    public void OnResetGame() {
        // Wipes all stored preferences and quits, so the next launch starts from scratch.
        PlayerPrefs.DeleteAll();
        PlayerPrefs.Save();
        Application.Quit();
    }

    public void OnForce512() {
        PTSGlobals.Force512MB = UIToggle.current.value;
    }

    public void OnResetArchievements() {
        AchievementManager.Instance.Clear();
        _local.Save(_data);
        Application.Quit();
    }

    public void OnPlayerInputChanged() {

        // Toggle groups fire for the toggle being switched off as well, so only the newly checked
        // one is handled.
        if (UIToggle.current.value == false) {
            return;
        }

        if (_sheetVisible == false) {
            return;
        }

        // The toggle's Tag supplies both the enum value and the message to show.
        Tag t = UIToggle.current.GetComponent<Tag>();
        _local.InputMode = (InputMode)t.IntValue;
        _manager.Notification.Add(t.StringValue);
        _changed = true;
    }

    public void OnGameQualityChanged() {

        if (UIToggle.current.value == false) {
            return;
        }

        if (_sheetVisible == false) {
            return;
        }

        Tag t = UIToggle.current.GetComponent<Tag>();
        _local.GameQuality = (PTSQuality)t.IntValue;
        _manager.Notification.Add(t.StringValue);
        _changed = true;
    }

    public void OnGearboxChanged() {

        if (UIToggle.current.value == false) {
            return;
        }

        if (_sheetVisible == false) {
            return;
        }

        Tag t = UIToggle.current.GetComponent<Tag>();
        _local.Gearbox = (GearboxType)t.IntValue;
        _manager.Notification.Add(t.StringValue);
        _changed = true;
    }
    #endregion Event handlers

    /// <summary>
    /// Finds the game manager's AudioSource by object name on first use and caches it.
    /// </summary>
    private AudioSource GetMenuAudio() {
        if (_menuAudio == null) {
            _menuAudio = GameObject.Find("_GameManager_").GetComponent<AudioSource>();
        }
        return _menuAudio;
    }

    public void OnTrafficChanged() {
        if (_sheetVisible == false) {
            return;
        }

        _changed = true;
        // Inverted like in ActivateSheet: a checked toggle turns traffic off.
        _local.Traffic = !UIToggle.current.value;
        if (_local.Traffic == true) {
            _manager.Notification.Add("Traffic 'On'");
        } else {
            _manager.Notification.Add("Traffic 'Off'");
        }
    }
}
