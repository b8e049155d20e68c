// The driving scenes as the Unity editor would hold them: the manager, the HUD, the player's input
// panels, the cameras, the ground and the spawn point, and the vehicles' prefabs, with blank placeholder art.
using UnityEngine;

namespace Example
{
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

        /// <summary>The training ground: a flat ground on layer 12, a spawn point, the HUD and the cameras.</summary>
        static void Training()
        {
            GameObject ground = new GameObject("Ground");
            ground.layer = 12;
            BoxCollider floor = ground.AddComponent<BoxCollider>();
            floor.center = new Vector3(0f, -0.5f, 0f);
            floor.size = new Vector3(2000f, 1f, 2000f);
            GameObject spawn = new GameObject("SpawnPoint");
            spawn.transform.position = new Vector3(0f, 2f, 0f);

            BusGameManager bgm = Add<BusGameManager>("_GameManager_");
            bgm.GameDataPrefab = GameData();
            bgm.LocalSpawnPoints = new[] { spawn };
            bgm.AdditiveLevels = new string[0];
            bgm.Races = new CheckpointRace[0];
            bgm.Passengers = new GameObject[0];
            bgm.DirectionalLight = Add<Light>("Sun");

            Camera cam = Add<Camera>("MainCamera");
            cam.tag = "MainCamera";
            cam.gameObject.AddComponent<CameraSmoothFollow>();
            cam.gameObject.AddComponent<CameraFreeView>().enabled = false;
            cam.gameObject.AddComponent<CameraTopFollow>().enabled = false;
            cam.gameObject.AddComponent<TweenTransform>().enabled = false;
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
            overlay.Overlay.gameObject.SetActive(false);

            bgm.Notification = Add<SSNotification>("Notification", hud);
            bgm.Notification.gameObject.AddComponent<UISprite>();
            TweenAlpha fade = bgm.Notification.gameObject.AddComponent<TweenAlpha>();
            fade.duration = 0.25f;
            fade.from = 0f;
            fade.enabled = false;
            bgm.Notification._label = Label("Notice", bgm.Notification.transform);
            bgm.ScoreLabel = Label("Score", hud, "0");
            bgm.SpeedLabel = Label("Speed", hud, "0");
            bgm.TimeLabel = Label("Time", hud);
            bgm.DebugLabel = Label("Debug", hud);

            bgm.Replay = Panel("Replay", hud);
            bgm.ReplaySlider = Add<UISlider>("ReplaySlider", bgm.Replay.transform);
            bgm.ReplayCameras = new[] { Add<UIToggle>("ReplayCamera1", bgm.Replay.transform), Add<UIToggle>("ReplayCamera2", bgm.Replay.transform) };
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

            gmh.RouteMaker = Add<RouteMaker>("RouteMaker", g);
            gmh.RouteMaker.gameObject.SetActive(false);

            bgm.PlayerInput = new PlayerInput[]
            {
                Controls<TiltPlayerInput>("TiltInput", hud),
                Controls<ButtonPlayerInput>("ButtonInput", hud),
                Controls<AxisPlayerInput>("AxisInput", hud)
            };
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
            go.AddComponent<Drivetrain>();
            go.AddComponent<Axles>();
            go.AddComponent<CarDynamics>();
            go.AddComponent<SoundController>();
            TurnSignals signals = go.AddComponent<TurnSignals>();
            signals.DirLeftMat = new Material(null);
            signals.DirRightMat = new Material(null);
            go.AddComponent<BrakeLights>();
            go.AddComponent<ReverseLights>();

            Renderer body = Add<MeshRenderer>("Body", go.transform);
            body.gameObject.AddComponent<MeshFilter>();
            body.sharedMaterials = new[] { new Material(null), new Material(null), new Material(null), new Material(null), new Material(null) };
            Add<SteeringWheel>("SteeringWheel", go.transform);
            Rain rain = Add<Rain>("Windshield", go.transform);
            rain.InsideDrops = Panel("InsideDrops", rain.transform);
            rain.OutsideDrops = Panel("OutsideDrops", rain.transform);

            bool taxi = vp.ID == (int)GameVehicle.Type.Taxi_City;
            PTSInputManager pim = taxi ? (PTSInputManager)go.AddComponent<TaxiInputManager>() : go.AddComponent<BusInputManager>();
            pim.DrivingCameras = new[] { Mount("ChaseCamera", go, new Vector3(0f, 3f, -10f), "Untagged"), Mount("DriverSeat", go, new Vector3(-0.6f, 2f, 5f), "FirstPersonCamera"), Mount("TopCamera", go, new Vector3(0f, 20f, -5f), "TopCamera") };
            pim.Headlamps = new[] { Add<Light>("HeadlampLeft", go.transform).gameObject, Add<Light>("HeadlampRight", go.transform).gameObject };
            foreach (GameObject lamp in pim.Headlamps) lamp.SetActive(false);
            pim.InteriorObjects = new[] { Panel("Cab", go.transform) };
            pim.ExteriorObjects = new[] { Panel("Mirrors", go.transform) };
            pim.ShadowCasters = new[] { body };
            pim.HitCameras = new Camera[0];
            BusInputManager bim = (BusInputManager)pim;
            bim.StopCameras = new[] { Mount("StopCamera1", go, new Vector3(3f, 3f, 6f), "Untagged"), Mount("StopCamera2", go, new Vector3(-3f, 3f, -6f), "Untagged") };
            bim.DirectionPrefabs = new GameObject[0];
            bim.BusDoorAreas = new NPCMovementTarget[0];
            bim.FinalTargets = new NPCMovementTarget[0];
            bim.LeaveTargets = new Transform[0];
            bim.ExtraLeaveTargets = new Transform[0];
            bim.ReplayCameras = new[] { Add<Camera>("ReplayCamera1", go.transform), Add<Camera>("ReplayCamera2", go.transform) };
            bim.DoorsAnimator = Add<Animator>("Doors", go.transform);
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
