/*
 * Runs one driving session for the bus game: a bus route, a checkpoint race, taxi or free drive.
 * Start loads extra scenes to suit the quality setting, chooses touch or gamepad input, wires the
 * menu buttons and begins streaming the vehicle's paint texture and body meshes. Update waits
 * until those assets have arrived, runs PrepareGameplay once to set the mode, spawn point and
 * route or race, and spawns the vehicle on a later frame, applying the streamed meshes and
 * upgrades. The quit confirmation pauses time and audio, and both quitting and mission completion
 * record Stats before loading the menu through the LevelLoader scene.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Uses the inherited _local settings, MainCamera, _localVehicle and GameData, and adds the
/// bus-specific route, HUD, ads and photo handling.
/// </summary>
public class BusGameManager : CarGameManager
{
    /// <summary>
    /// passenger characters
    /// </summary>
	public GameObject[] Passengers;
    /// <summary>
    /// notification
    /// </summary>
    public SSNotification Notification;
    /// <summary>
    /// score label
    /// </summary>
    public UILabel ScoreLabel;
    /// <summary>
    /// speed label
    /// </summary>
    public UILabel SpeedLabel;
    /// <summary>
    /// time label
    /// </summary>
    public UILabel TimeLabel;
    /// <summary>
    /// replay parent
    /// </summary>
    public GameObject Replay;
    /// <summary>
    /// replay slider
    /// </summary>
    public UISlider ReplaySlider;
    /// <summary>
    /// replay toggle cameras
    /// </summary>
    public UIToggle[] ReplayCameras;
    /// <summary>
    /// replay continue button
    /// </summary>
    public UIButton ReplayContinue;
    /// <summary>
    /// quit confirmation
    /// </summary>
    public GameObject QuitConfirm;
    /// <summary>
    /// change color effect
    /// </summary>
    public Material EffectMaterial;
    /// <summary>
    /// debug label
    /// </summary>
    public UILabel DebugLabel;
    /// <summary>
    /// photo camera
    /// </summary>
    public Camera PhotoCamera;
    /// <summary>
    /// player input
    /// </summary>
    public PlayerInput[] PlayerInput;
    /// <summary>
    /// play mode for test
    /// </summary>
    public GameMode Mode;
    /// <summary>
    /// races available
    /// </summary>
    public CheckpointRace[] Races;
    /// <summary>
    /// cheat - all upgrades enabled
    /// </summary>
    public bool AllUpgrades;

    /// <summary>
    /// Scenes loaded additively in Start: all of them unless quality is low, where only the first
    /// is loaded and only when the device is not low on memory.
    /// </summary>
    public string[] AdditiveLevels;

	/// <summary>
	/// Loaded additively once gameplay is prepared, and only when traffic is enabled and the mode
	/// is not a race.
	/// </summary>
	public string TrafficSubLevel;
    /// <summary>
    /// index of route in mission to play
    /// </summary>
    public int RaceNumber = -1;

    /// <summary>
    /// Ordered route segments, each ending at a bus stop. The route setup methods fill it, and
    /// GetRoute returns this same list.
    /// </summary>
    protected List<BusRouteData> _route = new List<BusRouteData>();
    /// <summary>
    /// Every bus stop trigger in the scene, gathered only when the route is built by BusProRoute;
    /// it stays null for a manual route, which ResetBusStops allows for.
    /// </summary>
    protected BusStopTriggerArea[] _allBusStops;
    protected TrafficWaypoint _beginRoute;
    protected TrafficWaypoint _endRoute;

    /// <summary>
    /// Backing field for Stats, left null until the property is first read.
    /// </summary>
    protected Stats _stats;
    /// <summary>
    /// Time.time at Start; play time is Time.time minus this, rounded to whole seconds.
    /// </summary>
    protected float _gameStartTime;

    protected bool _npcSuspended;
    /// <summary>
    /// Guards SuspendTraffic and ResumeTraffic so that repeated calls reach TrafficSystem only
    /// once.
    /// </summary>
    protected bool _trafficSuspended;
    /// <summary>
    /// Latched once the automatic drop to low quality has happened, so the FPS check stops running.
    /// </summary>
    protected bool _autoLowQuality;
    /// <summary>
    /// Time the current low-FPS streak began; zero means no streak is in progress.
    /// </summary>
    protected float _lowPerfStartTime;

    /// <summary>
    /// Once set, GetSpawnPoint returns this cached point instead of searching the scene again.
    /// </summary>
    protected Transform _spawnPoint;

    /// <summary>
    /// Maps each streaming mesh request to the entry that describes where its mesh goes.
    /// IsMeshesLoaded polls the keys, SpawnLocalVehicle applies them and OnDestroy unloads them.
    /// </summary>
    private Dictionary<SSAssetData, StreamingMeshData> _mad = new Dictionary<SSAssetData, StreamingMeshData>();

    /// <summary>
    /// Reading this property creates and registers a stats entry on the active profile, which is
    /// why OnQuit_Yes checks _stats directly before removing one.
    /// </summary>
    public Stats Stats
    {
        get
        {
            if (_stats == null)
            {
                _stats = global::LocalPlayer.Instance().ActiveProfile.AddStats();
            }
            return _stats;
        }
    }

    /// <summary>
    /// true if gamepad is controller
    /// </summary>
    public bool IsGamepad()
    {
        // A gamepad object exists only when Start found a non-empty first joystick name.
        return _gamepadInput != null;
    }

    protected override void Awake()
    {
        // The UIHelper is cleared here, before OnInitialFadeIn registers this scene's buttons with
        // it.
        base.Awake();

        UIHelper.Instance.Clear();
    }
	
    /// <summary>
    /// start
    /// </summary>
	protected override void Start ()
    {
        base.Start();

        // Non-low quality loads every additive scene and uses a far clip of 260; OnAutoLowQuality
        // may later cut the clip to 125.
        if (_local.GameQuality != PTSQuality.eLow)
        {
            if (AdditiveLevels != null && AdditiveLevels.Length > 0)
            {
                foreach (var level in AdditiveLevels)
                {
                    SceneManager.LoadSceneAsync(level, LoadSceneMode.Additive);
                }
            }
            MainCamera.farClipPlane = 260;
        }
        else if (!PTSGlobals.IsLowMemory() && AdditiveLevels.Length > 0)
        {
            SceneManager.LoadSceneAsync(AdditiveLevels[0], LoadSceneMode.Additive);
        }
        // The photo camera is enabled only while TakePhoto renders.
        PhotoCamera.enabled = false;

        _gameStartTime = Time.time;

        // The screen stays black until OnUIReady starts the fade-in.
        OverlayManager.Instance.SetBlack();

        InitializeAds();

        string[] controllers = Input.GetJoystickNames();
        // An empty first joystick name does not count as a connected gamepad.
        if (controllers.Length > 0 && controllers[0].Length > 0)
        {
            GameObject go = new GameObject("__gamepad__");
            // HideAndDontSave keeps the object across scene loads, so OnDestroy destroys it
            // explicitly.
            go.hideFlags = HideFlags.HideAndDontSave;
            _gamepadInput = go.AddComponent<GamepadPlayerInput>();

            // With a gamepad, every on-screen input object is hidden.
            for (int i = 0; i < this.PlayerInput.Length; i++)
            {
                PlayerInput pi = this.PlayerInput[i];
                pi.gameObject.SetActive(false);
            }
        }
        else
        {
            for (int i = 0; i < this.PlayerInput.Length; i++)
            {
                PlayerInput pi = this.PlayerInput[i];
                // Only the input whose index equals the integer value of InputMode stays active;
                // for example, mode value 1 activates PlayerInput[1] and hides the others.
                pi.gameObject.SetActive((int)_local.InputMode == i);
            }
        }

        PerfStats.ShowStats = PTSGlobals.ShowFPS;
        PerfStats.StatsLabel.gameObject.SetActive(PTSGlobals.ShowFPS);

        _gmh = GameMenuHelper.Instance;
        if (_gmh != null)
        {
            if (PTSGlobals.Beta)
            {
                // The beta-only button sets the score to 9 and completes the mission as a success.
                _gmh.DevCompleteMission.onClick.Add(new EventDelegate(() =>
                {
                    var input = _localVehicle.GetComponent<PTSInputManager>();
                    input.Score = 9;
                    OnMissionCompleted(true);
                }));
            }
            _gmh.DevCompleteMission.gameObject.SetActive(PTSGlobals.Beta);

            _gmh.ExitButton.onClick.Add(new EventDelegate(OnExitButton));
            _gmh.QuitYes.onClick.Add(new EventDelegate(OnQuit_Yes));
            _gmh.QuitNo.onClick.Add(new EventDelegate(OnQuit_No));
            _gmh.PausePhoto.onClick.Add(new EventDelegate(TakeScreenshot));
            _gmh.ReplayPhoto.onClick.Add(new EventDelegate(TakeScreenshot));
            _gmh.DriverCamera.onClick.Add(new EventDelegate(ChangeCamera));
            _gmh.Hazards.onClick.Add(new EventDelegate(OnHazards));
            _gmh.HandBrake.onClick.Add(new EventDelegate(OnHandBrake));
            _gmh.AdjustSeatBtn.onClick.Add(new EventDelegate(OnAdjustSeat));
            // The headlights button may be absent, so it is wired only when present.
            if (_gmh.Headlights != null)
            {
                _gmh.Headlights.onClick.Add(new EventDelegate(ChangeHeadlights));
            }
        }

        VehicleProperties vehicle = GameData.GetVehicle(_local.VehicleID);
        if (vehicle != null)
        {
            PaintProperties paint = vehicle.GetActivePaint();
            // The paint texture is streamed; IsGameReady holds back gameplay until its asset is
            // non-null.
            if (!String.IsNullOrEmpty(paint.Asset))
            {
                _adtex = SSBundleManager.Instance.GetAsset<Texture2D>(paint.Asset, (SSTools.CallbackArg)null);
            }
            if (vehicle.MeshAssets != null && vehicle.MeshAssets.Length > 0)
            {
                for (int i = 0; i < vehicle.MeshAssets.Length; i++)
                {
                    StreamingMeshData smd = vehicle.MeshAssets[i];
                    // Every mesh request shares OnMeshLoaded, which rechecks all requests rather
                    // than the one that finished.
                    SSAssetData sad = SSBundleManager.Instance.GetAsset<Mesh>(smd.BodyAsset, new SSTools.CallbackArg(OnMeshLoaded));
                    _mad.Add(sad, smd);
                }
            }
            else
            {
                // With no streamed meshes there is nothing to wait for, so the flag is set at
                // once.
                _isMeshesLoaded = true;
            }
        }
        // Set last, so IsGameReady can only pass once Start has queued all asset requests.
        _gameready = true;
    }
    /// <summary>
    /// initialize ads
    /// </summary>
    public virtual void InitializeAds()
    {
        // These static events are unsubscribed in OnDestroy.
        StaticInterop._onBannerAdClosed += OnBannerClosed;
        StaticInterop._onBannerAdReady += OnBannerReady;
        // A banner is requested only when ads apply and none is ready yet; OnBannerReady shows it
        // when loading completes.
        if (!_local.BannerAdReady && _local.IsAds())
        {
            _local.LoadBannerAd();
        }
    }

    /// <summary>
    /// Kept in step with the _mad requests by OnMeshLoaded; true from Start when the vehicle has no
    /// mesh assets.
    /// </summary>
    protected bool _isMeshesLoaded;
    /// <summary>
    /// update
    /// </summary>
    protected override void Update()
    {
        base.Update();

        // PrepareGameplay queues the vehicle ID. This check runs before the ready block, so the
        // spawn happens on the Update after preparation, and resetting to -1 first makes it happen
        // once.
        if (_initialized && LocalTestVehicle != -1)
        {
            int vehicleID = LocalTestVehicle;
            LocalTestVehicle = -1;
            SpawnLocalVehicle(vehicleID);
        }

        if (IsGameReady())
        {
            // Runs on the first frame the game is ready, and only then.
            if (!_initialized)
            {
                _initialized = true;
                PrepareGameplay();

				if(_local.Traffic && _gameMode != GameMode.eRace && !String.IsNullOrEmpty(TrafficSubLevel))
					SceneManager.LoadSceneAsync(TrafficSubLevel, LoadSceneMode.Additive);
            }

            // Drops to low quality after FPS stays above 0 and below 20 for more than 3 seconds.
            // For example, FPS 15 first at t=10 starts the streak, still low at t=13.1 switches,
            // and any frame at 20 or more resets the streak.
            if (!_autoLowQuality && _local.GameQuality != PTSQuality.eLow)
            {
                if (PerfStats.FPS > 0 && PerfStats.FPS < 20)
                {
                    if (_lowPerfStartTime > 0)
                    {
                        if (Time.time - _lowPerfStartTime > 3)
                        {
                            _autoLowQuality = true;
                            OnAutoLowQuality();
                        }
                    }
                    else
                    {
                        _lowPerfStartTime = Time.time;
                    }
                }
                else
                    _lowPerfStartTime = 0;
            }
        }


        // UI readiness is polled until it first becomes true, and OnUIReady then runs once.
        if (!_uiready)
        {
            _uiready = IsUIReady();
            if (_uiready)
            {
                OnUIReady();
            }
        }
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape is ignored while the route maker is open; otherwise it toggles the quit
            // confirmation.
            if (GameMenuHelper.Instance.RouteMaker.gameObject.activeSelf)
                return;
            if (QuitConfirm.activeSelf)
            {
                OnQuit_No();
            }
            else
            {
                ShowQuitConfirm();
            }
        }
        // Runs every frame, including while the quit confirmation holds timeScale at 0, because
        // Update does not depend on the time scale.
        SSBundleManager.Instance.Tick();
    }

    /// <summary>
    /// Set at the end of Start; one of the three conditions of IsGameReady.
    /// </summary>
    protected bool _gameready;
    /// <summary>
    /// Set once, when PrepareGameplay first runs.
    /// </summary>
    protected bool _initialized;
    /// <summary>
    /// Latched once IsUIReady first returns true.
    /// </summary>
    protected bool _uiready;

    /// <summary>
    /// hazards called
    /// </summary>
    public void OnHazardsCycle(object arg)
    {
        // The argument is expected to be an object array whose third element is a bool for whether
        // the lights are lit on this blink.
        object[] beh = arg as object[];

        GameMenuHelper gmh = GameMenuHelper.Instance;
        // The sprite turns orange while the hazard lights are lit and white between blinks.
        if ((bool)beh[2])
            gmh.Hazards.GetComponent<UISprite>().color = new Color(1f, 0.6f, 0);
        else
            gmh.Hazards.GetComponent<UISprite>().color = Color.white;
    }

    protected virtual bool IsGameReady()
    {
        // Ready means Start has finished, the paint texture is either absent or loaded, and every
        // streamed mesh has loaded.
        return _gameready && (_adtex == null || _adtex.asset != null) && _isMeshesLoaded;
    }
    protected virtual void OnAutoLowQuality()
    {
        // Stores low quality in the settings, shortens the view distance and switches to Unity's
        // first quality level.
        _local.GameQuality = PTSQuality.eLow;
        MainCamera.farClipPlane = GetLowQualityCameraFarClip();
        QualitySettings.SetQualityLevel(0);
    }
    /// <summary>
    /// Derived managers can override the far clip used after the automatic quality drop.
    /// </summary>
    protected virtual float GetLowQualityCameraFarClip()
    {
        return 125;
    }

    /// <summary>
    /// add score, derived versions limit this (ie no scoing during tutorial)
    /// </summary>
    /// <param name="change">change</param>
    /// <returns>new value after change</returns>
    public virtual int ChangeScore(int change)
    {
        // Here the change is returned as given; overrides decide how much of it applies.
        return change;
    }

    private void OnBannerClosed()
    {
        // After a banner closes it is hidden, and a new one is loaded when ads still apply.
        _local.ShowBannerAd(false);

        if (_local.IsAds())
        {
            _local.LoadBannerAd();
        }
    }
    private void OnBannerReady()
    {
        // A ready banner is not shown while the route maker is open.
        if (GameMenuHelper.Instance.RouteMaker.gameObject.activeSelf)
            return;
        if (_local.IsAds())
        {
            _local.ShowBannerAd(true);
        }
    }
    private void OnUIReady()
    {
        // Fades in half a second after the UI becomes ready; the timer is kept in _fadeInTimer.
        _fadeInTimer = vp_Timer.In(0.5f, new vp_Timer.Callback(() =>
        {
            OverlayManager.Instance.DoFadeIn(new SSTools.Callback(OnInitialFadeIn));
        }));
    }
    private vp_Timer _fadeInTimer;
    private void OnInitialFadeIn()
    {
        if (_local.BannerAdReady && _local.IsAds())
        {
            _local.ShowBannerAd(true);
        }
        // The PlayerInput at the InputMode index is initialized even when a gamepad hid the
        // on-screen inputs.
        PlayerInput[(int)_local.InputMode].Initialize();

        // HUD buttons are registered with UIHelper only after the fade-in, with the dev button
        // added only in beta builds.
        if(PTSGlobals.Beta)
            UIHelper.Instance.Add(_gmh.DevCompleteMission);
        UIHelper.Instance.Add(_gmh.ExitButton);
        UIHelper.Instance.Add(_gmh.DriverCamera);
        UIHelper.Instance.Add(_gmh.Hazards);
        UIHelper.Instance.Add(_gmh.Wipers);
        UIHelper.Instance.Add(_gmh.Headlights);
        UIHelper.Instance.Add(_gmh.HandBrake);
        UIHelper.Instance.Add(_gmh.Minimap);
        UIHelper.Instance.Add(_gmh.RouteMakerBtn);
    }
    virtual public bool IsUIReady()
    {
        // By default the UI is ready once gameplay has been prepared.
        return _initialized;
    }

    private void OnMeshLoaded(object args)
    {
        // The argument is ignored; all requests are rechecked.
        _isMeshesLoaded = IsMeshesLoaded();
    }
    /// <summary>
    /// create game play
    /// </summary>
    virtual public void PrepareGameplay()
    {

        // Real play takes its mode from the active mission, while test runs use the Mode field set
        // on this component.
        if (_local.RealGameplay)
        {
            // Queues the chosen vehicle for the deferred spawn in Update.
            LocalTestVehicle = _local.VehicleID;
            if (_local.ActiveMission.Mode == GameMode.eRoute)
            {
                // The spawn point is resolved before the route is built, because BusProRoute
                // starts from its waypoint; RealPrepareBusRoutes may replace it with a manual
                // route's start.
                _spawnPoint = GetSpawnPoint();
                RealPrepareBusRoutes();
            }
            else if (_local.ActiveMission.Mode == GameMode.eRace)
            {
                RealPrepareRace();
            }
            // Taken from the mission for every mode, including free drive and taxi, which need no
            // preparation here.
            _gameMode = _local.ActiveMission.Mode;
        }
        else
        {
            if (Mode == GameMode.eRoute)
            {
                _spawnPoint = GetSpawnPoint();
                EditorPrepareBusRoutes();
            }
            else if (Mode == GameMode.eTaxi)
            {
                // For a taxi test, the active mission becomes the first mission of the vehicle's
                // active level.
                VehicleProperties vp = GameData.GetVehicle(_local.VehicleID);
                _local.ActiveMission = vp.GetActiveLevel().LevelData.Missions[0];
                _gameMode = GameMode.eTaxi;
            }
            else if(Mode == GameMode.eRace)
            {
                EditorPrepareRace();
            }
            // Runs after the branch, so Mode is the final value even where a branch set _gameMode
            // itself.
            _gameMode = Mode;
        }

        // Races hide the hazards, wipers and headlights buttons; every other mode shows them.
        if (_gmh.Hazards != null)
        {
            _gmh.Hazards.gameObject.SetActive(GetGameMode() != GameMode.eRace);
        }
        if (_gmh.Wipers != null)
        {
            _gmh.Wipers.gameObject.SetActive(GetGameMode() != GameMode.eRace);
        }
        if (_gmh.Headlights != null)
        {
            _gmh.Headlights.gameObject.SetActive(GetGameMode() != GameMode.eRace);
        }

        if (_adtex != null)
        {
            VehicleProperties vp = GameData.GetVehicle(_local.VehicleID);
            // Applies the streamed paint texture to the active paint material's _BaseTex slot.
            vp.GetActivePaint().Mat.SetTexture("_BaseTex", _adtex.AsTexture2D);
        }
    }

    protected SSAssetData _adtex;
    private bool IsMeshesLoaded()
    {
        // Any request without an asset means loading is unfinished; an empty dictionary counts as
        // loaded.
        foreach(SSAssetData sad in _mad.Keys)
        {
            if (sad.asset == null)
                return false;
        }
        return true;
    }
    protected virtual void RealPrepareBusRoutes()
    {
        // BusProRoute is always configured from the spawn waypoint and the mission's stop and
        // distance limits, even when a manual route is used. The spawn point must carry a
        // TrafficWaypoint.
        BusProRoute bpr = GetComponent<BusProRoute>();
        bpr.Begin = _spawnPoint.GetComponent<TrafficWaypoint>();
        bpr.MaxStops = _local.ActiveMission.MaxStops;
        bpr.MaxDistance = _local.ActiveMission.MaxDistance;

        ManualRoutes routes = GetComponent<ManualRoutes>();
        if (routes != null)
        {
            // A manual route is used only when the mission's SpawnPoint is 0 or more and MaxStops
            // is -1; SpawnPoint then indexes the manual route list.
            if (_local.ActiveMission.SpawnPoint >= 0 && _local.ActiveMission.MaxStops == -1)
            {
                ManualBusRoute mbr = routes.Routes[_local.ActiveMission.SpawnPoint];
                _spawnPoint = mbr.Start.transform;

                _beginRoute = mbr.Start;
                _endRoute = mbr.End;

                TrafficWaypoint startwp = mbr.Start;
                // Each segment's path runs from the previous stop's waypoint. With stops A and B,
                // the segments are Start to A, then A to B.
                for (int i = 0; i < mbr.Stops.Length; i++)
                {
                    BusStopTriggerArea stop = mbr.Stops[i].Stop;
                    TrafficWaypoint endwp = mbr.Stops[i].Waypoint;
                    stop.Initialize(Passengers);

                    List<TrafficWaypoint> tws = TrafficWaypoint.FindPath(startwp, endwp);
                    _route.Add(new BusRouteData(endwp, stop, tws));
                    startwp = endwp;
                }
            }
            else
            {
                // Otherwise the route comes from BusProRoute, with each stop matched to the
                // nearest trigger.
                _allBusStops = FindObjectsOfType<BusStopTriggerArea>();
                PrepareRoute();

                foreach (BusRouteData brd in _route)
                {
                    brd.BusStopTrigger.Initialize(Passengers);
                }
            }
        }
        else
        {
            _allBusStops = FindObjectsOfType<BusStopTriggerArea>();
            PrepareRoute();

            foreach (BusRouteData brd in _route)
            {
                brd.BusStopTrigger.Initialize(Passengers);
            }
        }
    }

    protected virtual void EditorPrepareBusRoutes()
    {
        ManualRoutes routes = GetComponent<ManualRoutes>();
        if (routes != null)
        {
            // Test runs pick a random manual route; the upper bound of the integer Random.Range is
            // exclusive, so every index is valid.
            ManualBusRoute mbr = routes.Routes[UnityEngine.Random.Range(0, routes.Routes.Length)];
            _spawnPoint = mbr.Start.transform;

            _beginRoute = mbr.Start;
            _endRoute = mbr.End;

            TrafficWaypoint startwp = mbr.Start;
            for (int i = 0; i < mbr.Stops.Length; i++)
            {
                BusStopTriggerArea stop = mbr.Stops[i].Stop;
                TrafficWaypoint endwp = mbr.Stops[i].Waypoint;
                stop.Initialize(Passengers);

                List<TrafficWaypoint> tws = TrafficWaypoint.FindPath(startwp, endwp);
                _route.Add(new BusRouteData(endwp, stop, tws));
                startwp = endwp;
            }
        }
        else
        {
            BusProRoute bpr = GetComponent<BusProRoute>();
            bpr.Begin = _spawnPoint.GetComponent<TrafficWaypoint>();

            _allBusStops = FindObjectsOfType<BusStopTriggerArea>();
            PrepareRoute();

            // Counts stop names only to log repeats; the counts are not used afterwards.
            Dictionary<string, int> names = new Dictionary<string, int>();

            foreach (BusRouteData brd in _route)
            {
                brd.BusStopTrigger.Initialize(Passengers);

                string bsname = brd.BusStopTrigger.transform.parent.name;
                if(names.ContainsKey(bsname))
                {
                    names[bsname] = names[bsname] + 1;
                    Debug.Log("Duplicate found: " + bsname);
                }
                else
                {
                    names.Add(bsname, 1);
                }
            }
        }
        // PrepareGameplay assigns Mode right after this call, so that value replaces this one.
        _gameMode = GameMode.eBus;
    }

    protected virtual void RealPrepareRace()
    {
        CheckpointRace cr = null;
        // A SpawnPoint of -1 picks a random race; any other value indexes Races directly.
        if(_local.ActiveMission.SpawnPoint == -1)
        {
            cr = Races[UnityEngine.Random.Range(0, Races.Length)];
        }
        else
        {
            cr = Races[_local.ActiveMission.SpawnPoint];
        }
        _spawnPoint = cr.Spawn;
        // The race is given this manager and sets itself up from it.
        cr.Initialize(this);
    }
    protected virtual void EditorPrepareRace()
    {
        // A RaceNumber of -1 means a random race.
        CheckpointRace checkpointRace = Races[RaceNumber == -1 ? UnityEngine.Random.Range(0, Races.Length) : RaceNumber];
        _spawnPoint = checkpointRace.Spawn;
        checkpointRace.Initialize(this);

        _gameMode = GameMode.eRace;
    }

    /// <summary>
    /// Order of choice: the cached point, then an object tagged SpawnPoint, chosen by the mission
    /// index or at random when the index is -1 or there is no mission, then the base class's point
    /// when none is tagged.
    /// </summary>
    protected override Transform GetSpawnPoint()
    {
        if (_spawnPoint != null)
        {
            return _spawnPoint;
        }

        GameObject[] start = GameObject.FindGameObjectsWithTag("SpawnPoint");
        if (start.Length > 0)
        {
            if (_local.ActiveMission != null)
            {
                if (_local.ActiveMission.SpawnPoint == -1)
                    return start[UnityEngine.Random.Range(0, start.Length)].transform;
                return start[_local.ActiveMission.SpawnPoint].transform;
            }
            return start[UnityEngine.Random.Range(0, start.Length)].transform;
        }
        return base.GetSpawnPoint();
    }

    /// <summary>
    /// journey SO for bus
    /// </summary>
    public TrafficWaypoint BeginRoute { get { return _beginRoute; } }

    /// <summary>
    /// return to depo WO
    /// </summary>
    public TrafficWaypoint EndRoute { get { return _endRoute; } set { _endRoute = value; } }

    /// <summary>
    /// return bus stops
    /// </summary>
    /// <returns>list of route info</returns>
	public List<BusRouteData> GetRoute()
    {
        // Returns the live list, not a copy.
        return _route;
    }

    /// <summary>
    /// spawn local vehicle
    /// </summary>
    /// <param name="vehicleID">id</param>

    protected override void SpawnLocalVehicle(int vehicleID)
    {
        // The base class creates the vehicle first; the streamed meshes are then swapped into it.
        base.SpawnLocalVehicle(vehicleID);

        foreach (SSAssetData sad in _mad.Keys)
        {
            StreamingMeshData smd = _mad[sad];
            // The target child is named by BodyMeshObject, or by the asset's name when that field
            // is empty; a missing child is skipped.
            Transform tr = SSTools.FindChildTransform(String.IsNullOrEmpty(smd.BodyMeshObject) ? sad.name : smd.BodyMeshObject, _localVehicle.transform, true);
            if (tr)
            {
                MeshFilter filter = tr.GetComponent<MeshFilter>();
                filter.sharedMesh = sad.AsMesh;

                // The collider also takes the streamed mesh only when BodyAsCollider is set.
                if(smd.BodyAsCollider)
                {
                    MeshCollider mc = tr.GetComponent<MeshCollider>();
                    mc.sharedMesh = sad.AsMesh;
                }
            }
        }

        // For a wrapped prefab, the vehicle reference moves to the main object, the listed objects
        // are detached, and the wrapper is destroyed immediately so the lookups below act on the
        // main object.
        ExtractChildObjects ecg = _localVehicle.GetComponent<ExtractChildObjects>();
        if(ecg != null)
        {
            _localVehicle = ecg.MainObject;
            foreach(var go in ecg.Objects)
            {
                go.transform.parent = null;
            }
            GameObject.DestroyImmediate(ecg.gameObject);
        }

        // A VehicleSpawnHelper is added only to vehicles without a BusInputManager.
        BusInputManager bim = _localVehicle.GetComponent<BusInputManager>();
        if (bim == null)
        {
            _localVehicle.AddComponent<VehicleSpawnHelper>();
        }
        Drivetrain dt = _localVehicle.GetComponent<Drivetrain>();
        Axles ax = _localVehicle.GetComponent<Axles>();
        PTSInputManager ptsi = _localVehicle.GetComponent<PTSInputManager>();
        BusInputManager bi = _localVehicle.GetComponent<BusInputManager>();
        // Upgrade slots 0 to 3 have fixed effects, and AllUpgrades applies all of them. The array
        // is indexed directly, so it needs at least four entries.
        UpgradeProperties[] ups = GameData.Vehicles[vehicleID].Upgrades;

        //perf up 1 shiftspeed
        if (ups[0].Active || AllUpgrades)
        {
            if (dt)
            {
                // Halves the shift time and clamps it to 0.2 to 1: 1.5 becomes 0.75, 0.3 becomes
                // 0.2 and 3 becomes 1.
                dt.shiftTime = Mathf.Clamp(dt.shiftTime / 2, 0.2f, 1f);
            }
        }

        //perf up 2 danger force
        if (ups[1].Active || AllUpgrades)
        {
            if (bi)
            {
                // Triples the bus input's danger force, when the bus input is present.
                bi.DangerForce *= 3f;
            }
        }

        //perf up 3 brakeforce
        if (ups[2].Active || AllUpgrades)
        {
            if (ax)
            {
                // Front brakes are scaled by 1.4 and rear brakes by 1.25, and SetBrakes is called
                // so the new torques take effect.
                ax.frontAxle.brakeFrictionTorque *= 1.4f;
                ax.rearAxle.brakeFrictionTorque *= 1.25f;
                CarDynamics cd = _localVehicle.GetComponent<CarDynamics>();
                cd.SetBrakes();
            }
        }

        //perf up 4 throttle
        if (ups[3].Active || AllUpgrades)
        {
            if (dt)
            {
                // The power multiplier is set to 1.25 rather than scaled, and the throttle time is
                // halved.
                dt.powerMultiplier = 1.25f;
                ptsi.throttleTime /= 2;
            }
        }
        // A gamepad, when present, takes the place of the on-screen input.
        PlayerInput pi = _gamepadInput != null ? _gamepadInput : PlayerInput[(int)_local.InputMode];
        if (_local.RealGameplay)
        {
            // Doors, turn signals and horn appear only in free drive, route and taxi modes; the
            // engine start control is hidden only in races.
            pi.ShowDoors(_local.ActiveMission.Mode == GameMode.eFreedrive || _local.ActiveMission.Mode == GameMode.eRoute || _local.ActiveMission.Mode == GameMode.eTaxi);
            pi.ShowDirections(_local.ActiveMission.Mode == GameMode.eFreedrive || _local.ActiveMission.Mode == GameMode.eRoute || _local.ActiveMission.Mode == GameMode.eTaxi);
            pi.ShowHorn(_local.ActiveMission.Mode == GameMode.eFreedrive || _local.ActiveMission.Mode == GameMode.eRoute || _local.ActiveMission.Mode == GameMode.eTaxi);
            pi.ShowEngineStart(_local.ActiveMission.Mode != GameMode.eRace);
        }
        else
        {
            pi.ShowDoors(Mode == GameMode.eFreedrive || Mode == GameMode.eRoute || Mode == GameMode.eTaxi);
            pi.ShowDirections(Mode == GameMode.eFreedrive || Mode == GameMode.eRoute || Mode == GameMode.eTaxi);
            pi.ShowHorn(Mode == GameMode.eFreedrive || Mode == GameMode.eRoute || Mode == GameMode.eTaxi);
            pi.ShowEngineStart(Mode != GameMode.eRace);
        }

        GameMenuHelper gmh = GameMenuHelper.Instance;
        // The camera label shows the camera index counting from 1.
        gmh.CameraName.text = String.Format("{0}", _local.DriveCam + 1);

        // An unset gearbox is saved as automatic. A gamepad forces automatic for this session
        // only, without changing the saved setting.
        if (_local.Gearbox == GearboxType.eNone)
        {
            _local.Gearbox = GearboxType.eAutomatic;
        }
        GearboxType gt = _local.Gearbox;
        if (_gamepadInput != null)
        {
            gt = GearboxType.eAutomatic;
        }
        if (IWClimate.Instance != null)
        {
            // Headlamps start on at night when a climate system is present.
            ptsi.ShowHeadlamps(IWClimate.Instance.Night);
        }
        // Input is initialized last, after the upgrades have changed the vehicle components.
        ptsi.Initialize(GameData.GetVehicle(vehicleID), pi, _local.DriveCam, (int)gt);
    }
    
    /// <summary>
    /// return to depo for bus
    /// </summary>
    public virtual void NotifyMovement(TrafficWaypoint tw)
    {
        // Stores the latest waypoint passed; LastWaypoint and GetPlayerVehicleWaypoint both return
        // it.
        _lastwaypoint = tw;
    }
    public TrafficWaypoint LastWaypoint
    {
        get
        {
            return _lastwaypoint;
        }
    }

    /// <summary>
    /// npc notify horn for bus
    /// </summary>
    /// <param name="source"></param>
	public void NotifyNPCHorn(Transform source)
    {
	}

    /// <summary>
    /// Set by PrepareGameplay and by the route and race setup methods; GetGameMode returns it.
    /// </summary>
    protected GameMode _gameMode;
    /// <summary>
    /// return mode of gameplay
    /// </summary>
    public GameMode GetGameMode()
    {
        return _gameMode;
    }
    public override void EnableCharacter(bool enable, bool input)
    {
        // Enables or disables the bus input together with the on-screen input and the hazards,
        // headlights, handbrake and wipers HUD.
        base.EnableCharacter(enable, input);
        if (_localVehicle != null)
        {
            BusInputManager bim = _localVehicle.GetComponent<BusInputManager>();
            bim.enabled = enable;
        }
        PlayerInput[(int)_local.InputMode].Show(enable);
        _gmh.Hazards.gameObject.SetActive(enable);
        _gmh.Headlights.gameObject.SetActive(enable);
        _gmh.HandBrakeParent.gameObject.SetActive(enable);
        _gmh.Wipers.gameObject.SetActive(enable);
    }
    /// <summary>
    /// connect all traffic - only used from gui
    /// </summary>
    public void ConnectTraffic()
    {
	}
    /// <summary>
    /// prepare route
    /// </summary>
    private void PrepareRoute()
    {
        // Splits BusProRoute's waypoint list into segments, each closed by a stop waypoint. For
        // w1, w2, s3 (stop), w4, s5 (stop), w6 it gives w1-w2-s3 and w4-s5; w6 after the last stop
        // is dropped.
        _route.Clear();
        List<RouteData> ierd;
        BusProRoute bpr = GetComponent<BusProRoute>();
        ierd = bpr.BuildRoute(out _beginRoute, out _endRoute);
        List<TrafficWaypoint> stp = new List<TrafficWaypoint>();
        foreach (RouteData rd in ierd)
        {
            TrafficWaypoint tw = rd.wp;
            stp.Add(tw);
            if (rd.Stop)
            {
                BusStopTriggerArea btrigger = FindBusStopTriggerArea(tw);
                _route.Add(new BusRouteData(tw, btrigger, stp));
                // A new list is started so that each segment keeps its own waypoints.
                stp = new List<TrafficWaypoint>();
            }
        }
    }
    /// <summary>
    /// Returns the trigger nearest to the waypoint, comparing squared distances, which rank the
    /// same as distances without a square root. Ties keep the first found, and it returns null when
    /// there are no stops.
    /// </summary>
    private BusStopTriggerArea FindBusStopTriggerArea(TrafficWaypoint wp)
    {
        Vector3 wppos = wp.transform.position;
        BusStopTriggerArea bstr = null;
        float minDistance = float.MaxValue;
        foreach (BusStopTriggerArea tr in _allBusStops)
        {
            float dist = (tr.transform.position - wppos).sqrMagnitude;
            if (dist < minDistance)
            {
                bstr = tr;
                minDistance = dist;
            }
        }
        return bstr;
    }
    /// <summary>
    /// build route
    /// </summary>
    public void BuildRoute()
    {
        TrafficWaypoint wp1 = null;
        TrafficWaypoint wp2 = null;
        // Builds a route through BusProRoute; the result and end waypoints are not kept.
        List<RouteData> ierd = GetComponent<BusProRoute>().BuildRoute(out wp1, out wp2);
    }
    /// <summary>
    /// clear route
    /// </summary>
    public void ClearRoute()
    {
        GetComponent<BusProRoute>().Clear();
    }
    public void ResetBusStops()
    {
        // Resets knocked passengers at every gathered stop; nothing happens for manual routes,
        // which leave _allBusStops null.
        if (_allBusStops != null)
        {
            foreach (BusStopTriggerArea bst in _allBusStops)
            {
                bst.ResetKnockedPassengers();
            }
        }
    }

    public void IncTopSpeed()
	{
    }

	public void DecTopSpeed()
	{
    }

	public void CheckTraffic()
	{
	}

    protected void OnDestroy()
    {
        // Unsubscribing keeps the static ad events from calling into this manager after it is
        // destroyed.
        StaticInterop._onBannerAdClosed -= OnBannerClosed;
        StaticInterop._onBannerAdReady -= OnBannerReady;

        // Releases the streamed paint texture and meshes, then forgets the requests.
        SSBundleManager.Instance.Unload(_adtex);
        foreach(SSAssetData sad in _mad.Keys)
        {
            SSBundleManager.Instance.Unload(sad);
        }
        _mad.Clear();
        // The hidden gamepad object would otherwise outlive the scene.
        if (_gamepadInput != null)
            Destroy(_gamepadInput.gameObject);
    }

    public virtual void SuspendNPCs()
    {
        // Only records the state; overrides act on it.
        _npcSuspended = true;
    }
    public virtual void ResumeNPCs()
    {
        _npcSuspended = false;
    }

    public void SuspendTraffic()
    {
        if (_trafficSuspended)
        {
            return;
        }

        _trafficSuspended = true;
        if (TrafficSystem.Instance() != null)
        {
            TrafficSystem.Instance().Suspend();
        }
    }
    public void ResumeTraffic()
    {
        if (!_trafficSuspended)
        {
            return;
        }

        _trafficSuspended = false;
        if (TrafficSystem.Instance() != null)
        {
            TrafficSystem.Instance().Resume();
        }
    }

    public void OnExitButton()
    {
        ShowQuitConfirm();
    }
    protected void ShowQuitConfirm()
    {
        // Pausing sets timeScale to 0 and pauses audio; the confirmation's widgets are added to
        // UIHelper until it closes.
        QuitConfirm.SetActive(true);
        UIHelper.Instance.AddAll(QuitConfirm.transform, true);
        Time.timeScale = 0;
        AudioListener.pause = true;
    }

    public void OnQuit_Yes()
    {
        if (_local.BannerAdReady && _local.IsAds())
        {
            _local.ShowBannerAd(false);
        }
        // Quitting free drive counts as a success with stats recorded. Any other mode discards the
        // stats entry, returns to the start menu and requests an ad on the next level load.
        if (GetGameMode() == GameMode.eFreedrive)
        {
            _local.ActiveMission.Success = true;

            PTSInputManager pi = _localVehicle.GetComponent<PTSInputManager>();

            Stats.Distance = Mathf.RoundToInt(pi.TravelDistance);
            Stats.GameCount = 1;
            Stats.XP = pi.Score;
            Stats.PlayTime = Mathf.RoundToInt(Time.time - _gameStartTime);

            _local.MenuMode = MenuMode.eCompleted;
        }
        else
        {
            _local.LoadAdOnLevelLoad = true;

            if (_stats != null)
            {
                Local.ActiveProfile.RemoveStats(_stats);
            }
            _local.MenuMode = MenuMode.eStart;
        }
        QuitConfirm.SetActive(false);
        UIHelper.Instance.RemoveAll(QuitConfirm.transform);
        // Time and audio are restored before the fade-out that leads to StartLevelLoad.
        Time.timeScale = 1;
        OverlayManager.Instance.DoFadeOut(new SSTools.Callback(StartLevelLoad));
        AudioListener.pause = false;
    }
    public void OnQuit_No()
    {
        QuitConfirm.SetActive(false);
        UIHelper.Instance.RemoveAll(QuitConfirm.transform);
        Time.timeScale = 1;
        AudioListener.pause = false;
    }

    private void StartLevelLoad()
    {
        if (_localVehicle != null)
        {
            PTSInputManager pim = _localVehicle.GetComponent<PTSInputManager>();
            if (pim != null)
            {
                // The active camera, and for buses the station camera, are stored before settings
                // are saved.
                _local.DriveCam = pim.ActiveCamera;
                BusInputManager bim = pim as BusInputManager;
                if (bim != null)
                {
                    VehicleProperties vp = GameData.GetVehicle(_local.VehicleID);
                    if (vp != null)
                    {
                        vp.StationCam = bim.StationCam;
                    }
                }
            }
        }
        _local.Save(GameData);

        // The menu is reached through the LevelLoader scene, which is told the next level name.
        PTSGlobals.NextLevelName = "menu";
        SceneManager.LoadScene("LevelLoader");
    }

	/// <summary>
	/// mission is over
	/// </summary>
	/// <param name="success">outcome</param>
	public void OnMissionCompleted(bool success)
    {
        // Test runs ignore completion.
        if (!_local.RealGameplay)
            return;

        if (_local.BannerAdReady && _local.IsAds())
        {
            _local.ShowBannerAd(false);
        }
        _local.ActiveMission.Success = success;

        PTSInputManager pi = _localVehicle.GetComponent<PTSInputManager>();

        // Stats come from the vehicle's input manager: distance rounded to whole units, XP from
        // its score and play time from _gameStartTime.
        Stats.Distance = Mathf.RoundToInt(pi.TravelDistance);
        Stats.GameCount = 1;
        Stats.XP = pi.Score;
        Stats.PlayTime = Mathf.RoundToInt(Time.time - _gameStartTime);

        _local.MenuMode = MenuMode.eCompleted;

        if (IWClimate.Instance != null)
        {
            // Only a time of day of exactly 0 counts toward the night missions achievement.
            if(IWClimate.Instance.TimeOfDay == 0f)
            {
                AchievementManager.Instance.AddProgress("night_missions", 1);
            }
        }

        OverlayManager.Instance.DoFadeOut(new SSTools.Callback(StartLevelLoad));
    }

    bool _photoActive;
    public void TakeScreenshot()
    {
        // Ignores requests while a photo is in progress or when there is no photo camera.
        if (_photoActive)
            return;

        if (PhotoCamera == null)
        {
            return;
        }
        _photoActive = true;
        StartCoroutine(TakePhoto());
    }

	private IEnumerator TakePhoto()
	{
        Camera ssc = PhotoCamera;
		// The photo camera copies the main camera's pose, and the capture waits for the end of the
		// frame before rendering.
		ssc.transform.position = Camera.main.transform.position;
		ssc.transform.rotation = Camera.main.transform.rotation;
		yield return new WaitForEndOfFrame();
		ssc.enabled = true;
		// Renders at a fixed 1024x768 with a 24-bit depth buffer into an RGB texture without
		// mipmaps.
		RenderTexture rt = new RenderTexture(1024, 768, 24);
		ssc.targetTexture = rt;
		Texture2D screenShot = new Texture2D(1024, 768, TextureFormat.RGB24, false);
		ssc.Render();
		// ReadPixels copies from the active render texture, so it is set just before the read and
		// cleared afterwards.
		RenderTexture.active = rt;
		screenShot.ReadPixels(new Rect(0, 0, 1024, 768), 0, 0);
		ssc.targetTexture = null;
		RenderTexture.active = null;
		byte[] bytes = screenShot.EncodeToJPG();

		// Only a saved photo counts toward Stats.Photos; either way the player sees a
		// notification.
		if (_local.SavePhoto(bytes, GameData))
		{
			Stats.Photos += 1;
			Notification.Add("Photo saved!", true);
		}
		else
		{
			Notification.Add("Unable to save photo!", true);
		}

        // Both textures are destroyed and the flag cleared, so the next photo can run.
        DestroyImmediate(rt);
		DestroyImmediate(screenShot);
		_photoActive = false;
		ssc.enabled = false;
	}

	public void ChangeCamera()
	{
		if(_localVehicle)
		{
			PTSInputManager ih = (PTSInputManager)_localVehicle.GetComponent (typeof(PTSInputManager));
			// The input manager switches camera and returns the new index, shown counting from 1.
			int index = ih.ChangeCamera ();
			GameMenuHelper gmh = GameMenuHelper.Instance;
			gmh.CameraName.text = String.Format ("{0}", index + 1);
		}
	}

    public void ChangeHeadlights()
    {
        if(_localVehicle)
        {
            PTSInputManager pi = _localVehicle.GetComponent<PTSInputManager>();
            // The button turns green when the headlights are on and white when they are off.
            bool onoff = pi.ChangeHeadlights();
            if(onoff)
            {
                GameMenuHelper gmh = GameMenuHelper.Instance;
                gmh.Headlights.defaultColor = Color.green;
            }
            else
            {
                GameMenuHelper gmh = GameMenuHelper.Instance;
                gmh.Headlights.defaultColor = Color.white;
            }
        }
    }
    public void OnHandBrake()
    {
        if (_localVehicle != null)
        {
            PTSInputManager pi = _localVehicle.GetComponent<PTSInputManager>();
            if (pi)
            {
                // The handbrake label turns red while the brake is engaged.
                bool toggle = pi.ToggleHandBrake();
                GameMenuHelper gmh = GameMenuHelper.Instance;
                UILabel lbl = gmh.HandBrake.GetComponentInChildren<UILabel>();
                lbl.color = toggle ? Color.red : Color.white;
            }
        }
    }
    public void OnHazards()
    {
        if(_localVehicle != null)
        {
            TurnSignals signal = _localVehicle.GetComponent<TurnSignals>();
            // Turning hazards on lights both indicators and subscribes OnHazardsCycle to tint the
            // button on each blink; turning them off resets the button to white.
            if(!signal.Hazards)
            {
                signal.SetDirLights(true, true);
                signal.Hazards = true;
                signal.AddSignalsCallback(new SSTools.CallbackArg(OnHazardsCycle));
            }
            else
            {
                signal.Hazards = false;
                signal.SetDirLights(false, false);
                signal.RemoveSignalsCallback(new SSTools.CallbackArg(OnHazardsCycle));

                GameMenuHelper gmh = GameMenuHelper.Instance;
                gmh.Hazards.defaultColor = Color.white;
                gmh.Hazards.UpdateColor(true);
            }
        }
    }
    /// <summary>
    /// HUD objects hidden for seat adjustment, so that only those are shown again afterwards.
    /// </summary>
    private Dictionary<GameObject, bool> _uistate = new Dictionary<GameObject, bool>();
    private void DisableUIState(GameObject go)
    {
        // Only objects active at that moment are hidden and recorded.
        if (go.activeSelf)
        {
            go.SetActive(false);
            _uistate.Add(go, true);
        }
    }
    /// <summary>
    /// Seat adjustment closes the quit confirmation and unpauses, hides the on-screen input, the
    /// active HUD elements and a visible minimap, then opens the seat panel.
    /// </summary>
    public void OnAdjustSeat()
    {
        PlayerInput[(int)_local.InputMode].gameObject.SetActive(false);
        QuitConfirm.SetActive(false);
        Time.timeScale = 1;
        AudioListener.pause = false;

        GameMenuHelper gmh = GameMenuHelper.Instance;

        _uistate.Clear();
        DisableUIState(gmh.DriverCamera.gameObject);
        DisableUIState(gmh.CameraName.gameObject);
        DisableUIState(gmh.ExitButton.gameObject);
        DisableUIState(gmh.Headlights.gameObject);
        DisableUIState(gmh.Hazards.gameObject);
        DisableUIState(gmh.HandBrakeParent.gameObject);
        DisableUIState(gmh.RouteMakerBtn.gameObject);
        DisableUIState(gmh.Minimap.gameObject);
        DisableUIState(gmh.Wipers.gameObject);
        DisableUIState(gmh.RouteDistance.gameObject);

        IWMinimap iwm = IWMinimap.Instance;
        if (iwm != null)
        {
            if (iwm.IsVisible())
            {
                iwm.Show(false);
                gmh.Minimap.defaultColor = iwm.IsVisible() ? Color.blue : Color.white;
            }
        }

        gmh.AdjustSeat.Show(_localVehicle.GetComponent<PTSInputManager>(), new SSTools.Callback(OnAdjustSeatCompleted));
    }
    private void OnAdjustSeatCompleted()
    {
        // On-screen input returns only when no gamepad is in use, and the recorded HUD objects are
        // shown again.
        PlayerInput[(int)_local.InputMode].gameObject.SetActive(_gamepadInput == null);
        foreach(GameObject go in _uistate.Keys)
        {
            go.SetActive(true);
        }
        _uistate.Clear();
    }

    public void ShowDriverCamera(bool show)
    {
        // Shows or hides the camera label's grandparent, which holds the whole camera control.
        GameMenuHelper.Instance.CameraName.cachedTransform.parent.parent.gameObject.SetActive(show);
    }

    public void UpdateUICamera()
    {
        PTSInputManager pim = _localVehicle.GetComponent<PTSInputManager>();
        int index = pim.GetActiveCamera();
        GameMenuHelper gmh = GameMenuHelper.Instance;
        gmh.CameraName.text = String.Format("{0}", index + 1);
    }

	/// <summary>
	/// Pausing the application opens the quit confirmation; the ad offers are told of both pausing
	/// and resuming.
	/// </summary>
	private void OnApplicationPause(bool pauseStatus)
	{
		if (pauseStatus)
		{
			OnExitButton();
		}
		_local.AdOffers.OnPause(pauseStatus);
	}
    public void DrawDebug(string s)
    {
        // Writes only when a debug label is assigned.
        if (DebugLabel)
        {
            DebugLabel.text = s;
        }
    }
    /// <summary>
    /// The player's position on the traffic network is the last waypoint passed to NotifyMovement.
    /// </summary>
    public override TrafficWaypoint GetPlayerVehicleWaypoint()
    {
        return _lastwaypoint;
    }
    protected TrafficWaypoint _lastwaypoint;

    /// <summary>
    /// Cached in Start and may be null; several methods use it without checking.
    /// </summary>
    protected GameMenuHelper _gmh;

    /// <summary>
    /// Non-null only when Start found a gamepad; many input choices depend on this.
    /// </summary>
    private GamepadPlayerInput _gamepadInput;
}
