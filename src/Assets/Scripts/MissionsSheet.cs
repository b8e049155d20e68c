/*
 * Builds and drives the mission picker for the current vehicle: one scrollable item per level,
 * each holding a row of mission toggles. Awake hooks the panel's scroll event to OnMove and the
 * centering helper's finish event to OnCenterLevel, so scrolling keeps _vehicle.ActiveLevel on the
 * nearest level and ending a scroll sets which buttons are enabled. ActivateSheet must run before
 * any of these handlers, because it fills _levels and, through RefreshData, _vehicle. Toggling a
 * mission records it as the player's active mission, and OnNextButton saves, picks the scene and
 * sends the player to input setup, gearbox setup or the next sheet.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class MissionsSheet : MenuSheet {
    // Inspector properties
    public UICenterOnChild CoC;
    public UIButton NextButton;
    public UILabel LevelName;
    public UIButton DayNightBtn;
    public UISprite DayNightSprite;
    public UIButton WeatherBtn;
    public UISprite WeatherSprite;
    public GameObject[] BackGroundVehicles;
    public SelectInputSheet InputSheet;
    public GearboxSheet Gearbox;
    public GameObject LevelItemPrefab;

    // Member variables
    private UIPanel _panel;
    private Transform _transf;
    private List<Transform> _levels;
    private VehicleProperties _vehicle;

    protected override void Awake() {
        base.Awake();

        // Cached transform; nothing else in this class reads it.
        _transf = transform;

        // The scroll event comes from the panel that clips the level grid, which is looked up from
        // the centering helper's parents.
        _panel = NGUITools.FindInParents<UIPanel>(CoC.gameObject);
        _panel.onClipMove += OnMove;

        CoC.onFinished += OnCenterLevel;
    } // Awake()

    public override void ActivateSheet() {
        base.ActivateSheet();

        // Disable all background vehicles for performance
        for (int i = 0; i < BackGroundVehicles.Length; ++i) {
            BackGroundVehicles[i].SetActive(false);
        }

        // Get UIGrid
        UIGrid grid = CoC.GetComponent<UIGrid>();
        // Items left from an earlier activation are collected so they can be removed before the
        // grid is rebuilt.
        _levels = grid.GetChildList();

        // Remove items
        foreach (Transform t in _levels) {
            // DestroyImmediate removes the children at once, so the GetChildList call after
            // Reposition returns only the new items.
            DestroyImmediate(t.gameObject);
        }

        // Add items
        VehicleProperties v = _data.GetVehicle(_local.VehicleID);
        // One item per level of the selected vehicle, so list index i matches v.Levels[i] in
        // RefreshData and the scroll handlers.
        foreach (LevelProperties l in v.Levels) {
            NGUITools.AddChild(grid.gameObject, LevelItemPrefab);
        }

        // Align objects
        GameMode m = v.Levels[0].LevelData.Missions[0].Mode;
        BackGroundVehicles[(m == GameMode.eBus) ? 0 : (m == GameMode.eTaxi) ? 1 : 2].SetActive(true);
        grid.Reposition();
        _levels = grid.GetChildList();

        // Fill in the blanks
        RefreshData();
        // Centering is put off to a coroutine so the grid is laid out before it runs.
        StartCoroutine(InitialSelectMission());
    }

    /// <summary>
    /// Fills each mission toggle from the level data and wires it to OnMissionSelected. Mission j
    /// of level i is locked when the level is locked or j is above MaxMission. For example,
    /// MaxMission 2 leaves missions 0 to 2 open and locks 3 and up. Toggles are only walked as far
    /// as helper.Objects goes, and each needs a matching entry in level.LevelData.Missions.
    /// </summary>
    public void RefreshData() {
        _vehicle = _data.GetVehicle(_local.VehicleID);

        for (int i = 0; i < _levels.Count; ++i) {
            WidgetHelper helper = _levels[i].GetComponent<WidgetHelper>();
            LevelProperties level = _vehicle.Levels[i];

            for (int j = 0; j < helper.Objects.Length; ++j) {
                MissionHelper mission = helper.Objects[j].GetComponent<MissionHelper>();
                // These fields let OnMissionSelected find the level and mission behind whichever
                // toggle fires.
                mission.OnCheckedCallback = OnMissionSelected;

                mission.Mission = level.LevelData.Missions[j];
                mission.MissionIdx = j;
                mission.Level = i;

                UIButton button = mission.GetComponent<UIButton>();
                bool locked = (level.MaxMission < j) || level.Locked;

                // Set correct image to the background
                mission.Locked.SetActive(locked);
                mission.NumberLabel.gameObject.SetActive(!locked);

                // Custom missions show "Make!", free drive shows "Free!", and every other mission
                // shows its 1-based number.
                if (mission.Mission.Custom == true) {
                    mission.NumberLabel.text = "Make!";
                } else if (mission.Mission.Mode == GameMode.eFreedrive) {
                    mission.NumberLabel.text = "Free!";
                } else {
                    mission.NumberLabel.text = (j + 1).ToString();
                }

                button.isEnabled = !locked;

                if (locked == true) {
                    mission.Background.spriteName = "LockedButton";
                } else {
                    mission.Background.spriteName = "Button_128";
                }
            }

            // Only the active level refreshes the header (name, toggle, day/night and weather
            // icons).
            if (_vehicle.ActiveLevel == i) {
                UpdateLevelMissions(level);
            }
        }
    }

    /// <summary>
    /// Any notification still showing is dismissed when leaving the sheet, if a manager is set.
    /// </summary>
    public override void DeactivateSheet() {
        base.DeactivateSheet();

        if (_manager) {
            _manager.Notification.CancelActiveMessage(true);
        }
    }

    IEnumerator InitialSelectMission() {
        // Waits until the end of the frame so the repositioned grid has its final positions before
        // centering on the active level.
        yield return new WaitForEndOfFrame();
        // Select scrolled level
        CoC.CenterOn(_levels[_vehicle.ActiveLevel]);
    }

    /// <summary>
    /// Runs on every scroll move. It finds the level item nearest to the middle of the panel, using
    /// corners 0 and 2 as opposite corners. lby is half the x spacing of the first two items, so at
    /// least two levels are needed. The header then scales by 1 - dist/lby. With a spacing of 400,
    /// lby is 200, and an item 50 away gives a scale of 0.75.
    /// </summary>
    void OnMove(UIPanel panel) {
        // Calculate closest item
        Vector3[] corners = _panel.worldCorners;
        Vector3 center = Vector3.Lerp(corners[0], corners[2], 0.5f);

        float lby = _levels[1].position.x - _levels[0].position.x;
        lby /= 2.0f;

        int closest = -1;
        float dist = float.MaxValue;
        for (int i = 0; i < _levels.Count; ++i) {
            Transform t = _levels[i];
            float d = (center - t.position).sqrMagnitude;

            // Squared distances are enough to pick the nearest item. The true distance is taken
            // only once, for the winner.
            if (dist > d) {
                dist = d;
                closest = i;
            }
        }

        // Run update only on closest item
        if (closest >= 0) {
            dist = (center - _levels[closest].position).magnitude;
            OnUpdateScrollWeights(closest, 1.0f - (dist / lby));
        }
    } // OnMove()

    /// <summary>
    /// Switches the active level as soon as another item becomes nearest, before the scroll
    /// settles. Scaling is skipped when f is not positive, which happens once the nearest item is
    /// half a spacing or more from the middle, so the last positive scale stays in place.
    /// </summary>
    void OnUpdateScrollWeights(int closest, float f) {
        // Check level selection
        if (closest != _vehicle.ActiveLevel) {
            _vehicle.ActiveLevel = closest;
            UpdateLevelMissions(_vehicle.GetActiveLevel());
        }

        // Do neat scale
        if (f > 0.0f) {
            LevelName.transform.localScale = new Vector3(f, f, 1.0f);
            DayNightBtn.transform.localScale = new Vector3(f, f, 1.0f);
            WeatherBtn.transform.localScale = new Vector3(f, f, 1.0f);
        }
    } // OnUpdateScrollWeights()

    /// <summary>
    /// Runs when centering ends. A level counts as playable if it is unlocked and has MaxMission of
    /// at least 0. Only then does it become active and get Next and day/night enabled, and weather
    /// is disabled for LevelID 4 even then. Any other level disables all three buttons. Both cases
    /// refresh the header for the centered level.
    /// </summary>
    void OnCenterLevel() {
        for (int i = 0; i < _levels.Count; ++i) {
            Transform t = _levels[i];

            if (t.gameObject == CoC.centeredObject) {
                LevelProperties l = _vehicle.Levels[i];

                if ((l.MaxMission >= 0) && (false == l.Locked)) {
                    if (_vehicle.ActiveLevel != i) {
                        _vehicle.ActiveLevel = i;
                        // The notification is dismissed only when the active level really changes.
                        _manager.Notification.CancelActiveMessage(true);
                    }
                    NextButton.isEnabled = true;
                    DayNightBtn.isEnabled = true;
                    WeatherBtn.isEnabled = (l.LevelID != 4);
                } else {
                    _manager.Notification.CancelActiveMessage(true);
                    NextButton.isEnabled = false;
                    DayNightBtn.isEnabled = false;
                    WeatherBtn.isEnabled = false;
                }
                UpdateLevelMissions(l);
            }
        }
    }

    /// <summary>
    /// Refreshes the header for a level. The toggle is taken from the item at _vehicle.ActiveLevel,
    /// so it belongs to the active level. It is switched on only if its ActiveMission is within the
    /// unlocked range.
    /// </summary>
    void UpdateLevelMissions(LevelProperties level) {
        LevelName.text = level.LevelData.Name;

        if (false == level.Locked) {
            WidgetHelper helper = _levels[_vehicle.ActiveLevel].GetComponent<WidgetHelper>();
            UIToggle toggle = helper.Objects[level.ActiveMission].GetComponent<UIToggle>();
            toggle.value = level.MaxMission >= level.ActiveMission;
        }

        // The day/night button is shown only for levels that support it, and the weather button is
        // hidden for LevelID 2.
        DayNightBtn.gameObject.SetActive(level.DayNight);
        WeatherBtn.gameObject.SetActive(level.LevelID != 2);

        SetDayNightIcon(level);
        SetWeatherIcon();
    }

    /// <summary>
    /// DayTime 0, 1 and 2 map to auto, day and night. Any other value, or a level without DayNight,
    /// leaves the sprite as it was.
    /// </summary>
    void SetDayNightIcon(LevelProperties level) {
        if (level.DayNight) {
            switch (level.DayTime) {
            case 0: DayNightSprite.spriteName = "Time_Auto"; break;
            case 1: DayNightSprite.spriteName = "Time_Day"; break;
            case 2: DayNightSprite.spriteName = "Time_Night"; break;
            }
        }        
    } // SetDayNightIcon()

    void OnMissionSelected() {
        // Toggles also fire when switched off, so only the newly checked one is handled.
        if (UIToggle.current.value == false) {
            return;
        }

        MissionHelper mh = UIToggle.current.GetComponent<MissionHelper>();

        // Set selected mission as active
        _vehicle.Levels[mh.Level].ActiveMission = mh.MissionIdx;

        // Picking a mission on a level other than the active one scrolls that level's item into
        // the centre.
        if (_vehicle.ActiveLevel != mh.Level) {
            CoC.CenterOn(mh.transform.parent);
        }
        _vehicle.ActiveLevel = mh.Level;

        _local.ActiveMission = mh.Mission;
        // The chosen mission becomes the player's active mission with its success flag cleared.
        _local.ActiveMission.Success = false;

        if (mh.Mission.Custom) {
            _manager.Notification.Add("Build your own route!");
        } else if (mh.Mission.Mode == GameMode.eBus) {
            // Bus and taxi messages use the singular word when MaxStops is 1.
            if (mh.Mission.MaxStops == 1) {
                _manager.Notification.Add(mh.Mission.MaxStops.ToString() + " bus stop!");
            } else {
                _manager.Notification.Add(mh.Mission.MaxStops.ToString() + " bus stops!");
            }
        } else if (mh.Mission.Mode == GameMode.eTaxi) {
            if (mh.Mission.MaxStops == 1) {
                _manager.Notification.Add(mh.Mission.MaxStops.ToString() + " passenger to serve!");
            } else {
                _manager.Notification.Add(mh.Mission.MaxStops.ToString() + " passengers to serve!");
            }
        } else if (mh.Mission.Mode == GameMode.eRace) {
            _manager.Notification.Add("Reach finish in time!");
        } else if (mh.Mission.Mode == GameMode.eFreedrive) {
            _manager.Notification.Add("Free drive!");
        }
    }

    public override void OnNextButton() {

        // Nothing happens if the active level is locked or its chosen mission is above MaxMission.
        if (_vehicle.GetActiveLevel().Locked == true) {
            return;
        }

        if (_vehicle.GetActiveLevel().ActiveMission > _vehicle.GetActiveLevel().MaxMission) {
            return;
        }

        _local.Save(_data);

        // LevelID 2 loads the "TrainingTrack" scene and every other level loads "IW_World".
        if (_vehicle.GetActiveLevel().LevelID == 2) {
            PTSGlobals.NextLevelName = "TrainingTrack";
        } else {
            PTSGlobals.NextLevelName = "IW_World";
        }
        // A player with zero XP goes to input selection first, if that sheet is set. A player with
        // no gearbox chosen goes to the gearbox sheet, which is told to return here. Only then
        // does the normal next step run.
        if (_local.XP == 0 && InputSheet != null) {
            _manager.ActivateSheet(InputSheet);
        } else if (_local.Gearbox == GearboxType.eNone) {
            Gearbox.PrevSheet = this;
            _manager.ActivateSheet(Gearbox);
        } else {
            base.OnNextButton();
        }
    }

    public void OnDayNightButton() {
        LevelProperties level = _vehicle.GetActiveLevel();

        if (level.ActiveMission > level.MaxMission) {
            return;
        }

        // DayTime cycles 0 → 1 → 2 → 0, and each value has its own message.
        if (level.DayTime == 2) {
            level.DayTime = 0;
        } else {
            level.DayTime++;
        }

        switch (level.DayTime) {
        case 0: _manager.Notification.Add("Automatic Day / Night"); break;
        case 1: _manager.Notification.Add("Always Day"); break;
        case 2: _manager.Notification.Add("Always Night"); break;
        }

        // Update Sprite
        SetDayNightIcon(level);
    }

    public void OnWeatherButton() {
        LevelProperties level = _vehicle.GetActiveLevel();

        if (level.ActiveMission > level.MaxMission) {
            return;
        }

        // The rain setting lives on the player, not on the level, so it applies to every level.
        _local.Weather = !_local.Weather;
        if (_local.Weather == true) {
            _manager.Notification.Add("Rain enabled");
        } else {
            _manager.Notification.Add("Rain disabled");
        }

        SetWeatherIcon();
    } // OnWeatherButton()

    /// <summary>
    /// LevelID 4 always shows the rain icon and keeps the weather button disabled, whatever the
    /// player's setting.
    /// </summary>
    protected void SetWeatherIcon() {
        LevelProperties level = _vehicle.GetActiveLevel();

        WeatherBtn.isEnabled = (level.LevelID != 4);
        if ((_local.Weather == true) || (level.LevelID == 4)) {
            WeatherSprite.spriteName = "Rain_Button";
        } else {
            WeatherSprite.spriteName = "Clouds_Button";
        }
    } // SetWeatherIcon()

    
}
