// The driving scenes as the Unity editor would hold them: the manager, the HUD, the player's input
// panels, the cameras, the ground and the spawn point, and the vehicles' prefabs, with blank placeholder art.
using UnityEngine;

namespace Example
{
    /// <summary>The taxi client's sit-down and stand-up clips: their end events come a second after the
    /// Animator's "SitCar" changes, as the clips' events would.</summary>
    public class SitAnimation : MonoBehaviour
    {
        bool _sitting;
        float _at = -1f;

        void Update()
        {
            bool sit = GetComponent<Animator>().GetBool("SitCar");
            if (sit != _sitting)
            {
                _sitting = sit;
                _at = Time.time + 1f;
            }
            if (_at >= 0f && Time.time >= _at)
            {
                _at = -1f;
                gameObject.SendMessage(_sitting ? "OnCarSitCompleted" : "OnCarStandCompleted");
            }
        }
    }

    public static partial class Scenes
    {
        /// <summary>A HUD button: a sprite with a collider and a label, its click calling the method.</summary>
        static UIButton Button(string name, Transform parent, EventDelegate.Callback click = null, string text = "")
        {
            UIButton b = Add<UIButton>(name, parent);
            b.gameObject.AddComponent<UISprite>();
            b.gameObject.AddComponent<BoxCollider>();
            Label("Label", b.transform, text);
            if (click != null) b.onClick.Add(new EventDelegate(click));
            return b;
        }

