/*
 * Drives a player vehicle on top of CarController by feeding it input from a PlayerInput each
 * physics step and turning queued gearbox actions into a target gear. It also applies paint and
 * light materials when Initialize runs, and switches between chase, first-person, top and fixed
 * cameras, toggling interior and exterior objects to match. It adjusts the first-person seat,
 * keeps a score and travel distance, and forwards rain controls. When a standing NPC is struck in
 * story, taxi or free-drive mode, it records the scene for two seconds, then freezes the vehicle
 * and the world and shows a replay UI until its continue button restores play. Awake must run
 * before Initialize, because Initialize relies on the transform, camera and UI references that
 * Awake caches.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class PTSInputManager : CarController {

    public UnityEngine.Camera[] HitCameras;
    public GameObject[] Headlamps;
    public VehicleDashboard Dashboard;
    public GameObject[] InteriorObjects, ExteriorObjects;
    public Renderer[] ShadowCasters;
    /// <summary>
    /// Index 0 supplies the chase camera's distance and height, and index 1 is the first-person
    /// seat moved by AdjustSeat. Any other index is a fixed view. The tags "FirstPersonCamera" and
    /// "TopCamera" pick the object set and the top-follow script.
    /// </summary>
    public Transform[] DrivingCameras;

    protected BusGameManager _bgm;
    protected PlayerInput _input;
    protected List<SceneRecorder> _recorders = new List<SceneRecorder>();
    protected bool _recording;
    protected float _recordStartTime;
    protected GameObject _replayGUI;    
    protected UILabel _scoreLabel, _speedLabel;
    protected bool _replay = false;
    /// <summary>
    /// Holds whichever camera script SetCamera last chose (CameraSmoothFollow, CameraFreeView or
    /// CameraTopFollow). All three are fetched from this object's GameObject, so they must share
    /// it.
    /// </summary>
    protected MonoBehaviour MainCamera;
    /// <summary>
    /// Pending gear request from PerformGearboxAction. -1 means none; GetInput consumes it and
    /// resets it to -1.
    /// </summary>
    protected int _gear = -1;
    protected Transform _transf;
    protected UISlider _rec_slider;
    protected SSNotification _notification;
    /// <summary>
    /// Kept at 31 times the value shown; go through Score rather than touching it directly.
    /// </summary>
    protected int _score = 0;
    protected float _travelDistance = 0;
    protected float _distanceScore = 0;
    protected Vector3 _prevPos;
    protected TrafficWaypoint _currentWaypoint;
    protected Rain _rain;
    protected Rigidbody _rbody;
    protected Vector3 _defaultSeatPosition;

    protected int _cam = 0;
    /// <summary>
    /// Three 0..1 factors for up/down, forward/back and left/right seat offset. Initialize replaces
    /// the array with vp.SeatPos itself, so AdjustSeat writes into that same array.
    /// </summary>
    protected float[] _seatpos = new float[] { 0.5f, 0.5f, 0.5f };

    /// <summary>
    /// First headlamp flare captured when entering first-person or top view; SetCamera puts it back
    /// on active lamps for other views.
    /// </summary>
    private Flare _flare;
    /// <summary>
    /// Always 0 or 1, flipped by ToggleHandBrake and passed straight out as handbrake input.
    /// </summary>
    private float _handbrake;
    protected List<Wheel> _allWheels = new List<Wheel>();
    #region Rain System
    /// <summary>
    /// Every rain method does nothing when Awake found no Rain component among the children;
    /// StartRain also passes whether the current view is first person.
    /// </summary>
    public void StartRain(bool rain)
    {
        if (!_rain)
            return;

        _rain.SetRaining(rain, IsFirstPersonCamera());
    }

    public void PauseRain()
    {
        if (!_rain)
            return;

        _rain.Pause();
    }

    public void ResumeRain()
    {
        if (!_rain)
            return;

        _rain.Resume();
    }

    /// <summary>
    /// Returns whatever SwitchWipers reports, or 0 when there is no rain system.
    /// </summary>
    public int OnWipers()
    {
        if (!_rain)
            return 0;

        return _rain.SwitchWipers();
    }

    public bool IsRainSystemAvailable()
    {
        return _rain != null;
    }
    #endregion

    /// <summary>
    /// Sum of the per-frame movement measured in Update, in world units.
    /// </summary>
    public float TravelDistance {
        get {
            return _travelDistance;
        }
    }

    public MonoBehaviour MainCameraScript {
        get {
            return MainCamera;
        }
    }

    /// <summary>
    /// Reads divide by 31 and writes multiply by 31: setting 5 stores 155, and 155 / 31 gives back
    /// 5 with integer division.
    /// </summary>
    public int Score {
        get {
            return _score / 31;
        }
        set {
            _score = value * 31;
        }
    }

    public TrafficWaypoint Waypoint {
        get { return _currentWaypoint; }
    }

    /// <summary>
    /// Caches references from BusGameManager, so its labels, replay GUI and slider must all be
    /// assigned. MainCamera starts as the CameraSmoothFollow, and the replay slider callback is
    /// registered here once per vehicle.
    /// </summary>
    protected void Awake()
    { 
        _transf = transform;        
        _rbody = GetComponent<Rigidbody>();
        _bgm = GameManager.Instance().GetComponent<BusGameManager>();
        MainCamera = _bgm.MainCamera.GetComponent<CameraSmoothFollow>();        
        _notification = _bgm.Notification;
        _scoreLabel = _bgm.ScoreLabel;
        _scoreLabel.text = _score.ToString();
        _speedLabel = _bgm.SpeedLabel;
        _replayGUI = _bgm.Replay;
        _rec_slider = _bgm.ReplaySlider;        
        _rec_slider.onChange.Add(new EventDelegate(OnReplaySliderChanged));
        _rain = GetComponentInChildren<Rain>();
    }

    /// <summary>
    /// Wheels are gathered from Axles after base.Start so FixedUpdate can adjust grip; the replay
    /// GUI starts hidden.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        Axles axles = GetComponent<Axles>();
        _allWheels.AddRange(axles.allWheels);
        _replayGUI.SetActive(false);
    }


    /// <summary>
    /// Adds the straight-line distance moved since the previous frame, then lets the base
    /// controller run.
    /// </summary>
    protected override void Update()
    {
        float dist = (_transf.position - _prevPos).magnitude;
        _travelDistance += dist;
        _prevPos = _transf.position;
        base.Update();
    }

    /// <summary>
    /// Above 30 km/h every wheel gets the same grip values. gripSlip is half of the largest
    /// absolute lateral slip clamped to 0..1, and gripVelo rises by 0.001 per km/h over 30. At 80
    /// km/h with a peak slip of 1.4 this gives gripSlip 0.5 and gripVelo 0.05. At 30 km/h or below
    /// the last values stay.
    /// </summary>
    protected override void FixedUpdate()
    {
        base.FixedUpdate();

        if (drivetrain.FakeVeloKmh > 30)
        {
            float maxLatSlip = 0;
            for (int i = 0; i < _allWheels.Count; ++i)
            {
                Wheel wheel = _allWheels[i];
                float lat = Mathf.Abs(wheel.lateralSlip);
                if (lat > maxLatSlip)
                    maxLatSlip = lat;
            }

            for (int i = 0; i < _allWheels.Count; ++i)
            {
                Wheel wheel = _allWheels[i];
                wheel.gripSlip = Mathf.Clamp01(maxLatSlip) * 0.5f;
                wheel.gripVelo = (drivetrain.FakeVeloKmh - 30) * 0.001f;
            }
        }

        // The handbrake button is shown only while drivetrain.velo is under 1.
        GameMenuHelper.Instance.HandBrake.gameObject.SetActive((drivetrain.velo < 1.0f));
    }

    /// <summary>
    /// Splits the name at its first ':'. The part before it is resolved recursively and becomes the
    /// parent, and the rest is searched under that parent as one name, so "Body:Door" finds "Body"
    /// first and then "Door" inside it. If nothing matches, it walks the ConfigurableJoint chain
    /// through each connectedBody and searches there, stopping at the first hit, at a joint with no
    /// connected body, or at a transform without a joint. Returns null when nothing is found.
    /// </summary>
    Transform FindRenderObject(string renderObject, Transform parent)
    {
        
        // searches path <child:child:childname>
        int seperator = renderObject.IndexOf(':');
        if (seperator > 0)
        {
            parent = FindRenderObject(renderObject.Substring(0, seperator), parent);
            renderObject = renderObject.Substring(seperator + 1);
        }

        Transform target = SSTools.FindChildTransform(renderObject, parent, true);
        if (target == null)
        {
            ConfigurableJoint joint = null;
            do
            {
                joint = parent.GetComponent<ConfigurableJoint>();
                if (joint != null)
                {
                    if (joint.connectedBody != null)
                    {
                        parent = joint.connectedBody.transform;
                        target = SSTools.FindChildTransform(renderObject, parent, true);
                        if (target)
                            break;
                    }
                    else
                        break;
                }
            } while (joint != null);
        }

        return target;
    }

    /// <summary>
    /// Runs in this order: paint and light materials, seat position, gearbox setup, then the
    /// starting camera. A gearbox value above 0 turns off auto reverse, and above 1 also turns on
    /// the shifter, so 2 does both.
    /// </summary>
    public virtual void Initialize(VehicleProperties vp, PlayerInput input, int Cam, int gearbox)
    {
        _input = input;         

        SteeringWheel steering = GetComponentInChildren<SteeringWheel>();
        if (steering!=null)
            steering.carController = this;

        TurnSignals signals = GetComponent<TurnSignals>();
        if (signals)
            signals.SetSignalsCallback(OnTurnSignals);

        // A negative ActivePaint skips all material work, leaving the model's own materials.
        if (vp.ActivePaint >= 0)
        {
            PaintProperties pp = vp.Paints[vp.ActivePaint];
            Material leftSignal = null;
            Material rightSignal = null;            

            Transform t = _transf;
            // Each paint entry puts the paint material into its slot. Brake, reverse and
            // turn-signal slots are only set up while handling the first entry.
            foreach (CustomPaintData pd in pp.PaintData)
            {
                Transform target = FindRenderObject(pd.RendererObject, _transf);
                if (target != null)
                {
                    Renderer r = target.GetComponent<Renderer>();
                    // Renderer.materials hands back an array, so the edits only take effect once
                    // it is assigned back at the end of this block.
                    Material[] mats = r.materials;
                    mats[pd.MaterialSlot] = pp.Mat;
                    if (pd == pp.PaintData[0])
                    {
                        if (vp.BrakePaintSlot >= 0)
                        {
                            // The light materials take the paint's _BaseTex as their _MainTex
                            // before the light component is given the material to drive.
                            mats[vp.BrakePaintSlot].SetTexture("_MainTex", pp.Mat.GetTexture("_BaseTex"));
                            GetComponent<BrakeLights>().Initialize(mats[vp.BrakePaintSlot]);
                        }

                        if (vp.ReversePaintSlot >= 0)
                        {
                            mats[vp.ReversePaintSlot].SetTexture("_MainTex", pp.Mat.GetTexture("_BaseTex"));
                            GetComponent<ReverseLights>().Initialize(mats[vp.ReversePaintSlot]);
                        }

                        if (vp.DirLeftSlot >= 0 && vp.DirRightSlot >= 0)
                        {
                            mats[vp.DirLeftSlot].SetTexture("_MainTex", pp.Mat.GetTexture("_BaseTex"));
                            mats[vp.DirRightSlot].SetTexture("_MainTex", pp.Mat.GetTexture("_BaseTex"));                            
                            // Kept so that extra sections can use the same signal material
                            // instances.
                            leftSignal = mats[vp.DirLeftSlot];
                            rightSignal = mats[vp.DirRightSlot];
                            GetComponent<TurnSignals>().Initialize(mats[vp.DirLeftSlot], mats[vp.DirRightSlot]);                                                        
                            if (Dashboard != null)
                            {
                                Dashboard.Initialize(mats[vp.DirLeftSlot], mats[vp.DirRightSlot]);                                 
                            }
                        }
                    }

                    r.materials = mats;
                }
            }
            

            // Each extra section is reached by following the ConfigurableJoint from the previous
            // one, so Sections must be in chain order and every step needs a joint with a
            // connected body. Only light slots are set here; no paint material is assigned to
            // sections.
            if (vp.Sections != null && vp.Sections.Length>0)
            {
                t = _transf;
                foreach (ExtraSection es in vp.Sections)
                {
                    CustomPaintData pd = pp.PaintData[es.PaintDataIdx];
                    ConfigurableJoint joint = t.GetComponent<ConfigurableJoint>();
                    t = joint.connectedBody.transform;
                    Transform target = SSTools.FindChildTransform(pd.RendererObject, t, true);
                    if (target != null)
                    {
                        Renderer r = target.GetComponent<Renderer>();
                        Material[] mats = r.materials;
                        if (es.BrakePaintSlot >= 0)
                        {
                            mats[es.BrakePaintSlot].SetTexture("_MainTex", pp.Mat.GetTexture("_BaseTex"));
                            GetComponent<BrakeLights>().Initialize(mats[es.BrakePaintSlot]);
                        }

                        if (es.ReversePaintSlot >= 0)
                        {
                            mats[es.ReversePaintSlot].SetTexture("_MainTex", pp.Mat.GetTexture("_BaseTex"));
                            GetComponent<ReverseLights>().Initialize(mats[es.ReversePaintSlot]);
                        }

                        if (es.DirLeftSlot >= 0 && es.DirRightSlot >= 0)
                        {
                            // When the main body supplied signal materials, those same instances
                            // go into this section's slots; otherwise the section's own slots just
                            // get the texture.
                            if (leftSignal != null && rightSignal != null)
                            {
                                mats[es.DirLeftSlot] = leftSignal;
                                mats[es.DirRightSlot] = rightSignal;
                            }
                            else
                            {
                                mats[es.DirLeftSlot].SetTexture("_MainTex", pp.Mat.GetTexture("_BaseTex"));
                                mats[es.DirRightSlot].SetTexture("_MainTex", pp.Mat.GetTexture("_BaseTex"));
                            }

                            GetComponent<TurnSignals>().Initialize(mats[es.DirLeftSlot], mats[es.DirRightSlot]);                                                        
                            if (Dashboard != null)
                            {
                                Dashboard.Initialize(mats[es.DirLeftSlot], mats[es.DirRightSlot]);                                
                            }
                        }

                        r.materials = mats;
                    }
                }
            }
        }

        // The default seat is read before the saved offsets are applied, so DrivingCameras needs
        // at least two entries.
        _defaultSeatPosition = DrivingCameras[1].localPosition;
        _seatpos = vp.SeatPos;        
        UpdateFirstPersonSeatPos();

        Drivetrain drivetrain = GetComponent<Drivetrain>();
        if (gearbox > 0)
            drivetrain.autoReverse = false;
        if (gearbox > 1)
            drivetrain.shifter = true;
        // The vehicle always starts in first gear, and the input is told both the gearbox mode and
        // that gear.
        drivetrain.gear = drivetrain.first;
        _input.SetGearbox(gearbox, drivetrain);
        _input.SetGear(drivetrain.gear);
        
        input.GearboxAction = PerformGearboxAction;

        CameraFreeView fview = MainCamera.GetComponent<CameraFreeView>();
        if (fview != null)
            fview.Controller = this;

        // An out-of-range starting camera falls back to index 0.
        if (Cam >= DrivingCameras.Length)
            Cam = 0;
        _cam = SetCamera(Cam);
    }

    /// <summary>
    /// args is an object[]. When a[0] is true, a[1] is taken as an exact gear. Otherwise a positive
    /// a[1] moves from reverse or neutral to first, and any other a[1] moves from neutral or a
    /// forward gear to first reverse. Every other case leaves the request untouched; GetInput
    /// applies it later.
    /// </summary>
    protected void PerformGearboxAction(object args)
    {
        object[] a = args as object[];
        if ((bool)a[0])
        {
            _gear = (int)a[1];
        }
        else
        {
            int add = (int)a[1];
            if (add > 0)
            {
                if (drivetrain.gear == drivetrain.firstReverse || drivetrain.gear == drivetrain.neutral)                
                    _gear = drivetrain.first;                
            }
            else if (drivetrain.gear >= drivetrain.first || drivetrain.gear == drivetrain.neutral)
                _gear = drivetrain.firstReverse;
        }
    }

    /// <summary>
    /// Forwards the three flags of the signal state to the input as direction-light settings.
    /// </summary>
    private void OnTurnSignals(object arg)
    {
        object[] a = arg as object[];
        _input.SetDirLights((bool)a[0], (bool)a[1], (bool)a[2]);
    }

    /// <summary>
    /// A pending request is applied once. Switching between reverse and a forward gear while velo
    /// exceeds 1 sets grindGears and keeps the current gear instead. In reverse at velo 3, asking
    /// for first grinds and stays in reverse; at velo 0.5 it shifts.
    /// </summary>
    protected override void GetInput(out float throttleInput, out float brakeInput, out float steerInput, out float handbrakeInput, out float clutchInput, out bool startEngineInput, out int targetGear)
    {
        _input.GetInput(out throttleInput, out brakeInput, out steerInput, out handbrakeInput);
        if (_gear >= 0)
        {
            if (drivetrain.gear == drivetrain.firstReverse)
            {
                if (_gear >= drivetrain.first && drivetrain.velo > 1.0f)
                {
                    drivetrain.grindGears = true;
                    targetGear = drivetrain.gear;
                }
                else
                    targetGear = _gear;
            }
            else if (drivetrain.gear >= drivetrain.first)
            {
                if (_gear == drivetrain.firstReverse && drivetrain.velo > 1.0f)
                {
                    drivetrain.grindGears = true;
                    targetGear = drivetrain.gear;
                }
                else
                    targetGear = _gear;
            }
            else
                targetGear = _gear;

            // Cleared even when the shift was refused, so a grind does not repeat on the next
            // step.
            _gear = -1;
        }
        else
            targetGear = drivetrain.gear;

        // Once the drivetrain is in the target gear, the input's gear is synced to it if it
        // differs.
        if ((drivetrain.gear == targetGear) && (_input.Gear != drivetrain.gear))
            _input.SetGear(drivetrain.gear);

        handbrakeInput = _handbrake;
        // Clutch input is always 0 and the engine start is never requested from here.
        clutchInput = 0.0f;
        startEngineInput = false;
    }

    public virtual void OnBusTrigger(Collider col)
    {

    }

    /// <summary>
    /// A collider whose parent carries NPCMovement counts as an NPC hit, except while the vehicle
    /// body is kinematic, as it is during a replay.
    /// </summary>
    protected virtual void OnTriggerEnter(Collider col)
    {
        Transform t = col.transform.parent;
        if (t != null)
        {
            NPCMovement npc = t.GetComponent<NPCMovement>();
            if (npc && !_rbody.isKinematic)
            {
                OnNPCHit(t.gameObject);
                return;
            }
        }
    }

    /// <summary>
    /// Accepts a waypoint only if it differs from the current one and faces less than 90 degrees
    /// from the vehicle's forward. One facing 120 degrees away is rejected, and an accepted one
    /// becomes current.
    /// </summary>
    protected bool CheckValidWaypoint(TrafficWaypoint tw)
    {
        if (tw == null || tw == _currentWaypoint)
            return false;

        // Check waypoint direction compared to vehicle travel direction
        float angle = Vector3.Angle(_transf.forward, tw.Transf.forward);
        if (angle >= 90)
            return false;

        _currentWaypoint = tw;
        return true;
    }

    protected virtual void PedestrianHit(NPCMovement npc){
    }

    /// <summary>
    /// Only NPCs with a RagdollHelper that are not yet ragdolled are affected. Each one is pushed
    /// at "Hips" along the vehicle's forward with a force scaled by velo / 2. In the three listed
    /// modes the first hit starts the NPC and vehicle recorders at 0 and schedules
    /// OnHitRecordFinished after 2 seconds; without both recorders nothing is recorded. Later hits
    /// within that window start at minus the elapsed time, so a hit 0.8 s in records from -0.8.
    /// </summary>
    private void OnNPCHit(GameObject other)
    {        
        NPCMovement npc = other.GetComponent<NPCMovement>();
        if (npc != null && npc.RH != null && npc.RH.Ragdolled == false)
        {            
            PedestrianHit(npc);
            npc.SetDead(true);
            npc.RH.AddForce(_transf.TransformDirection(Vector3.forward) * drivetrain.velo / 2, "Hips");
            if (_bgm.GetGameMode() == GameMode.eStory || _bgm.GetGameMode() == GameMode.eTaxi || _bgm.GetGameMode() == GameMode.eFreedrive)
            {
                if (_recording == false)
                {
                    SceneRecorder recorder = other.GetComponent<SceneRecorder>();
                    SceneRecorder myrec = GetComponent<SceneRecorder>();
                                                               
                    if (recorder != null && myrec != null)
                    {
                        _replay = true;
                        _recording = true;
                        _recorders.Clear();
                        _recorders.Add(recorder);
                        _recorders.Add(myrec);
                        recorder.Record(0);
                        myrec.Record(0);
                        _recordStartTime = Time.time;
                        vp_Timer.In(2.0f, OnHitRecordFinished);
                    }
                }
                else
                {
                    SceneRecorder recorder = other.GetComponent<SceneRecorder>();                    
                    if (recorder)
                    {
                        recorder.Record(_recordStartTime - Time.time);
                        _recorders.Add(recorder);
                    }
                }
            }            
        }
    }

    /// <summary>
    /// Suspends NPCs and traffic, stops each recorder and freezes its ragdoll, then stops the
    /// vehicle and makes it kinematic. After that it builds the camera toggles and shows the replay
    /// UI through hit camera 0 instead of the main camera. Interior objects are hidden when the
    /// main camera is the free-view camera.
    /// </summary>
    protected virtual void OnHitRecordFinished()
    {        
        _bgm.SuspendNPCs();
        _bgm.SuspendTraffic();

        foreach (SceneRecorder r in _recorders)
        {
            r.Stop();
            NPCMovement npc = r.GetComponent<NPCMovement>();
            if (npc != null && npc.RH != null)
                npc.RH.setKinematic(true);
        }

        if (MainCamera as CameraFreeView != null)
            ActivateFirstPersonObjects(false);

        _rbody.velocity = Vector3.zero;
        _rbody.angularVelocity = Vector3.zero;
        _rbody.isKinematic = true;

        PrepareHitReplay();

        _replayGUI.SetActive(true);
        UIHelper.Instance.AddAll(_replayGUI.transform, false);
        MainCamera.gameObject.SetActive(false);
        HitCameras[0].gameObject.SetActive(true);
        _bgm.EnableCharacter(false, true);
    }

    /// <summary>
    /// The slider's current value is passed to every recorder, so all of them show the same moment.
    /// </summary>
    private void OnReplaySliderChanged()
    {
        foreach (SceneRecorder rec in _recorders)
            rec.ShowTime(UIProgressBar.current.value);
    }

    /// <summary>
    /// One toggle is prepared per hit camera, and only camera 0 starts active with its toggle
    /// forced on. Handlers are cleared before they are added, so repeated replays do not stack
    /// callbacks.
    /// </summary>
    private void PrepareHitReplay()
    {
        int cam = 0;
        for (cam = 0; cam < HitCameras.Length; ++cam)
        {
            HitCameras[cam].gameObject.SetActive(cam==0);
            if (_bgm.ReplayCameras.Length <= cam)
            {
                continue;
            }

            _bgm.ReplayCameras[cam].gameObject.SetActive(true);
            UIToggle t = _bgm.ReplayCameras[cam];
            t.onChange.Clear();
            t.onChange.Add(new EventDelegate(OnHitCameraChanged));
            
            if (!t.value && cam == 0)
            {
                t.value = true;
            }
        }

        // Starts where the first loop stopped, at HitCameras.Length, hiding and clearing any
        // toggles that have no camera.
        for (; cam < _bgm.ReplayCameras.Length; cam++)
        {
            _bgm.ReplayCameras[cam].gameObject.SetActive(false);
            _bgm.ReplayCameras[cam].value = false;
        }

        UIButton b = _bgm.ReplayContinue;
        b.onClick.Clear();
        b.onClick.Add(new EventDelegate(OnHitContinue));
    }

    /// <summary>
    /// The toggle's Tag IntValue picks the hit camera, so each replay toggle needs a matching Tag.
    /// </summary>
    private void OnHitCameraChanged()
    {
        Tag tag = UIToggle.current.GetComponent<Tag>();
        HitCameras[tag.IntValue].gameObject.SetActive(UIToggle.current.value);       
    }

    /// <summary>
    /// Undoes OnHitRecordFinished. Recorders jump to time 1.0, ragdolls become physical again, and
    /// the vehicle is unfrozen at rest. The world resumes, and the recorder list is cleared so the
    /// next hit can record.
    /// </summary>
    protected virtual void OnHitContinue()
    {
        foreach (Camera cam in HitCameras)
            cam.gameObject.SetActive(false);

        MainCamera.gameObject.SetActive(true);

        foreach (SceneRecorder rec in _recorders)
        {
            rec.ShowTime(1.0f);
            RagdollHelper rh = rec.GetComponent<RagdollHelper>();
            if (rh)
                rh.setKinematic(false);
        }

        if (MainCamera as CameraFreeView != null)
            ActivateFirstPersonObjects(true);

        _recorders.Clear();
        _recording = false;
        _replayGUI.SetActive(false);
        UIHelper.Instance.RemoveAll(_replayGUI.transform);
        _rbody.isKinematic = false;

        _rbody.velocity = Vector3.zero;
        _rbody.angularVelocity = Vector3.zero;
        _replay = false;        
        _bgm.EnableCharacter(true, true);
        _bgm.ResumeNPCs();
        _bgm.ResumeTraffic();
    }

    /// <summary>
    /// The change first passes through ChangeScore, positive results double under double XP, and
    /// the total never drops below 0. At a score of 20, a change of -30 leaves 0. The label tween
    /// restarts on every call.
    /// </summary>
    public void UpdateScore(int change)
    {
        change = _bgm.ChangeScore(change);

        if ((change > 0) && LocalPlayer.Instance().IsDoubleXP())
            change *= 2;

        Score += change;
        if (Score < 0)
            Score = 0;
        _scoreLabel.text = Score.ToString();
        TweenScale scale = _scoreLabel.GetComponent<TweenScale>();
        scale.ResetToBeginning();
        scale.PlayForward();
    }

    /// <summary>
    /// Every lamp with a Light gets intensity 2 and range 35 each call, whether shown or hidden.
    /// </summary>
    public void ShowHeadlamps(bool show)
    {
        foreach (GameObject lamp in Headlamps)
        {
            lamp.SetActive(show);            
            if (lamp.GetComponent<Light>())
            {
                lamp.GetComponent<Light>().intensity = 2.0f;
                lamp.GetComponent<Light>().range = 35.0f;
            }
        }
    }
    public int ActiveCamera
    {
        get { return _cam; }
    }

    /// <summary>
    /// Cycles through the cameras, so with three of them index 2 wraps to 0. Returns 0 without
    /// switching when there is at most one camera.
    /// </summary>
    public virtual int ChangeCamera()
    {        
        if (DrivingCameras.Length <= 1)
            return 0;

        _cam++;
        _cam = _cam % DrivingCameras.Length;

        SetCamera(_cam);
        if (_rain)
        {
            _rain.SetCamraLocation(IsFirstPersonCamera());
        }

        return _cam;
    }

    public virtual int GetMaxCameras()
    {
        return DrivingCameras.Length;
    }

    public virtual bool IsFirstPersonCamera()
    {
        return (DrivingCameras[_cam].tag == "FirstPersonCamera");
    }

    public virtual int GetActiveCamera()
    {
        return _cam;
    }

    /// <summary>
    /// Index 1 always uses the free-view camera parented to the vehicle, whatever its tag, while
    /// first-person objects follow the tag. For index 0, the chase camera's distance and height are
    /// the absolute local z and y of DrivingCameras[0], so (0, 3, -8) gives height 3 and distance
    /// 8. Other indices place the camera at that transform; a "TopCamera" tag enables top follow,
    /// otherwise the field of view is set to 60. Headlamp flares are removed in free and top views.
    /// </summary>
    public int SetCamera(int Cam)
    {        
        CameraSmoothFollow myCam         = MainCamera.GetComponent<CameraSmoothFollow>();
        CameraFreeView     fpsCam        = MainCamera.GetComponent<CameraFreeView>();
        CameraTopFollow    topCam        = MainCamera.GetComponent<CameraTopFollow>();
        bool               _firstPerson = (DrivingCameras[Cam].tag == "FirstPersonCamera");

        ActivateFirstPersonObjects(_firstPerson);        
        foreach (GameObject hl in Headlamps)
            if (hl.activeSelf && _flare)
                hl.GetComponent<Light>().flare = _flare;
        
        if (Cam == 1)
        {
            MainCamera = fpsCam;
            MainCamera.transform.parent = _transf;
            fpsCam.Target = DrivingCameras[Cam];
            fpsCam.enabled = true;
            fpsCam.Reset();
            myCam.enabled = false;
            topCam.enabled = false;
            foreach (GameObject hl in Headlamps)
            {
                if (_flare == null)
                    _flare = hl.GetComponent<Light>().flare;
                hl.GetComponent<Light>().flare = null;
            }

            return 1;
        }
        else if (Cam == 0)
        {
            myCam.enabled = true;
            fpsCam.enabled = false;
            topCam.enabled = false;
            MainCamera = myCam;
            MainCamera.transform.parent = null;
            myCam.Target = _transf;
            myCam.Distance = Mathf.Abs(DrivingCameras[Cam].localPosition.z);
            myCam.Height = Mathf.Abs(DrivingCameras[Cam].localPosition.y);
            myCam.Reset();
            myCam.transform.position = _transf.position;
            myCam.transform.Translate(new Vector3(0.0f, myCam.Height, myCam.Distance));                                    
            myCam.transform.LookAt(_transf);

            return Cam;
        }

        fpsCam.enabled = false;
        myCam.enabled = false;
        MainCamera.transform.position = DrivingCameras[Cam].position;
        MainCamera.transform.rotation = DrivingCameras[Cam].rotation;        
        MainCamera.transform.parent = _transf;
        if (DrivingCameras[Cam].tag == "TopCamera")
        {            
            topCam.enabled = true;
            topCam.Reset();
            foreach (GameObject hl in Headlamps)
            {
                if (_flare == null)
                    _flare = hl.GetComponent<Light>().flare;
                hl.GetComponent<Light>().flare = null;
            }
            MainCamera = topCam;
        }
        else
        {
            topCam.enabled = false;
            MainCamera.GetComponent<Camera>().fieldOfView = 60;
        }

        return Cam;
    }

    /// <summary>
    /// First person shows interior objects, hides exterior ones and shows the dashboard needles.
    /// The listed renderers then neither cast nor receive shadows.
    /// </summary>
    protected void ActivateFirstPersonObjects(bool active)
    {
        foreach (GameObject o in InteriorObjects)
            o.SetActive(active);

        foreach (GameObject o in ExteriorObjects)
            o.SetActive(!active);

        if (Dashboard)
            Dashboard.ShowNeedles(active);

        foreach (Renderer r in ShadowCasters)
        {
            r.receiveShadows = !active;
            r.castShadows = !active;
        }
    }
    
    /// <summary>
    /// Flips every lamp, then reports the first lamp's new state, or false when there are no lamps.
    /// </summary>
    public bool ChangeHeadlights()
    {
        foreach (GameObject lamp in Headlamps)
        {
            lamp.SetActive(!lamp.activeSelf);            
        }
        if (Headlamps.Length > 0 && Headlamps[0].activeSelf)
            return true;
        return false;
    }

    /// <summary>
    /// Flips between 0 and 1 and returns true when the handbrake is now applied.
    /// </summary>
    public bool ToggleHandBrake()
    {
        _handbrake = 1.0f - _handbrake;
        return _handbrake > 0.0f;
    }

    /// <summary>
    /// Each factor maps linearly from 0..1 to an offset of -0.3..+0.3 from the default seat, so
    /// 0.75 adds 0.15. Mathf.Lerp clamps factors outside 0..1. The camera moves at once only when
    /// the free-view camera is active.
    /// </summary>
    public void AdjustSeat(float updown, float fwdbck, float leftright)
    {
        Transform pcam = DrivingCameras[1];
        Vector3 pos = _defaultSeatPosition;
        _seatpos[0] = updown;
        _seatpos[1] = fwdbck;
        _seatpos[2] = leftright;
        pos.y += Mathf.Lerp(-0.3f, 0.3f, updown);
        pos.z += Mathf.Lerp(-0.3f, 0.3f, fwdbck);
        pos.x += Mathf.Lerp(-0.3f, 0.3f, leftright);
        pcam.localPosition = pos;
        if (MainCameraScript.GetType() == typeof(CameraFreeView))
        {
            MainCamera.transform.localPosition = pcam.localPosition;
            MainCamera.transform.localEulerAngles = pcam.localEulerAngles;
        }
    }

    /// <summary>
    /// Applies the stored factors the same way as AdjustSeat but moves only the seat transform;
    /// Initialize calls it after loading vp.SeatPos.
    /// </summary>
    private void UpdateFirstPersonSeatPos()
    {
        Transform pcam = DrivingCameras[1];
        Vector3 pos = _defaultSeatPosition;
        pos.y += Mathf.Lerp(-0.3f, 0.3f, _seatpos[0]);
        pos.z += Mathf.Lerp(-0.3f, 0.3f, _seatpos[1]);
        pos.x += Mathf.Lerp(-0.3f, 0.3f, _seatpos[2]);
        pcam.localPosition = pos;
    }

    public void GetSeatAdjustments(out float updown, out float fwdbck, out float leftright)
    {
        updown = _seatpos[0];
        fwdbck = _seatpos[1];
        leftright = _seatpos[2];
    }
}
