/*
 * Drives a bus game session on a cell-streamed world. Start loads the level map and sets up
 * weather, shaders and menu buttons, then Update polls the world manager until it is ready and
 * runs OnIWReady once. OnIWReady either lets the base manager start the game or, for custom
 * missions, plays the saved route or opens the route editor. For race missions, loaded checkpoints
 * are recorded by order, passing them extends a countdown, and cell-change events set a flag that
 * makes Update reroute the player toward the next recorded checkpoint. _gameready, _iwready,
 * _spawnPoint and _refreshPath carry state between these callbacks.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Collections.Generic;
using System.Linq;

[Serializable]
public class IWGameManager : BusGameManager
{
    /// <summary>
    /// Grid coordinates of the cell holding a race checkpoint, plus the direction it is entered
    /// from; used as the target for FindRouteToCell.
    /// </summary>
    public class CheckpointData
    {
        public int x;
        public int y;
        public IWDirection entry;

        public CheckpointData(int xx, int yy, IWDirection ent)
        {
            x = xx;
            y = yy;
            entry = ent;
        }
    }

    // Shaders
    [SerializeField]
    public Shader VehicleNightShader;
    [SerializeField]
    public Shader VehicleDayShader;

    private bool _iwready;
    private IWManager _iw;
    private LevelProperties _level;

    // Race
    private int _raceOrder = 0;
    private float _raceEndTime = 0;
    private float _raceStartTime = 0;
    /// <summary>
    /// Keyed by checkpoint order. Only the first checkpoint loaded for each order is kept.
    /// </summary>
    private Dictionary<int, CheckpointData> _chkpntCells = new Dictionary<int, CheckpointData>();
    /// <summary>
    /// Set when the player enters a new cell or passes a checkpoint. It is consumed by Update,
    /// which reroutes, and it is cleared without rerouting by NotifyMovement.
    /// </summary>
    private bool _refreshPath = false;
    /// <summary>
    /// Entry waypoint of the player's current cell, taken from OnCellChanged. ActivateRaceTarget
    /// does nothing while it is null.
    /// </summary>
    protected TrafficWaypoint _cellEntryWaypoint;
    protected IWCell _currentCell;

    /*****************************************************************************/

    protected override void Start()
    {
        base.Start();

        _iw = IWManager.Instance;
        // Low quality allows no NPCs; any other quality allows five.
        _iw.NPCCap = _local.GameQuality == PTSQuality.eLow ? 0 : 5;

        GameMenuHelper gmh = GameMenuHelper.Instance;

        gmh.Wipers.onClick.Add(new EventDelegate(OnWipersButton));
        gmh.Minimap.onClick.Add(new EventDelegate(OnMinimap));
        gmh.RouteMakerBtn.onClick.Add(new EventDelegate(OnRouteMaker));

        // Clears the button's existing handlers, so that from now on it only toggles rain.
        gmh.DevCompleteMission.onClick.Clear();
        gmh.DevCompleteMission.onClick.Add(new EventDelegate(OnStartRain));

        // IW Load World
        VehicleProperties v = GameData.GetVehicle(_local.VehicleID);
        // No active level leaves the world unloaded and skips every level-based setting below.
        _level = v.GetActiveLevel();
        if (_level != null)
        {
            string world = "Assets/Maps/" + _level.LevelData.Map;
            _iw.LoadWorld(world);
        }

        // IW Weather & climate
        IWClimate.Instance.CanRain = (_level != null && _level.LevelID == 4) || _local.Weather;
        IWClimate.Instance.DayLength = 100001;    // day & night - anachronism
        // Set day or night at level load
        IWClimate.Instance.SetTime(0.5f);

        // For this level, rain is switched on at load, and a probability of zero keeps the climate
        // from changing it on its own.
        if (_level != null && _level.LevelID == 4)
        {
            IWClimate.Instance.SetState(true, true);
            IWClimate.Instance.SwitchRain();
            IWClimate.Instance.RainProbability = 0;
        }

        IWClimate.Instance.RainCallback += new SSTools.CallbackArg(OnRainStateChanged);

        // Set custom vehicle shader
        if (v != null)
        {
            PaintProperties p = v.GetActivePaint();
            if (IWClimate.Instance.Night)
            {
                p.Mat.shader = VehicleNightShader;
            }
            else
            {
                p.Mat.shader = VehicleDayShader;
            }
        }

        // Low quality uses asset quality 1; any other quality uses 0.
        _iw.AssetQuality = _local.GameQuality == PTSQuality.eLow ? 1 : 0;

        // Holds the base game back until OnIWReady or PlayCustomRoute sets this flag.
        _gameready = false;
    }

    /// <summary>
    /// args[0] says whether rain is on and args[1] whether it is running. Rain that is on but not
    /// running is started and then paused. Rain that is off is stopped whatever args[1] holds.
    /// </summary>
    private void OnRainStateChanged(object arg)
    {
        object[] args = (object[])arg;
        bool onOff = (bool)args[0];
        bool onOffs = (bool)args[1];

        PTSInputManager p = _localVehicle.GetComponent<PTSInputManager>();
        if (onOff)
        {
            p.StartRain(true);
            if (!onOffs)
            {
                p.PauseRain();
            }
            else
            {
                p.ResumeRain();
            }
        }
        else {
            p.StartRain(false);
        }
    }

    public void OnStartRain()
    {
        // Does nothing until the player's vehicle has spawned.
        if (_localVehicle == null)
            return;

        IWClimate.Instance.SwitchRain();
    }

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void Update()
    {
        base.Update();

        // The countdown only runs while _raceEndTime is positive, that is, between the first
        // checkpoint and the finish.
        if (_gameMode == GameMode.eRace)
        {
            if (_raceEndTime > 0)
            {
                // Above 5 seconds the label is white and from 5 down to 0 it is red. Below zero
                // its colour is left unchanged while the negative time is still shown. For
                // example, 4.26 s left shows as "4.3" in red.
                float remainingTime = (_raceEndTime - Time.time);
                if (remainingTime > 5)
                {
                    TimeLabel.color = Color.white;
                }
                else if (remainingTime > 0)
                {
                    TimeLabel.color = Color.red;
                }
                TimeLabel.text = Math.Round(remainingTime, 1).ToString("N1");      
       
                // Rerouting is done here, one frame after the event that asked for it, so each
                // frame runs at most one route search.
                if (_refreshPath)
                {
                    _refreshPath = false;
                    ActivateRaceTarget(_raceOrder);
                }
            }
        }

        // Polls the world manager every frame until it reports ready, then calls OnIWReady exactly
        // once. Until then the overlay shows the minimap's loading progress.
        if (!_iwready)
        {
            _iwready = IWManager.Instance.IsReady();
            if (_iwready)
            {
                OnIWReady();
            }
            else if(IWMinimap.Instance != null)
            {
                OverlayManager.Instance.SetText("Preparing..." + IWMinimap.Instance.Progress + "%");
            }
        }
    }

    private void OnIWReady()
    {
        OverlayManager.Instance.SetText(string.Empty);

        VehicleProperties v = GameData.GetVehicle(_local.VehicleID);
        // Fetches the level again, because Start may have run before the vehicle's active level
        // was set.
        _level = v.GetActiveLevel();

        if (_level != null && _level.DayNight)
        {
            // DayTime 2 always forces night (SetTime(0)). DayTime 0 uses night only between 22:00
            // and 07:59 local time. Any other value keeps the 0.5 set in Start.
            if (_level.DayTime == 2)
            {
                IWClimate.Instance.SetTime(0);
            }
            else if (_level.DayTime == 0)
            {
                if (System.DateTime.Now.Hour >= 22 || System.DateTime.Now.Hour < 8)
                {
                    IWClimate.Instance.SetTime(0);
                }
            }
        }

        IWClimate.Instance.enabled = true;

        if (_local.RealGameplay)
        {
            if (!_local.ActiveMission.Custom)
            {
                _gameready = true;
            }
            else
            {
                GameMenuHelper gmh = GameMenuHelper.Instance;
                MissionData m = _local.ActiveMission;

                // A custom mission with a stored route starts driving it at once. Without one, the
                // route editor opens and the game stays not ready until a route is played.
                BetterList<int> exit = GameData.GetLevelRoute(_level.LevelID);
                if (exit.Count > 0)
                {
                    PlayCustomRoute(gmh.RouteMaker.ConvertToIWRoute(exit), null);
                }
                else
                {
                    OnRouteMaker();
                }

                gmh.RouteMakerBtn.gameObject.SetActive(true);
            }
        }
        else
        {
            _gameready = true;
        }
    }

    /// <summary>
    /// Both the world and the base manager must be ready before gameplay starts.
    /// </summary>
    protected override bool IsGameReady()
    {
        return _iwready && base.IsGameReady();
    }

    public override bool IsUIReady()
    {
        return _iwready;
    }

    protected override void OnAutoLowQuality()
    {
        // Removes traffic entirely and drops assets to the low-quality setting when the base
        // manager detects poor performance.
        if (TrafficSystem.Instance())
        {
            DestroyObject(TrafficSystem.Instance().gameObject);
        }

        _local.Traffic = false;
        _iw.AssetQuality = 1;
    }

    protected override Transform GetSpawnPoint()
    {
        // A spawn point set by PlayCustomRoute or by the first race checkpoint takes priority over
        // the mission's packed cell.
        if (_spawnPoint != null) return _spawnPoint;

        if (_local.RealGameplay)
        {
            MissionData m = _local.ActiveMission;
            // SpawnPoint packs a cell key. Bits 10 and up hold |x|, bits 2–9 hold |y| (0–255), bit
            // 1 negates x and bit 0 negates y. For example, 3094 = (3<<10)|(5<<2)|2 gives i = -3,
            // j = 5 and the cell "-3_5".
            int i = m.SpawnPoint >> 10;            
            if ((m.SpawnPoint & 2) > 0)
            {
                i = -i;
            }

            int j = (m.SpawnPoint >> 2) & 0xff;            
            if ((m.SpawnPoint & 1) > 0)
            {
                j = -j;
            }

            string cell = i.ToString() + "_" + j.ToString();
            Vector3 shift = IWManager.Instance.InitializeSpawn(cell, IWDirection.IWNorth);
            IWMinimap.Instance.SetMapShift(shift);
        }
        else
        {
            // Test mode            
            Vector3 shift = IWManager.Instance.InitializeSpawn("0_0", IWDirection.IWNorth);
            IWMinimap.Instance.SetMapShift(shift);
        }

        return IWManager.Instance.SpawnPoint;
    }

    protected override void SpawnLocalVehicle(int vehicleID)
    {
        base.SpawnLocalVehicle(vehicleID);

        // Adds IWPlayer only if the spawned vehicle lacks one; PlayCustomRoute respawns vehicles
        // through this method.
        IWPlayer p = _localVehicle.AddMissingComponent<IWPlayer>();

        PTSInputManager v = _localVehicle.GetComponent<PTSInputManager>();
        // The wipers button is shown only for vehicles that have a rain system.
        GameMenuHelper.Instance.Wipers.gameObject.SetActive(v.IsRainSystemAvailable());
    }

    protected override void EditorPrepareBusRoutes()
    {
        IWManager.Instance.BuildRoute(2, IWDestinationType.IWDestination1, 0);
        IWManager.Instance.SetRouteTarget(0);
    }

    protected override void RealPrepareBusRoutes()
    {
        MissionData m = _local.ActiveMission;
        if (!m.Custom)
        {
            // Custom missions skip this step because PlayCustomRoute supplies their route.
            IWManager.Instance.BuildRoute(m.MaxStops, IWDestinationType.IWDestination1, 0);
            IWManager.Instance.SetRouteTarget(0);
        }
    }

    public void OnWipersButton()
    {
        PTSInputManager v = _localVehicle.GetComponent<PTSInputManager>();
        // The return value picks the button colour: 2 gives blue, 1 gives green, anything else
        // gives white. UIButton.current is the button whose click is being handled.
        int n = v.OnWipers();

        UIButton btn = UIButton.current;
        if (n == 2)
        {
            btn.defaultColor = Color.blue;
        }
        else if (n == 1)
        {
            btn.defaultColor = Color.green;
        }
        else
        {
            btn.defaultColor = Color.white;
        }        
    }

    private void OnMinimap()
    {
        // Ignored until gameplay is ready, so the minimap cannot be opened during loading or in
        // the route editor.
        if (!_gameready)
            return;
 
        IWMinimap mm = IWMinimap.Instance;
        mm.Show(!mm.IsVisible());

        GameMenuHelper.Instance.Minimap.defaultColor = mm.IsVisible() ? Color.blue : Color.white;
    }

    public void PlayCustomRoute(List<IWManager.IWRouteData> route, BetterList<int> saveroute)
    {
        IWManager iw = IWManager.Instance;
        iw.gameObject.SetActive(true);

        // A non-null saveroute replaces the level's stored route in place and persists the game
        // data. Passing null, as OnIWReady does, plays without saving.
        if (saveroute != null)
        {
            BetterList<int> copy = GameData.GetLevelRoute(_level.LevelID);
            copy.Clear();
            foreach (var val in saveroute)
            {
                copy.Add(val);
            }
            _local.Save(GameData);
        }

        iw.ResetMap();

        // The route must hold at least one entry whose path is not empty; the vehicle spawns at
        // the first path cell, facing opposite to that cell's exit.
        IWManager.IWRouteData first = route[0];
        iw.SetRoute(route);
        iw.SetRouteTarget(0);

        Vector3 shift = iw.InitializeSpawn(first.path[0].key, IWManager.GetOppositeDirection(first.path[0].exit));
        IWMinimap.Instance.SetMapShift(shift);

        _spawnPoint = iw.SpawnPoint;

        MainCamera.GetComponent<AudioListener>().enabled = true;

        // If the game is already running, the bus and its attached sections are destroyed and
        // respawned at the new _spawnPoint. Otherwise, setting _gameready lets the base manager do
        // the first spawn.
        if (_gameready)
        {
            if (_localVehicle != null)
            {
                // Detaches the camera first so that destroying the vehicle does not destroy it as
                // well.
                MainCamera.transform.parent = null;

                BusInputManager b = _localVehicle.GetComponent<BusInputManager>();
                PTSInputManager p = b;
                if (p)
                {
                    _local.DriveCam = p.ActiveCamera;
                }

                if (b != null && b.RearSection != null)
                {
                    DestroyObject(b.RearSection);
                }

                if (b != null && b.MiddleSection != null)
                {
                    DestroyObject(b.MiddleSection);
                }

                DestroyObject(_localVehicle);
                _localVehicle = null;
                SpawnLocalVehicle(_local.VehicleID);
            }

            if (TrafficSystem.Instance() != null)
            {
                TrafficSystem.Instance().gameObject.SetActive(true);
            }
        }
        else
        {
            _gameready = true;
        }

        GameMenuHelper.Instance.AdjustSeatBtn.gameObject.SetActive(true);
        if(_local.IsAds()) _local.ShowBannerAd(true);
    }

    public void OnRouteMaker()
    {
        GameMenuHelper gmh = GameMenuHelper.Instance;
        // The stored route decides what the editor's exit button does. With a saved route, exiting
        // resumes the hidden session. With none, exiting goes to OnExitButton and the seat button
        // is hidden.
        BetterList<int> exit = GameData.GetLevelRoute(_level.LevelID);

        gmh.RouteMaker.ExitBtn.onClick.Clear();
        if (exit.Count > 0)
        {
            gmh.RouteMaker.ExitBtn.onClick.Add(new EventDelegate(ResumeCustomRoute));
            BusInputManager r = _localVehicle.GetComponent<BusInputManager>();
            if (r != null && r.RearSection != null)
            {
                r.RearSection.SetActive(false);
            }
            if (r != null && r.MiddleSection != null)
            {
                r.MiddleSection.SetActive(false);
            }
            // Deactivates rather than destroys, so ResumeCustomRoute can restore the vehicle,
            // world and traffic as they were.
            _localVehicle.gameObject.SetActive(false);
            IWManager.Instance.gameObject.SetActive(false);

            if (TrafficSystem.Instance() != null)
            {
                TrafficSystem.Instance().gameObject.SetActive(false);
            }            
        }
        else
        {
            gmh.RouteMaker.ExitBtn.onClick.Add(new EventDelegate(OnExitButton));
            gmh.AdjustSeatBtn.gameObject.SetActive(false);
        }

        if (IWMinimap.Instance.IsVisible())
        {
            gmh.Minimap.defaultColor = Color.white;
        }

        // Muted while the editor is open; ResumeCustomRoute and PlayCustomRoute turn the listener
        // back on.
        MainCamera.GetComponent<AudioListener>().enabled = false;

        gmh.RouteMaker.Show(exit);
    }

    private void ResumeCustomRoute()
    {
        GameMenuHelper gmh = GameMenuHelper.Instance;
        gmh.RouteMaker.Hide();

        // Reverses the deactivation done by OnRouteMaker in the same order: sections, vehicle,
        // world, then traffic.
        BusInputManager r = _localVehicle.GetComponent<BusInputManager>();
        if (r != null && r.RearSection != null)
        {
            r.RearSection.SetActive(true);
        }
        if (r != null && r.MiddleSection != null)
        {
            r.MiddleSection.SetActive(true);
        }
        _localVehicle.gameObject.SetActive(true);
        IWManager.Instance.gameObject.SetActive(true);

        if (TrafficSystem.Instance() != null)
        {
            TrafficSystem.Instance().gameObject.SetActive(true);
        }

        MainCamera.GetComponent<AudioListener>().enabled = true;

        GameMenuHelper.Instance.AdjustSeatBtn.gameObject.SetActive(true);
        if(_local.IsAds()) _local.ShowBannerAd(true);
    }

    public override void EnableCharacter(bool enable, bool input)
    {
        base.EnableCharacter(enable, input);

        // The minimap button follows character visibility, and the map itself is always hidden
        // here, so its button colour is reset to match.
        GameMenuHelper.Instance.Minimap.gameObject.SetActive(enable);
        GameMenuHelper.Instance.Minimap.defaultColor = Color.white;
        if (IWMinimap.Instance)
        {
            IWMinimap.Instance.Show(false);
        }
    }

    private void OnEnable()
    {
        // Subscribed only while enabled, so a disabled manager gets no scene callbacks.
        SceneManager.sceneLoaded += SceneManager_sceneLoaded;
    }

    private void OnDisable()
    {
        SceneManager.sceneLoaded -= SceneManager_sceneLoaded;
    }

    private void SceneManager_sceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Applies the level's traffic cap once the traffic sub-scene has loaded and its
        // TrafficSystem exists.
        if (scene.name == this.TrafficSubLevel)
        {
            TrafficSystem.Instance().VehicleLimit = _level.LevelData.TrafficLimit;
        }
    }

    public override void NotifyMovement(TrafficWaypoint tw)
    {
        // Clears a pending reroute before the base class handles the movement.
        if (_refreshPath)
        {
            _refreshPath = false;
        }

        base.NotifyMovement(tw);
    }

    public void OnIWRaceCheckpoint(IWCheckpoint cp)
    {
        // Checkpoints passed out of order are ignored.
        if (_raceOrder != cp.Order) return;

        // The first checkpoint starts the clock with zero time left; its TimeLimit, added below,
        // becomes the initial budget.
        if (_raceOrder == 0)
        {
            _raceStartTime = Time.time;
            _raceEndTime = Time.time;
        }

        if (cp.Finish == true)
        {
            if (_raceOrder != 1)
            {
                Update();   // some races need it [child races in general]
            }            

            // Success means arriving with time to spare. The score is 3 plus twice the rounded
            // remaining seconds, plus the finish reward when _raceOrder is 1. For example, 4.6 s
            // left at order 2 gives 3 + 5*2 = 13.
            bool success = (_raceEndTime - Time.time) >= 0;
            if (success)
            {
                PTSInputManager v = LocalVehicle.GetComponent<PTSInputManager>();
                v.UpdateScore(3 + Mathf.RoundToInt(_raceEndTime - Time.time) * 2 + (_raceOrder == 1 ? cp.Reward : 0));
            }

            OnMissionCompleted(success);

            // Zeroing the end time stops the countdown in Update, and the order moves past the
            // finish.
            _raceEndTime = 0;
            _raceOrder = cp.Order + 1;

            Debug.Log("Finish! [" + (Time.time - _raceStartTime) + "]");
        }
        else if (_raceOrder == cp.Order)
        {            
            // Each checkpoint adds its own time limit to the deadline. For example, with 3 s left
            // and a TimeLimit of 10, 13 s remain.
            _raceEndTime += cp.TimeLimit;

            PTSInputManager v = LocalVehicle.GetComponent<PTSInputManager>();
            v.UpdateScore(cp.Reward);

            _raceOrder = cp.Order + 1;

            _refreshPath = true;
        }
    }

    public bool OnCheckpointLoaded(IWCheckpoint cp)
    {
        // Returns false until the world is ready, and also for checkpoints outside the current
        // race; true means the checkpoint belongs to this race.
        if (!_iwready)
            return false;

        if (_local.RealGameplay)
        {
            MissionData m = _local.ActiveMission;
            if (m.Mode == GameMode.eRace && RaceNumber == cp.RaceNumber)
            {
                // The first race checkpoint loaded while no spawn point exists creates a hidden,
                // unsaved spawn 10 units behind it and 0.5 up, and shows the race timer.
                if (_raceOrder == 0 && _spawnPoint == null)
                {
                    GameObject sprt = new GameObject("spawn");
                    sprt.hideFlags = HideFlags.HideAndDontSave;
                    _spawnPoint = sprt.transform;
                    _spawnPoint.position = cp.Transf.position;
                    _spawnPoint.rotation = cp.Transf.rotation;                    
                    _spawnPoint.Translate(_spawnPoint.forward * -10, Space.World);
                    _spawnPoint.Translate(Vector3.up * 0.5f, Space.World);
                    TimeLabel.gameObject.SetActive(true);
                }

                if (!_chkpntCells.ContainsKey(cp.Order))
                {
                    IWCell cell = cp.GetComponentInParent<IWCell>();

                    // Orientation
                    IWDirection ori = IWDirection.IWNorth;
                    // Picks the axis closest to the checkpoint's forward vector: +X becomes South,
                    // -X North, +Z East, and anything else West. Ties go to the earlier test, in
                    // the order east, west, north.
                    Vector3 check = cp.Transf.forward;
                    float oe = Vector3.Angle(check, new Vector3(1, 0, 0));
                    float ow = Vector3.Angle(check, new Vector3(-1, 0, 0));
                    float on = Vector3.Angle(check, new Vector3(0, 0, 1));
                    float os = Vector3.Angle(check, new Vector3(0, 0, -1));
                    if (oe <= ow && oe <= on && oe <= os)
                    {
                        ori = IWDirection.IWSouth;
                    }
                    else if (ow <= oe && ow <= on && ow <= os)
                    {
                        ori = IWDirection.IWNorth;
                    }
                    else if (on <= oe && on <= ow && on <= os)
                    {
                        ori = IWDirection.IWEast;
                    }
                    else
                    {
                        ori = IWDirection.IWWest;
                    }

                    _chkpntCells.Add(cp.Order, new CheckpointData(cell.X, cell.Y, ori));
                    // Asks Update to recompute the route now that another target is known.
                    _refreshPath = true;
                }

                return true;
            }

            return false;
        }

        if (Mode == GameMode.eRace && cp.RaceNumber == RaceNumber)
        {            
            // In this mode the spawn is made only from the checkpoint with order 0.
            if (_raceOrder == 0 && cp.Order == 0 && _spawnPoint == null)
            {
                GameObject sprt = new GameObject("spawn");
                sprt.hideFlags = HideFlags.HideAndDontSave;
                _spawnPoint = sprt.transform;
                _spawnPoint.position = cp.Transf.position;
                _spawnPoint.rotation = cp.Transf.rotation;                
                _spawnPoint.Translate(_spawnPoint.forward * -10, Space.World);
                _spawnPoint.Translate(Vector3.up * 0.5f, Space.World);
                TimeLabel.gameObject.SetActive(true);
            }

            if (!_chkpntCells.ContainsKey(cp.Order))
            {
                IWCell cell = cp.GetComponentInParent<IWCell>();
                
                // Orientation
                IWDirection ori = IWDirection.IWNorth;
                Vector3 check = cp.Transf.forward;
                Debug.Log(check);
                // Uses thresholds instead of angles: any x beyond ±0.1 decides first, then z above
                // 0.1. For example, forward (0.05, 0, 0.99) gives East and (0, 0, -1) gives West.
                // Unlike the branch above, this one does not request a reroute.
                if (check.x > 0.1f)
                {
                    ori = IWDirection.IWSouth;
                }
                else if (check.x < -0.1f)
                {
                    ori = IWDirection.IWNorth;
                }
                else if (check.z > 0.1f)
                {
                    ori = IWDirection.IWEast;
                }
                else
                {
                    ori = IWDirection.IWWest;
                }

                _chkpntCells.Add(cp.Order, new CheckpointData(cell.X, cell.Y, ori));
            }

            return true;
        }

        return false;
    }

    private void ActivateRaceTarget(int order)
    {
        if (_cellEntryWaypoint == null)
            return;

        // Routes to the checkpoint after `order` if it is recorded, or else to `order` itself. If
        // neither is recorded, the route is left unchanged.
        if (_chkpntCells.ContainsKey(order + 1))
        {
            // Next
            CheckpointData next = _chkpntCells[order + 1];
            IWManager.Instance.FindRouteToCell(next.x, next.y, next.entry, _cellEntryWaypoint, IWDestinationType.IWDestination1, true);
            IWManager.Instance.UpdatePlayerCell(_currentCell, _cellEntryWaypoint);
        }
        else if (_chkpntCells.ContainsKey(order))
        {
            // Current
            CheckpointData curr = _chkpntCells[order];
            IWManager.Instance.FindRouteToCell(curr.x, curr.y, curr.entry, _cellEntryWaypoint, IWDestinationType.IWDestination1, true);
            IWManager.Instance.UpdatePlayerCell(_currentCell, _cellEntryWaypoint);
        }
    }

    protected override void RealPrepareRace()
    {        
        // Routing during the race depends on cell-change events to supply _cellEntryWaypoint.
        IWManager.Instance.OnCellChanged += new SSTools.CallbackArg(OnIWCellChanged);

        MissionData m = _local.ActiveMission;

        // Find missionIndex
        VehicleProperties v = GameData.GetVehicle(LocalTestVehicle);        
        // RaceNumber becomes the index of the active mission in the level's mission list. If no
        // entry matches, the current value is kept, and it is compared with each checkpoint's
        // RaceNumber.
        for (int i = 0; i < _level.LevelData.Missions.Length; ++i)
        {
            if (m == _level.LevelData.Missions[i])
            {
                RaceNumber = i;
                break;
            }
        }


        // Decodes the same packed cell as GetSpawnPoint.
        int i1 = m.SpawnPoint >> 10;
        if ((m.SpawnPoint & 2) > 0)
        {
            i1 = -i1;
        }

        int j = (m.SpawnPoint >> 2) & 0xff;
        if ((m.SpawnPoint & 1) > 0)
        {
            j = -j;
        }

        string cell = i1.ToString() + "_" + j.ToString();
        Vector3 shift = IWManager.Instance.InitializeSpawn(cell, IWDirection.IWNorth);
        IWMinimap.Instance.SetMapShift(shift);
    }

    protected override void EditorPrepareRace()
    {
        _gameMode = GameMode.eRace;
        IWManager.Instance.OnCellChanged += new SSTools.CallbackArg(OnIWCellChanged);
    }

    private void OnIWCellChanged(object arg)
    {
        // args[0] is the new cell and args[1] its entry waypoint. A reroute is requested only when
        // the cell differs from the previous one.
        object[] args = arg as object[];
        IWCell cell = args[0] as IWCell;
        _cellEntryWaypoint = args[1] as TrafficWaypoint;

        _refreshPath = cell != _currentCell;
        _currentCell = cell;
    }

    public override void SuspendNPCs()
    {
        base.SuspendNPCs();

        // Also suspends the NPCs of the cell the player is in, when the player exists and has a
        // cell.
        if (IWPlayer.Instance)
        {
            IWPlayer p = IWPlayer.Instance;
            if (p.Cell != null)
            {
                p.Cell.SuspendNPCs();
            }
        }
    }

    public override void ResumeNPCs()
    {
        base.ResumeNPCs();

        // Resumes the same cell-level NPCs that SuspendNPCs suspends.
        if (IWPlayer.Instance)
        {
            IWPlayer p = IWPlayer.Instance;
            if (p.Cell != null)
            {
                p.Cell.ResumeNPCs();
            }
        }
    }

    public bool NeedFreeRoad(Vector3 pos)
    {
        // Returns false for every position.
        return false;
    }
}