        static GameObject Panel(string name, Transform parent)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent);
            return go;
        }

        /// <summary>The training ground: the level's parts, and the roads with their bus stops and route.</summary>
        static void Training()
        {
            BusGameManager bgm = Level<BusGameManager>();
            bgm.gameObject.AddComponent<BusProRoute>();
            TrainingRoads(bgm);
        }

        /// <summary>What every level holds: a flat ground on layer 12, the manager, the cameras, the sun and the
        /// climate, the HUD and the input panels.</summary>
        static T Level<T>() where T : BusGameManager
        {
            GameObject ground = new GameObject("Ground");
            ground.layer = 12;
            BoxCollider floor = ground.AddComponent<BoxCollider>();
            floor.center = new Vector3(0f, -0.5f, 0f);
            floor.size = new Vector3(4000f, 1f, 4000f);

            Light sun = Add<Light>("Sun");
            Camera cam = Add<Camera>("MainCamera");
            cam.tag = "MainCamera";
            cam.gameObject.AddComponent<CameraSmoothFollow>();
            cam.gameObject.AddComponent<CameraFreeView>().enabled = false;
            cam.gameObject.AddComponent<CameraTopFollow>().enabled = false;
            cam.gameObject.AddComponent<TweenTransform>().enabled = false;
            cam.gameObject.AddComponent<AudioListener>();
            // the climate starts before the level's manager, which sets its weather (the city's may rain)
            Climate(sun, cam, typeof(T) == typeof(IWGameManager));

            T bgm = Add<T>("_GameManager_");
            bgm.GameDataPrefab = GameData();
            bgm.AdditiveLevels = new string[0];
            bgm.Races = new CheckpointRace[0];
            bgm.Passengers = new[] { Passenger<NPCMovement>() };
            bgm.TrafficSubLevel = "TrafficSubLevel";
            bgm.DirectionalLight = sun;
            bgm.MainCamera = cam;
            bgm.PhotoCamera = Add<Camera>("PhotoCamera");

            // The HUD sits away from the ground so that its colliders touch nothing.
            Transform hud = new GameObject("HUD").transform;
            hud.position = new Vector3(0f, -1000f, 0f);
            PerformanceStats perf = bgm.gameObject.AddComponent<PerformanceStats>();
            perf.StatsLabel = Label("FPS", hud);
            OverlayManager overlay = Add<OverlayManager>("Overlay", hud);
            overlay.Overlay = Add<TweenAlpha>("Black", overlay.transform);
            overlay.Overlay.duration = 0.5f;
            overlay.Overlay.from = 1f;
            overlay.Overlay.to = 0f;
            overlay.Overlay.enabled = false;
            overlay.Overlay.gameObject.AddComponent<UISprite>();
            Label("Loading", overlay.Overlay.transform);
            overlay.Overlay.gameObject.SetActive(false);

            bgm.Notification = Notification(hud);
            bgm.ScoreLabel = Label("Score", hud, "0");
            bgm.ScoreLabel.gameObject.AddComponent<TweenScale>().enabled = false;
            bgm.SpeedLabel = Label("Speed", hud, "0");
            bgm.TimeLabel = Label("Time", hud);
            bgm.DebugLabel = Label("Debug", hud);

            bgm.Replay = Panel("Replay", hud);
            bgm.ReplaySlider = Add<UISlider>("ReplaySlider", bgm.Replay.transform);
            bgm.ReplayCameras = new[] { Add<UIToggle>("ReplayCamera1", bgm.Replay.transform), Add<UIToggle>("ReplayCamera2", bgm.Replay.transform) };
            bgm.ReplayCameras[0].gameObject.AddComponent<Tag>().IntValue = 0;
            bgm.ReplayCameras[1].gameObject.AddComponent<Tag>().IntValue = 1;
            bgm.ReplayContinue = Button("ReplayContinue", bgm.Replay.transform, null, "Continue");
            bgm.Replay.SetActive(false);

            GameMenuHelper gmh = Add<GameMenuHelper>("GameMenu", hud);
            Transform g = gmh.transform;
            bgm.QuitConfirm = Panel("QuitConfirm", g);
            Label("Question", bgm.QuitConfirm.transform, "Quit the mission?");
            gmh.QuitYes = Button("QuitYes", bgm.QuitConfirm.transform, null, "Yes");
            gmh.QuitNo = Button("QuitNo", bgm.QuitConfirm.transform, null, "No");
            gmh.PausePhoto = Button("PausePhoto", bgm.QuitConfirm.transform, null, "Photo");
            gmh.AdjustSeatBtn = Button("AdjustSeat", bgm.QuitConfirm.transform, null, "Seat");
            bgm.QuitConfirm.SetActive(false);
            gmh.ReplayPhoto = Button("ReplayPhoto", bgm.Replay.transform, null, "Photo");
            gmh.DevCompleteMission = Button("DevComplete", g);
            gmh.ExitButton = Button("Exit", g);
            gmh.DriverCamera = Button("DriverCamera", g);
            gmh.CameraName = Label("CameraName", Panel("CameraIcon", Panel("CameraPanel", g).transform).transform);
            gmh.Hazards = Button("Hazards", g);
            gmh.HandBrakeParent = Panel("HandBrakePanel", g);
            gmh.HandBrake = Button("HandBrake", gmh.HandBrakeParent.transform, null, "P");
            gmh.Headlights = Button("Headlights", g);
            gmh.Wipers = Button("Wipers", g);
            gmh.Minimap = Button("Minimap", g);
            gmh.RouteMakerBtn = Button("RouteMakerBtn", g);
            gmh.RouteDistance = Label("RouteDistance", g);
            gmh.RouteDistance.gameObject.AddComponent<TweenScale>().enabled = false;
            gmh.RequestStop = Panel("RequestStop", g);
            gmh.RequestStop.SetActive(false);
            gmh.PassengerMoving = Add<ObjectAnimation>("PassengerMoving", g);
            Panel("Frame1", gmh.PassengerMoving.transform);
            Panel("Frame2", gmh.PassengerMoving.transform);
            gmh.PassengerMoving.gameObject.SetActive(false);

            gmh.AdjustSeat = Add<AdjustSeatUI>("SeatPanel", g);
            gmh.AdjustSeat.gameObject.AddComponent<TweenAlpha>().enabled = false;
            gmh.AdjustSeat.UpDown = Add<UISlider>("SeatUpDown", gmh.AdjustSeat.transform);
            gmh.AdjustSeat.UpDown.onChange.Add(new EventDelegate(gmh.AdjustSeat.OnSliderUpDown));
            gmh.AdjustSeat.FwdBck = Add<UISlider>("SeatFwdBck", gmh.AdjustSeat.transform);
            gmh.AdjustSeat.FwdBck.onChange.Add(new EventDelegate(gmh.AdjustSeat.OnSliderFwdBck));
            gmh.AdjustSeat.LeftRight = Add<UISlider>("SeatLeftRight", gmh.AdjustSeat.transform);
            gmh.AdjustSeat.LeftRight.onChange.Add(new EventDelegate(gmh.AdjustSeat.OnSliderLeftRight));
            Button("SeatContinue", gmh.AdjustSeat.transform, gmh.AdjustSeat.OnContinue, "Continue");
            Button("SeatReset", gmh.AdjustSeat.transform, gmh.AdjustSeat.OnReset, "Reset");
            gmh.AdjustSeat.gameObject.SetActive(false);

            gmh.RouteMaker = RouteMakerPanel(g);

            bgm.PlayerInput = new PlayerInput[]
            {
                Controls<TiltPlayerInput>("TiltInput", hud),
                Controls<ButtonPlayerInput>("ButtonInput", hud),
                Controls<AxisPlayerInput>("AxisInput", hud)
            };
            return bgm;
        }

        /// <summary>The track's roads: a loop of lanes (north from the spawn point at the origin, east at
        /// z 240, south at x 100, west at z 0) with a road across at z 110, whose crossing has traffic lights.
        /// Three bus stops with waiting passengers stand by the lanes; the level's manual route runs from
        /// the spawn point (z -4) through the first two stops to z 210.</summary>
        static void TrainingRoads(BusGameManager bgm)
        {
            TrafficWaypoint[] a = Lane("RoadA", 0f, new[] { "Start", "A0", "A35", "BusStop1", "Crossing", "BusStop2", "A185", "A210", "A240" }, z => new Vector3(0f, 0f, z), -4f, 0f, 35f, 70f, 110f, 150f, 185f, 210f, 240f);
            TrafficWaypoint[] b = Lane("RoadB", 90f, new[] { "B35", "B70" }, x => new Vector3(x, 0f, 240f), 35f, 70f);
            TrafficWaypoint[] c = Lane("RoadC", 180f, new[] { "C240", "C200", "BusStop3", "C110", "C70", "C35", "C0" }, z => new Vector3(100f, 0f, z), 240f, 200f, 160f, 110f, 70f, 35f, 0f);
            TrafficWaypoint[] d = Lane("RoadD", 270f, new[] { "D70", "D35" }, x => new Vector3(x, 0f, 0f), 70f, 35f);
            TrafficWaypoint[] x = Lane("RoadX", 90f, new[] { "Right110", "X70" }, v => new Vector3(v, 0f, 110f), 35f, 70f);
            Join(a[8], b[0]);
            Join(b[1], c[0]);
            Join(c[6], d[0]);
            Join(d[1], a[0]);
            Join(x[1], c[3]);
            a[4].Destinations = new[] { a[5], x[0] };
            bgm.LocalSpawnPoints = new[] { a[0].gameObject };

            TrafficManager lights = Add<TrafficManager>("CrossingLights");
            lights.Sets = new[] { new TrafficSet { Lights = new[] { Light3("LightNorth", lights.transform) }, Waypoints = new[] { a[4] } },
                                  new TrafficSet { Lights = new[] { Light3("LightSouth", lights.transform) }, Waypoints = new[] { c[3] } } };

            // the race: from the spawn point through checkpoints at z 60 (its start line), 130 and 200
            CheckpointRace race = Add<CheckpointRace>("Race");
            race.Spawn = a[0].transform;
            race.Checkpoints = new[] { Checkpoint("Checkpoint1", 60f, 0f), Checkpoint("Checkpoint2", 130f, 12f), Checkpoint("Checkpoint3", 200f, 12f) };
            bgm.Races = new[] { race };

            BusStopTriggerArea stop1 = Stop("Stop1", new Vector3(5f, 0f, 62f), 0f), stop2 = Stop("Stop2", new Vector3(5f, 0f, 142f), 0f);
            Stop("Stop3", new Vector3(95f, 0f, 168f), 180f);
            ManualRoutes routes = bgm.gameObject.AddComponent<ManualRoutes>();
            routes.Routes = new[] { new ManualBusRoute { Start = a[0], End = a[7], Stops = new[] { new ManualBusStop { Stop = stop1, Waypoint = a[3] }, new ManualBusStop { Stop = stop2, Waypoint = a[5] } } } };
        }

        /// <summary>A road with its lane of waypoints, each leading to the next, and the place for its turn arrows.</summary>
        static TrafficWaypoint[] Lane(string road, float heading, string[] names, System.Func<float, Vector3> at, params float[] along)
        {
            Transform r = new GameObject(road).transform;
            Transform lane = new GameObject("Lane").transform;
            lane.SetParent(r);
            Transform arrows = new GameObject("DirectionsPos").transform;
            arrows.SetParent(r);
            arrows.position = at(along[0]) + Vector3.up * 5f;
            TrafficWaypoint[] wps = new TrafficWaypoint[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                wps[i] = Add<TrafficWaypoint>(names[i], lane);
                wps[i].transform.position = at(along[i]);
                wps[i].transform.rotation = Quaternion.Euler(0f, heading, 0f);
                BoxCollider box = wps[i].gameObject.AddComponent<BoxCollider>();
                box.isTrigger = true;
                box.center = new Vector3(0f, 1.5f, 0f);
                box.size = new Vector3(8f, 4f, 0.5f);
                wps[i].Destinations = new TrafficWaypoint[0];
                wps[i].AdditionalPriorities = new TrafficWaypoint[0];
                if (i > 0) Join(wps[i - 1], wps[i]);
            }
            return wps;
        }

        static void Join(TrafficWaypoint from, TrafficWaypoint to) { from.Destinations = new[] { to }; }

        /// <summary>A gate across lane A: its time is added when the one before it is passed.</summary>
        static Checkpoint Checkpoint(string name, float z, float timeLimit)
        {
            Checkpoint cp = Add<Checkpoint>(name);
            cp.transform.position = new Vector3(0f, 0f, z);
            BoxCollider gate = cp.gameObject.AddComponent<BoxCollider>();
            gate.isTrigger = true;
            gate.center = new Vector3(0f, 1.5f, 0f);
            gate.size = new Vector3(10f, 4f, 2f);
            cp.TimeLimit = timeLimit;
            return cp;
        }

        static TrafficLight Light3(string name, Transform parent)
        {
            TrafficLight light = Add<TrafficLight>(name, parent);
            light.GreenLight = Panel("Green", light.transform);
            light.YellowLight = Panel("Yellow", light.transform);
            light.RedLight = Panel("Red", light.transform);
            return light;
        }

        /// <summary>A bus stop by the lane: its area reaches over the lane, from 8 m before the stop to 16 m after
        /// (the lane's stop waypoint is 8 m after it), with three waiting spots on the kerb.</summary>
        static BusStopTriggerArea Stop(string name, Vector3 position, float heading)
        {
            GameObject go = new GameObject(name);
            go.transform.position = position;
            go.transform.rotation = Quaternion.Euler(0f, heading, 0f);
            BoxCollider area = go.AddComponent<BoxCollider>();
            area.isTrigger = true;
            area.center = new Vector3(-4f, 1.5f, 4f);
            area.size = new Vector3(6f, 3f, 24f);
            BusStopTriggerArea stop = go.AddComponent<BusStopTriggerArea>();
            stop.StopEffect = Panel("StopEffect", go.transform);
            stop.WaitingSpots = new NPCMovementTarget[3];
            for (int i = 0; i < 3; i++)
            {
                stop.WaitingSpots[i] = Add<NPCMovementTarget>("Spot" + (i + 1), go.transform);
                stop.WaitingSpots[i].transform.localPosition = new Vector3(0f, 0f, i * 3f - 3f);
                stop.WaitingSpots[i].NextTargets = new NPCMovementTarget[0];
            }
            stop.Avatars = new NPCMovement[0];
            return stop;
        }

        /// <summary>A waiting passenger or a walker: it walks by its animator's speed, can fall as a ragdoll and be replayed.</summary>
        static GameObject Passenger<T>() where T : NPCMovement
        {
            GameObject go = new GameObject(typeof(T) == typeof(NPCMovement) ? "Passenger" : "Walker");
            go.SetActive(false);
            go.AddComponent<CharacterController>();
            go.AddComponent<Animator>();
            go.AddComponent<Tag>();
            NPCMovement npc = go.AddComponent<T>();
            BoxCollider hit = Add<BoxCollider>("Hit", go.transform);
            hit.isTrigger = true;
            hit.center = new Vector3(0f, 1f, 0f);
            hit.size = new Vector3(0.5f, 1.8f, 0.5f);
            npc.HitTrigger = hit;
            RagdollHelper ragdoll = go.AddComponent<RagdollHelper>();
            ragdoll.SkeletonRoot = Panel("Skeleton", go.transform);
            Add<Rigidbody>("Hips", ragdoll.SkeletonRoot.transform).isKinematic = true;
            Add<SkinnedMeshRenderer>("Body", go.transform).sharedMaterials = new[] { new Material(null), new Material(null) };
            go.AddComponent<SceneRecorder>().Objects = new[] { go.transform };
            if (npc is NPCTaxiMovement)
            {
                go.AddComponent<NPCCharacterLookAt>();
                go.AddComponent<SitAnimation>();
            }
            return go;
        }

        /// <summary>Day and night and the weather's effects, with the sun and camera they drive.</summary>
        static IWClimate Climate(Light sun, Camera cam, bool canRain)
        {
            IWEffectManager effects = Add<IWEffectManager>("Effects");
            effects.Effects = new[] { Add<ParticleSystem>("Snow", effects.transform).gameObject, Add<ParticleSystem>("Rain", effects.transform).gameObject };
            IWClimate climate = Add<IWClimate>("Climate");
            climate.SunLight = sun;
            climate.MainCam = cam;
            climate.CanRain = canRain;
            climate.DayClimate = new[] { Sky("Night", 0f, 0f), Sky("Morning", 0.25f, 0.8f), Sky("Noon", 0.5f, 1f), Sky("Evening", 0.75f, 0.6f) };
            climate.RainData = Sky("Rain", 0.5f, 0.5f);
            climate.SnowData = Sky("Snow", 0.5f, 0.7f);
            return climate;
        }

        /// <summary>A time of day's light: the sun's strength; the fog closes in as the sun goes.</summary>
        static IWClimateData Sky(string name, float time, float sun)
        {
            return new IWClimateData { name = name, time = time, SunIntensity = sun, SunColor = Color.white, FogColor = Color.white * sun, FogStart = 50f, FogEnd = 120f + 140f * sun, AmbientColor = Color.white * sun, SkyColor = Color.white * sun, CameraFarClip = 260f };
        }

        /// <summary>The route maker over the minimap: its hint, stop count and distance, its buttons and the
        /// marks it puts on the map's cells (a cell to pick, the route's start, a cell on it, its finish, a stop).</summary>
        static RouteMaker RouteMakerPanel(Transform hud)
        {
            RouteMaker rm = Add<RouteMaker>("RouteMaker", hud);
            rm.HintText = Label("Hint", rm.transform, "Choose where your route starts!");
            rm.DistanceLabel = Label("RouteLength", rm.transform);
            rm.BusStopsLabel = Label("RouteStops", rm.transform);
            rm.NewRouteBtn = Button("NewRoute", rm.transform, rm.OnNewRoute, "New");
            rm.FinishRouteBtn = Button("FinishRoute", rm.transform, rm.OnFinishRoute, "Finish");
            rm.PlayBtn = Button("PlayRoute", rm.transform, rm.OnPlay, "Play");
            rm.ExitBtn = Button("ExitRouteMaker", rm.transform, null, "Exit");
            rm.Minimap = Add<UIPanel>("RouteMap", rm.transform);
            rm.MinimapParent = rm.Minimap.transform;
            rm.MinimapContainer = rm.Minimap.gameObject;
            rm.CellHighlightPrefab = MapMark("CellHighlight");
            rm.CellRouteStartPrefab = MapMark("RouteStart");
            rm.CellRouteFinishPrefab = MapMark("RouteFinish");
            rm.CellRoutePrefab = MapMark("RouteCell");
            rm.BusStopIconPrefab = MapMark("BusStopIcon");
            rm.gameObject.SetActive(false);
            return rm;
        }

        /// <summary>A mark for a cell of the map: a button with its sprite and a direction arrow, and the cell in its tag.</summary>
        static GameObject MapMark(string name)
        {
            GameObject go = new GameObject(name);
            go.AddComponent<UISprite>();
            go.AddComponent<BoxCollider>();
            go.AddComponent<UIButton>();
            go.AddComponent<Tag>();
            Add<UISprite>("Arrow", go.transform).gameObject.SetActive(false);
            PlayerLoop.Asset(go);
            return go;
        }

        /// <summary>An input panel: pedals (and steering buttons or sliders), doors, signals, horn, engine and the three gearboxes.</summary>
        static T Controls<T>(string name, Transform parent) where T : PlayerInput
        {
            T pi = Add<T>(name, parent);
            Transform t = pi.transform;
            pi.Doors = new[] { Button("Doors", t, pi.OnDoorsButton).gameObject, Button("Door1", t, pi.OnDoorsButton).gameObject, Button("Door2", t, pi.OnDoorsButton).gameObject };
            pi.Doors[1].AddComponent<Tag>().IntValue = 0;
            pi.Doors[2].AddComponent<Tag>().IntValue = 1;
            pi.DirLeft = Button("DirLeft", t, pi.OnDirLeft).gameObject;
            pi.DirRight = Button("DirRight", t, pi.OnDirRight).gameObject;
            pi.Horn = Button("Horn", t).gameObject;
            pi.EngineStartStop = Button("EngineStartStop", t, null, "STOP").gameObject;
            GameObject automatic = Panel("Automatic", t), semi = Panel("SemiAutomatic", t), manual = Panel("Manual", t);
            pi.Gearboxes = new[] { automatic, semi, manual };
            pi.SemiautoDrive = Button("Drive", semi.transform, pi.OnDrive, "D").gameObject;
            pi.SemiautoReverse = Button("Reverse", semi.transform, pi.OnReverse, "R").gameObject;
            pi.Gears = new GameObject[6];
            for (int i = 0; i < 6; i++)
            {
                pi.Gears[i] = Button(i < 5 ? "Gear" + (i + 1) : "GearR", manual.transform, pi.OnGear, i < 5 ? (i + 1).ToString() : "R").gameObject;
                pi.Gears[i].AddComponent<Tag>().IntValue = i < 5 ? i : -1;
            }
            if (pi is TiltPlayerInput tilt)
            {
                tilt.AccelObject = Button("Accelerator", t).gameObject;
                tilt.BrakeObject = Button("Brake", t).gameObject;
            }
            else if (pi is ButtonPlayerInput buttons)
            {
                buttons.AccelObject = Button("Accelerator", t).gameObject;
                buttons.BrakeObject = Button("Brake", t).gameObject;
                buttons.SteerLeftObject = Button("SteerLeft", t).gameObject;
                buttons.SteerRightObject = Button("SteerRight", t).gameObject;
            }
            else if (pi is AxisPlayerInput axis)
            {
                axis.Steering = Add<UISlider>("Steering", t);
                axis.Accelerator = Add<UISlider>("Pedal", t);
                foreach (UISlider slider in new[] { axis.Steering, axis.Accelerator })
                {
                    slider.gameObject.AddComponent<UISprite>();
                    slider.gameObject.AddComponent<BoxCollider>();
                }
                axis.SteerObject = axis.Steering.gameObject;
                axis.AccelObject = axis.Accelerator.gameObject;
            }
            pi.gameObject.SetActive(false);
            return pi;
        }

        /// <summary>A vehicle's prefab: the body with its paint, brake, reversing and signal lamp slots, the
        /// driving and stop cameras, the doors, headlamps, horn and windshield, and the UnityCar parts.</summary>
        static GameObject VehiclePrefab(VehicleProperties vp)
        {
            vp.BrakePaintSlot = 1;
            vp.ReversePaintSlot = 2;
            vp.DirLeftSlot = 3;
            vp.DirRightSlot = 4;
            GameObject go = new GameObject(vp.Name + " prefab");
            go.SetActive(false);
            go.transform.SetParent(vp.transform);
            go.AddComponent<Rigidbody>();
            BoxCollider box = go.AddComponent<BoxCollider>();
            box.center = new Vector3(0f, 1.5f, 0f);
            box.size = new Vector3(2.5f, 3f, 12f);
            go.AddComponent<Drivetrain>().autoReverse = true;
            go.AddComponent<Axles>();
            go.AddComponent<CarDynamics>();
            go.AddComponent<SoundController>();
            TurnSignals signals = go.AddComponent<TurnSignals>();
            signals.DirLeftMat = new Material(null);
            signals.DirRightMat = new Material(null);
            go.AddComponent<BrakeLights>();
            go.AddComponent<Dragrace>().TargetSpeed = 50f;
            go.AddComponent<ReverseLights>();

            Renderer body = Add<MeshRenderer>("Body", go.transform);
            body.gameObject.AddComponent<MeshFilter>();
            body.sharedMaterials = new[] { new Material(null), new Material(null), new Material(null), new Material(null), new Material(null) };
            Add<SteeringWheel>("SteeringWheel", go.transform);
            Rain rain = Add<Rain>("Windshield", go.transform);
            rain.InsideDrops = Panel("InsideDrops", rain.transform);
            rain.OutsideDrops = Panel("OutsideDrops", rain.transform);
            rain.InsideDrops.SetActive(false);
            rain.OutsideDrops.SetActive(false);

            bool taxi = vp.ID == (int)GameVehicle.Type.Taxi_City;
            PTSInputManager pim = taxi ? (PTSInputManager)go.AddComponent<TaxiInputManager>() : go.AddComponent<BusInputManager>();
            pim.DrivingCameras = new[] { Mount("ChaseCamera", go, new Vector3(0f, 3f, -10f), "Untagged"), Mount("DriverSeat", go, new Vector3(-0.6f, 2f, 5f), "FirstPersonCamera"), Mount("TopCamera", go, new Vector3(0f, 20f, -5f), "TopCamera") };
            pim.Headlamps = new[] { Add<Light>("HeadlampLeft", go.transform).gameObject, Add<Light>("HeadlampRight", go.transform).gameObject };
            foreach (GameObject lamp in pim.Headlamps) lamp.SetActive(false);
            pim.InteriorObjects = new[] { Panel("Cab", go.transform) };
            pim.ExteriorObjects = new[] { Panel("Mirrors", go.transform) };
            pim.ShadowCasters = new[] { body };
            BusInputManager bim = (BusInputManager)pim;
            bim.StopCameras = new[] { Mount("StopCamera1", go, new Vector3(3f, 3f, 6f), "Untagged"), Mount("StopCamera2", go, new Vector3(-3f, 3f, -6f), "Untagged") };
            bim.FromCameraPos = Mount("FromCamera", go, Vector3.zero, "Untagged");
            bim.ToCameraPos = Mount("ToCamera", go, Vector3.zero, "Untagged");
            bim.DirectionPrefabs = new[] { Marker("ArrowLeft"), Marker("ArrowRight"), Marker("ArrowStraight") };
            bim.FinishPrefab = Marker("Finish");
            pim.HitCameras = new[] { Add<Camera>("HitCamera", go.transform) };
            pim.HitCameras[0].gameObject.AddComponent<CameraSmoothFollow>().enabled = false;
            if (taxi) TaxiSeats((TaxiInputManager)pim);
            else
            {
                BusSeats(bim);
                Displays(go.AddComponent<LCDHelper>());
            }
            go.AddComponent<SceneRecorder>().Objects = new[] { go.transform };
            bim.ReplayCameras = new[] { Add<Camera>("ReplayCamera1", go.transform), Add<Camera>("ReplayCamera2", go.transform) };
            bim.DoorsAnimator = Add<Animator>("DoorLeaves", go.transform);
            bim.AdditionalDoors = new Animator[0];
            bim.BodyParts = new string[0];
            bim.InteriorLights = new Light[0];
            bim.HornAudio = Add<AudioSource>("Horn", go.transform);
            bim.DoorsAudio = Add<AudioSource>("DoorsAudio", go.transform);
            BoxCollider trigger = Add<BoxCollider>("BusTrigger", go.transform);
            trigger.isTrigger = true;
            trigger.center = new Vector3(0f, 1.5f, 4f);
            trigger.size = new Vector3(2.5f, 3f, 4f);
            trigger.gameObject.AddComponent<BusTrigger>().Bus = bim;
            return go;
        }

        /// <summary>Four seats behind the bus's front door; leavers step out of it onto the kerb.</summary>
        static void BusSeats(BusInputManager bim)
        {
            BusFinalTarget[] seats = new BusFinalTarget[4];
            for (int i = 0; i < seats.Length; i++)
            {
                seats[i] = Add<BusFinalTarget>("Seat" + (i + 1), bim.transform);
                seats[i].transform.localPosition = new Vector3(i % 2 == 0 ? -0.7f : 0.7f, 0.5f, 1f - (i / 2) * 2f);
                seats[i].Bus = bim;
                seats[i].Sit = true;
                seats[i].SnapFinalTarget = true;
                seats[i].NextTargets = new NPCMovementTarget[0];
            }
            BusDoorTarget door = Add<BusDoorTarget>("FrontDoor", bim.transform);
            door.transform.localPosition = new Vector3(1.3f, 0.5f, 4f);
            door.Bus = bim;
            door.ChangeParent = true;
            door.Parent = bim.transform;
            door.NextTargets = seats;
            bim.BusDoorAreas = new NPCMovementTarget[] { door };
            bim.FinalTargets = seats;
            Transform exit = Mount("FrontExit", bim.gameObject, new Vector3(1.3f, 0f, 4f), "Untagged");
            BusDoorExitTarget step = Add<BusDoorExitTarget>("Kerb", exit);
            step.transform.localPosition = new Vector3(2.5f, 0f, 0f);
            step.Bus = bim;
            step.NextTargets = new NPCMovementTarget[0];
            bim.LeaveTargets = new[] { exit };
            bim.ExtraLeaveTargets = new Transform[0];
        }

        /// <summary>The traffic, loaded into a level when the Traffic option is on: three cars that TrafficSystem
        /// places on the lanes ahead of the player.</summary>
        static void TrafficSubLevel()
        {
            TrafficSystem traffic = Add<TrafficSystem>("TrafficSystem");
            traffic.AutoStart = true;
            traffic.VehicleLimit = 3;
            traffic.Ground = 1 << 12;
            traffic.BodyColors = new[] { new Material(null), new Material(null) };
            traffic.Vehicles = new GameObject[3];
            for (int i = 0; i < traffic.Vehicles.Length; i++)
            {
                GameObject car = new GameObject("TrafficCar" + (i + 1));
                car.SetActive(false);
                car.transform.SetParent(traffic.transform);
                car.layer = 13;
                car.AddComponent<Rigidbody>();
                BoxCollider box = car.AddComponent<BoxCollider>();
                box.center = new Vector3(0f, 0.8f, 0f);
                box.size = new Vector3(1.8f, 1.5f, 4.2f);
                car.AddComponent<Drivetrain>();
                car.AddComponent<Axles>();
                car.AddComponent<CarDynamics>();
                car.AddComponent<SoundController>();
                TrafficLogic logic = car.AddComponent<TrafficLogic>();
                logic.Body = Add<MeshRenderer>("Body", car.transform);
                logic.Body.sharedMaterials = new[] { new Material(null), new Material(null) };
                logic.BrakeLight = Lamp("BrakeLight", car.transform);
                logic.TurnLeftLight = Lamp("TurnLeft", car.transform);
                logic.TurnRightLight = Lamp("TurnRight", car.transform);
                logic.Traffic = (1 << 13) | 1;
                logic.RaycastOrigin = Mount("Front", car, new Vector3(0f, 0.8f, 2.3f), "Untagged");
                logic.Suspendables = new GameObject[0];
                traffic.Vehicles[i] = car;
            }
        }

        static Renderer Lamp(string name, Transform parent)
        {
            Renderer r = Add<MeshRenderer>(name, parent);
            r.sharedMaterial = new Material(null);
            return r;
        }

        /// <summary>The taxi's back seat: a client walks to the kerb side, steps in and sits; to leave, stands at
        /// the door, steps out to the kerb and walks to the stand.</summary>
        static void TaxiSeats(TaxiInputManager taxi)
        {
            Transform car = taxi.transform;
            TaxiDoorTarget seat = Add<TaxiDoorTarget>("BackSeat", car);
            seat.transform.localPosition = new Vector3(0.5f, 0.5f, -0.5f);
            seat.Bus = taxi;
            seat.ChangeParent = true;
            seat.Parent = car;
            seat.NextTargets = new NPCMovementTarget[0];
            TaxiPathTarget kerbSide = Add<TaxiPathTarget>("KerbSide", car);
            kerbSide.transform.localPosition = new Vector3(2f, 0f, -0.5f);
            kerbSide.NextTargets = new NPCMovementTarget[] { seat };
            taxi.FinalTargets = new NPCMovementTarget[] { kerbSide };
            Transform exits = Mount("Exits", car.gameObject, Vector3.zero, "Untagged");
            TaxiLeaveTarget step = Add<TaxiLeaveTarget>("ExitStep", exits);
            step.transform.localPosition = new Vector3(2.2f, 0f, -0.5f);
            step.Taxi = taxi;
            step.NextTargets = new NPCMovementTarget[0];
            TaxiLeaveTarget door = Add<TaxiLeaveTarget>("DoorInside", car);
            door.transform.localPosition = new Vector3(1f, 0f, -0.5f);
            door.Taxi = taxi;
            door.NextTargets = new NPCMovementTarget[] { step };
            taxi.TaxiExitTarget = door;
            taxi.LeaveTargets = new[] { exits };
            taxi.BusDoorAreas = new NPCMovementTarget[0];
            taxi.ExtraLeaveTargets = new Transform[0];
        }

        /// <summary>A blank marker prefab (a turn arrow, the finish flag).</summary>
        static GameObject Marker(string name)
        {
            GameObject go = new GameObject(name);
            PlayerLoop.Asset(go);
            return go;
        }

        static Transform Mount(string name, GameObject vehicle, Vector3 position, string tag)
        {
            Transform t = new GameObject(name).transform;
            t.SetParent(vehicle.transform);
            t.localPosition = position;
            t.gameObject.tag = tag;
            return t;
        }
    }
}
