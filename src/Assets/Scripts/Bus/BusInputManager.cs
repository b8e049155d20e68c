/*
 * Runs a player-driven bus on top of the shared input manager. It handles the door, horn,
 * indicator and engine start/stop inputs, runs the stop-and-board cycle, and turns harsh
 * acceleration into passenger ragdoll accidents followed by a replay. FixedUpdate is the hub: each
 * physics step it averages acceleration to detect dangerous forces, then calls
 * UpdatePassengerLogic. That method, twice a second, starts boarding when the bus stands near its
 * current stop with a door open, freezes the body and moves the camera, and releases the bus once
 * passengers have settled. The next stop comes either from a fixed route advanced by
 * ActivateNextTarget, with breadth-first path finding and turn arrows, or from IWManager events
 * when no route exists. The passenger lists and the seat map are shared by the boarding, door and
 * accident code, and AddPassenger/RemovePassenger move NPCs between the bus and the stop.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class BusInputManager : PTSInputManager
{
	/// <summary>
	/// Camera anchors used while in a station; _stopcam selects one, and the camera tween targets
	/// it.
	/// </summary>
	public Transform[] StopCameras;
	/// <summary>
	/// Index 0 is spawned when the waypoint after the intersection has "Left" in its name, index 1
	/// for "Right", and index 2 otherwise, so three entries are needed once arrows spawn.
	/// </summary>
	public GameObject[] DirectionPrefabs;
	public GameObject FinishPrefab;
	/// <summary>
	/// Entry spot per door, indexed in the same order as _doorsAnim; LeaveTargets and
	/// ExtraLeaveTargets use the same door index.
	/// </summary>
	public NPCMovementTarget[] BusDoorAreas;
    /// <summary>
    /// Reservable seats or final spots; their count minus the current passenger count caps how many
    /// NPCs may board at a stop.
    /// </summary>
    public NPCMovementTarget[] FinalTargets;

	/// <summary>
	/// Per-door parents whose children carry the NPCMovementTarget points that leaving passengers
	/// walk to.
	/// </summary>
	public Transform[] LeaveTargets;
    /// <summary>
    /// Optional second exit parent per door; it may be null, shorter than the door count, or hold
    /// null entries.
    /// </summary>
    public Transform[] ExtraLeaveTargets;

	/// <summary>
	/// The interior colliders are enabled only when an accident starts, so ragdolled passengers hit
	/// the interior, and are disabled again when the replay is continued.
	/// </summary>
	public Collider InteriorCollider;
	public Collider InteriorCollider2;
	public Collider InteriorCollider3;

	/// <summary>
	/// The entry colliders are disabled while passengers board at a stop and re-enabled when the
	/// bus departs.
	/// </summary>
	public Collider EntryCollider;
	public Collider EntryCollider2;
	public Collider EntryCollider3;

	/// <summary>
	/// When a replay starts only the first camera is active; UI toggles switch the others by the
	/// index stored in their Tag.
	/// </summary>
	public Camera[] ReplayCameras;

	public Animator DoorsAnimator;
	public Animator[] AdditionalDoors;

	public Transform ToCameraPos;
	public Transform FromCameraPos;

	/// <summary>
	/// Bone names; an accident pushes a random one of them, or "Hips" when the array is empty.
	/// </summary>
	public string[] BodyParts;

	/// <summary>
	/// When positive, adds an upward component to each accident force that grows from LiftForce
	/// toward 2 × LiftForce with the averaged acceleration.
	/// </summary>
	public float LiftForce;
	public Light[] InteriorLights;
	public AudioSource DoorsAudio;
	public AudioSource HornAudio;
	public GameObject MiddleSection;
	public GameObject RearSection;
	/// <summary>
	/// When set, the body is frozen only after a coroutine has lowered the suspension, and the
	/// suspension is raised again before the camera returns.
	/// </summary>
	public bool LoweringSuspension;
	public AudioSource RequestStop;

	/// <summary>
	/// -1 leaves free seats as the only cap; any value of 0 or more further limits boarders per
	/// stop.
	/// </summary>
	public int MaxConcurrentPassengers = -1;
	/// <summary>
	/// -1 means no limit; otherwise ActivateLeaveBus stops picking leavers once this many are
	/// chosen.
	/// </summary>
	public int MaxConcurrentLeavers = -1;

	/// <summary>
	/// Set when the start/stop toggle is pressed with the engine below minRPM; GetInput then keeps
	/// requesting a start until the engine catches.
	/// </summary>
	private bool _starting;
	/// <summary>
	/// Last value from the start/stop input; while false, GetInput passes the base values through
	/// unchanged.
	/// </summary>
	private bool _startstop; 

	/// <summary>
	/// Original wheel suspension rates, captured on the first lowering; they serve both as the
	/// restore target and as the per-second step size.
	/// </summary>
	private float[] _suspensionValues;
	/// <summary>
	/// Stop whose boarders and leavers were already picked by an IWManager event; it is cleared
	/// when boarding begins, so the same stop is not picked twice in a row.
	/// </summary>
	private BusStopTriggerArea _busStopRequest;

	protected Quaternion _prevRot = Quaternion.identity;
	/// <summary>
	/// Ring buffer of the last 20 per-step accelerations; _accIdx modulo its count selects the slot
	/// to overwrite.
	/// </summary>
	protected List<float> _accList = new List<float>(new float[20]);
	protected List<NPCMovement> _passengers = new List<NPCMovement>();
	/// <summary>
	/// Seat reserved for each passenger; a seat is handed out only while no other NPC holds it.
	/// </summary>
	protected Dictionary<NPCMovement, NPCMovementTarget> _npc2seat = new Dictionary<NPCMovement, NPCMovementTarget>();
	/// <summary>
	/// NPCs boarding at the current stop; AddPassenger promotes them into _passengers.
	/// </summary>
	protected List<NPCMovement> _newpassengers = new List<NPCMovement>();		
	/// <summary>
	/// Passengers picked to get off at the current stop; they remain in _passengers until
	/// RemovePassenger.
	/// </summary>
	protected List<NPCMovement> _leavingpassengers = new List<NPCMovement>();
	protected List<BusStopTriggerArea> _visitedBusStops = new List<BusStopTriggerArea>();
	/// <summary>
	/// Timers that release hand grips after an accident; OnRecordFinished cancels any still
	/// pending.
	/// </summary>
	protected List<vp_Timer> _jointTimers = new List<vp_Timer>();
	protected List<Animator> _doorsAnim = new List<Animator>();
	protected float _prevVelocity;
	protected int _accIdx;
	protected float _sideForce;
	/// <summary>
	/// Threshold for the averaged acceleration plus side force in FixedUpdate.
	/// </summary>
	public float _dangerForce = 300.0f;
	protected TrafficWaypoint _nextStop;
	protected TrafficWaypoint _nextIntersection;
	/// <summary>
	/// Waypoint path to _nextStop, taken from route data or built by FindPath, which appends to it.
	/// </summary>
	protected List<TrafficWaypoint> _path;
	protected List<BusRouteData> _route;
	protected BusStopTriggerArea _prevBusStop;
	/// <summary>
	/// Index of the route entry ActivateNextTarget takes next; it returns to 0 once the route is
	/// completed.
	/// </summary>
	protected int _stopidx;
	protected BusRouteData _busRouteData;
    /// <summary>
    /// Time.time before which UpdatePassengerLogic does nothing, limiting it to one pass every 0.5
    /// s.
    /// </summary>
    protected float _updatePassengerTime;
	protected float _busstopWarningTime;
    /// <summary>
    /// Set when doors are open while moving faster than 0.25; in the station branch it lets the bus
    /// depart without waiting for closed doors or throttle.
    /// </summary>
    protected bool _doorsOpenedDriving;
	/// <summary>
	/// True from the start of boarding until departure; while true, camera queries and switching
	/// use StopCameras.
	/// </summary>
	protected bool _inStation;
    protected GameObject _targetInstance;
	protected GameObject _finishInstance;
	protected BusStopTriggerArea _busstop;
	/// <summary>
	/// Time the force threshold was first exceeded; 0 means it is not currently exceeded.
	/// </summary>
	protected float _overForceStartTime;
	protected vp_Timer _recordTimer;
	protected vp_Timer _spawnDirTimer;
	protected GameObject _confirmDialog;
	protected bool _started;
	protected bool _confirmed;
	/// <summary>
	/// Boarders counted since the last completed round; FinishBusRoute reports it and resets it.
	/// </summary>
	protected int _roundPassengers;
	protected float _lastPassengerHitTime;
	/// <summary>
	/// Remembers that the stop marker was hidden for a replay, so continuing shows it again.
	/// </summary>
	protected bool _stopEffectActive;
	/// <summary>
	/// Parent of the last triggered waypoint; the path is re-evaluated only when this changes.
	/// </summary>
	protected Transform _roadSection;
	protected SSTools.CallbackArg _doorsCallback;
	/// <summary>
	/// Assigned only when there is no fixed route; while non-null, OnBusTrigger skips route
	/// navigation.
	/// </summary>
	protected IWManager _iw;
	protected int _stopcam = 0;
	/// <summary>
	/// Whether the main camera was enabled before the stop view disabled it; restored after the
	/// reverse tween.
	/// </summary>
	protected bool _activateMainCamera;
	protected LevelData _level;

	public float DangerForce {
		get {
			return _dangerForce;
		}
		set {
			_dangerForce = value;
		}
	}

	public List<BusRouteData> Route {
		get {
			return _route;
		}
	}

	/// <summary>
	/// The setter wraps to 0 at or past the camera count: with 3 cameras, setting 3 gives 0.
	/// </summary>
	public int StationCam {
		get {
			return _stopcam;
		}
		set {
			_stopcam = value;
			if (_stopcam >= StopCameras.Length) {
				_stopcam = 0;
			}
		}
	}

	/// <summary>
	/// Clearing is ignored while the body is kinematic, so leaving a trigger does not drop the stop
	/// during boarding or an accident. A stop is accepted only if it is the current target's
	/// trigger, is not the stop just left, and faces within 70° of the bus heading. Any other value
	/// changes nothing.
	/// </summary>
	public BusStopTriggerArea BusStop {
		get {
			return _busstop;
		}
		set {
			if (value == null && _rbody.isKinematic) {
				return;
			}
			if (value == null) {
				_busstop = null;
			}
			if (value != null && _busRouteData != null && _busRouteData.BusStopTrigger == value) {
				if (_prevBusStop == value) {
					return;
				}
				if (Vector3.Angle(_transf.forward, value.transform.forward) < 70.0f) {
					_notification.Add("Bus stop, brake and when stopped open doors", false);
					_busstop = value;
				}
			}
		}
	}

	/// <summary>
	/// Zeroes the acceleration history and seeds the previous speed, so the first FixedUpdate does
	/// not average in stale values.
	/// </summary>
	protected void OnEnable() {
		for (var i = 0; i < _accList.Count; i++) {
			_accList[i] = 0.0f;
		}
		_prevVelocity = _rbody.velocity.magnitude;
	}

	protected void OnDisable() {		
	}

	/// <summary>
	/// Cancels a pending arrow spawn so its callback does not run after the bus is gone.
	/// </summary>
	private void OnDestroy() 
	{
		if(_spawnDirTimer)
		{
			_spawnDirTimer.Cancel();
		}
	}

	/// <summary>
	/// Binds the five input callbacks, gathers door animators and starts the engine. The main
	/// animator comes first, then the additional ones, skipping nulls; that order defines the door
	/// index used by BusDoorAreas, LeaveTargets and the input's door buttons.
	/// </summary>
	public override void Initialize(VehicleProperties vp, PlayerInput input, int cam, int gearbox) {
		base.Initialize(vp, input, cam, gearbox);
		_input.BindCallbacks(PerformDoorsAction, PerformDirLeftAction, PerformDirRightAction, PerformHornAction, PerformEngineStartStopAction);
		if (DoorsAnimator) {
			_doorsAnim.Add(DoorsAnimator);
		}
		foreach (Animator anim in AdditionalDoors) {
			if (anim) {
				_doorsAnim.Add(anim);
			}
		}
		// The count excludes null animators, so a missing one shifts the index mapping of every
		// later door.
		_input.SetDoorCount(_doorsAnim.Count);
		_rbody.velocity = _transf.forward * 0.25f;
        LCDHelper helper = GetComponent<LCDHelper>();
		if (helper != null) {
            if (helper.Long != null && helper.Long.Length > 0) {
			    foreach (LCDText lcd in helper.Long) {
				    lcd.Text = _bgm.Local.LCDLong;
			    }
            }
            if (helper.Short != null && helper.Short.Length > 0) {
                foreach (LCDText lcd in helper.Short) {
                    lcd.Text = _bgm.Local.LCDShort;
                }
            }
		}
		// The station camera index comes from the vehicle properties as given; it is not wrapped
		// here, unlike the StationCam setter.
		_stopcam = vp.StationCam;
        GetComponent<Drivetrain>().StartEngine();
	}

    /// <summary>
    /// After the base input, while the start/stop toggle is on: during a start, the start request
    /// is repeated while rpm is below minRPM; during a stop, throttle is forced to zero below 5
    /// km/h.
    /// </summary>
    protected override void GetInput (out float throttleInput, out float brakeInput, out float steerInput, out float handbrakeInput, out float clutchInput, out bool startEngineInput, out int targetGear) 
    {
        base.GetInput (out throttleInput, out brakeInput, out steerInput, out handbrakeInput, out clutchInput, out startEngineInput, out targetGear);
        if(_startstop)
        {
            if(_starting)
            {
                if(drivetrain.rpm < drivetrain.minRPM)
                {
                    startEngineInput = true;
                }
            }
            else
            {
                if(drivetrain.FakeVeloKmh < 5)
                {
                    throttleInput = 0.0f;
                }
            }
        }
    }

	/// <summary>
	/// args is the pressed state; pressing notifies nearby NPCs and plays the horn looped,
	/// releasing stops it.
	/// </summary>
	private void PerformHornAction(object args) {
		bool v = (bool) args;
		if (HornAudio) {
            if (v) {
				_bgm.NotifyNPCHorn(HornAudio.transform);
                HornAudio.loop = true;
                HornAudio.Play();
            } else {
                HornAudio.Stop();
            }
		}
	}

    /// <summary>
    /// Holds the drivetrain's normal friction factor while a stopped engine runs with friction 10;
    /// written back on restart or when the toggle goes off.
    /// </summary>
    float _engfrictionfactor = 0.25f;
    /// <summary>
    /// Toggling on with the engine below minRPM starts ignition. Toggling on with the engine
    /// running cuts ignition and raises friction to 10 so it spins down, saving the old factor
    /// first. Toggling off restores the factor and ignition.
    /// </summary>
    private void PerformEngineStartStopAction(object args)
    {
        _startstop = (bool) args;
        Debug.Log(_startstop);
        // false -> true
        if(_startstop)
        {
            if(drivetrain.rpm < drivetrain.minRPM)
            {
                _starting = true;
                drivetrain.engineFrictionFactor = _engfrictionfactor;
                drivetrain.ignition = true;
            }
            else
            {
                // lets stop the engine we have already started 
                _starting = false;
                drivetrain.ignition = false;
                _engfrictionfactor = drivetrain.engineFrictionFactor;
                drivetrain.engineFrictionFactor = 10f;
            }
        }
        // true -> false
        else
        {
            drivetrain.engineFrictionFactor = _engfrictionfactor;
            drivetrain.ignition = true;
        }
    }

    /// <summary>
    /// Flips the left indicator and clears the right one; PerformDirRightAction mirrors this.
    /// </summary>
    private void PerformDirLeftAction() {
		TurnSignals signals = GetComponent<TurnSignals>();
		if (signals) {
			signals.SetDirLights(!signals.Left, false);
		}
	}

	private void PerformDirRightAction() {
		TurnSignals signals = GetComponent<TurnSignals>();
		if (signals) {
			signals.SetDirLights(false, !signals.Right);
		}
	}

    /// <summary>
    /// The toggle that fired carries a Tag whose IntValue indexes ReplayCameras.
    /// </summary>
    private void OnReplayCameraChanged() {
		Tag camTag = UIToggle.current.GetComponent<Tag>();
		ReplayCameras[camTag.IntValue].gameObject.SetActive(UIToggle.current.value);
	}

	/// <summary>
	/// Returns from an accident replay to driving. It hides the replay UI and cameras, rewinds and
	/// releases the recorded passengers, unfreezes the bus and wipes motion history so the restart
	/// itself cannot trigger a new accident.
	/// </summary>
	private void OnReplayContinue() {
		if (InteriorCollider) {
			InteriorCollider.enabled = false;
		}
		if (InteriorCollider2) {
			InteriorCollider2.enabled = false;
		}
		if (InteriorCollider3) {
			InteriorCollider3.enabled = false;
		}
		if (IsFirstPersonCamera()) {
			ActivateFirstPersonObjects(true);
		}
		foreach (Camera cam in ReplayCameras) {
			cam.gameObject.SetActive(false);
		}
		MainCamera.gameObject.SetActive(true);
		// Each hand IK gets a free hinge joint back: an existing one is detached, and a missing
		// one, as after a joint broke in the accident, is recreated with break limits of 1000.
		foreach (NPCMovement npc in _passengers) {
			if (npc.RightHandIK != null) {
				HingeJoint hj = npc.RightHandIK.GetComponent<HingeJoint>();
				if (hj) {
					hj.connectedBody = null;
				} else {
					hj = npc.RightHandIK.gameObject.AddComponent<HingeJoint>();
					hj.breakForce = 1000.0f;
					hj.breakTorque = 1000.0f;
				}
			}
			if (npc.LeftHandIK != null) {
				HingeJoint hj = npc.LeftHandIK.GetComponent<HingeJoint>();
				if (hj) {
					hj.connectedBody = null;
				} else {
					hj = npc.LeftHandIK.gameObject.AddComponent<HingeJoint>();
					hj.breakForce = 1000.0f;
					hj.breakTorque = 1000.0f;
				}
			}
			SceneRecorder recorder = npc.GetComponent<SceneRecorder>();
			// Rewinds the recording to its start and hands the pose back to the animator, which
			// OnRecordFinished disabled.
			recorder.ShowTime(0.0f);
			npc.Animator.enabled = true;
		}
		_recorders.Clear();
		_replayGUI.SetActive(false);
        UIHelper.Instance.RemoveAll(_replayGUI.transform);
		_rbody.isKinematic = false;
		if (RearSection != null) {
			RearSection.GetComponent<Rigidbody>().isKinematic = false;
		}
		if (MiddleSection != null) {
			MiddleSection.GetComponent<Rigidbody>().isKinematic = false;
		}
		// The bus restarts from rest, and the previous speed and rotation match that, so the next
		// step computes no acceleration or turn spike.
		_rbody.velocity = Vector3.zero;
		_rbody.angularVelocity = Vector3.zero;
		_prevVelocity = 0.0f;
		_prevRot = _transf.rotation;
		// Without this, the pre-accident spike would stay in the 20-step average and could fire
		// again at once.
		for (var i = 0; i < _accList.Count; i++) {
			_accList[i] = 0.0f;
		}
		_replay = false;
		// Shows the stop marker again if it was hidden when the replay began.
		if (_busstop && _stopEffectActive) {
			_busstop.StopEffect.SetActive(true);
			_stopEffectActive = false;
		}
		// Interior lights switched on for the replay at night are switched off.
		if (IWClimate.Instance.Night) {
			foreach (Light lgt in InteriorLights) {
				lgt.enabled = false;
			}
		}
		_bgm.ShowDriverCamera(true);
		_bgm.EnableCharacter(true, true);
    }

    /// <summary>
    /// After a pedestrian-hit replay, motion history is reset like the accident path, the stop
    /// marker is restored, and the first hit camera stops following.
    /// </summary>
    protected override void OnHitContinue() {
		base.OnHitContinue();
		_prevVelocity = 0.0f;
		_prevRot = _transf.rotation;
		for (var i = 0; i < _accList.Count; i++) {
			_accList[i] = 0.0f;
		}
		if (_busstop && _stopEffectActive) {
			_busstop.StopEffect.SetActive(true);
			_stopEffectActive = false;
		}
		_bgm.ShowDriverCamera(true);
		CameraSmoothFollow csf = HitCameras[0].GetComponent<CameraSmoothFollow>();
		if (csf) {
			csf.Target = null;
			csf.enabled = false;
		}
	}

	/// <summary>
	/// Hides the stop marker, remembering it was visible, and points the first hit camera at the
	/// hips of the first recording; _recorders must hold one by now.
	/// </summary>
	protected override void OnHitRecordFinished() {
		base.OnHitRecordFinished();
		_bgm.ShowDriverCamera(false);
		if (_busstop && _busstop.StopEffect.activeSelf) {
			_stopEffectActive = true;
			_busstop.StopEffect.SetActive(false);
		}
		CameraSmoothFollow csf = HitCameras[0].GetComponent<CameraSmoothFollow>();
		if (csf) {
			csf.Target = SSTools.FindChildTransform("Hips", _recorders[0].transform, true);
			csf.enabled = true;
		}
	}

	/// <summary>
	/// -1 drives every door; any other index outside the list is ignored.
	/// </summary>
	protected virtual void ActivateDoorsAnimation(bool open, int door = -1)
    {
		if (door == -1) {
			foreach (Animator anim in _doorsAnim) {
				anim.SetBool("OpenDoors", open);
			}
		} else if (door >= 0 && _doorsAnim.Count > door) {
			_doorsAnim[door].SetBool("OpenDoors", open);
		}
	}
    
	/// <summary>
	/// Toggles one door, or all doors for -1. For -1 the doors count as open if any is open, so the
	/// toggle then closes them all. Before changing anything it refuses to close in a station while
	/// passengers move. It then reroutes waiting boarders toward a newly opened door, and after
	/// animating it retargets leaving passengers to the new set of open exits.
	/// </summary>
	protected virtual void PerformDoorsAction(object arg) {
		if (_replay) {
			return;
		}
		if (_doorsAnim.Count == 0) {
			return;
		}
		bool open = false;
		// arg is a boxed int door index, and -1 addresses all doors.
		int dooridx = (int)arg;
		if (dooridx == -1) {
			foreach (Animator anim in _doorsAnim) {
				open = anim.GetBool("OpenDoors");
				if (open) {
					break;
				}
			}
		} else if (_doorsAnim.Count > dooridx && dooridx >= 0) {
			open = _doorsAnim[dooridx].GetBool("OpenDoors");
		} else {
			Debug.LogError("Invalid door index " + dooridx);
		}
		// Only closing in a station is checked; opening is never blocked.
		if (_inStation && open) {
			if (!IsSafeToCloseDoors()) {
				_notification.CancelActiveMessage(true);
				_notification.Add("Please wait! Passengers are still moving!", false);
				return;
			}
		}
		// Runs only when opening a valid single door in a station. Boarders already standing at
		// any door area may switch to the new one by chance, and the odds rise the closer the new
		// door is. Example: 4 m from the current area and 3 m from the new door gives 4 < 4.5, a
		// 1-in-2 roll; if that fails, 4 < 6 gives a 1-in-3 roll, then 4 < 7.5 a 1-in-4 roll.
		if (!open && _inStation && BusDoorAreas.Length > dooridx && dooridx >= 0) {
			List<NPCMovement> arrived = new List<NPCMovement>();
			foreach (NPCMovement npc in _newpassengers) {
				foreach (NPCMovementTarget tg in BusDoorAreas) {
					if (npc.LastTarget == tg) {
						arrived.Add(npc);
					}
				}
			}
			NPCMovementTarget target = BusDoorAreas[dooridx];
			foreach (NPCMovement npc in arrived) {
				float dlast = (npc.Transf.position - npc.LastTarget.transform.position).magnitude;
				float dentry = (npc.Transf.position - target.transform.position).magnitude;
				if (dlast < (dentry * 1.5f) && UnityEngine.Random.Range(0, 2) == 0) {
					npc.SetTarget(target);
				} else if (dlast < (dentry * 2.0f) && UnityEngine.Random.Range(0, 3) == 0) {
					npc.SetTarget(target);
				} else if (dlast < (dentry * 2.5f) && UnityEngine.Random.Range(0, 4) == 0) {
					npc.SetTarget(target);
				}
			}
		}
		// The door sound starts only if it is not already playing.
		if (DoorsAudio && !DoorsAudio.isPlaying) {
			DoorsAudio.PlayDelayed(0.1f);
		}
		// Closing at near standstill clears the flag that allowed departure with open doors.
		if (!open && drivetrain.velo < 0.25f) {
			_doorsOpenedDriving = false;
		}
		if (_doorsCallback != null) {
			_doorsCallback(!open);
		}
		// The new state is the inverse of the state read above.
		ActivateDoorsAnimation(!open, dooridx);
        _input.SetDoorsState(!open, dooridx);
        
		// Exits are computed after the animator parameters are set, so the lists reflect the new
		// door state.
		List<NPCMovementTarget> entryTargets = new List<NPCMovementTarget>();
		List<Transform> exitDoors = new List<Transform>();
		CalculateLeaveTargets(exitDoors, entryTargets);
		foreach (NPCMovement npc in _leavingpassengers) {
			NPCMovementTarget target = this.FindClosestLeaveTarget(npc, entryTargets.ToArray(), exitDoors.ToArray());
			// Each leaver still parented to the bus has a 1-in-2 chance to switch to the closest
			// open exit, if that exit differs from its current target.
			if (target != null && target != npc.LastTarget && UnityEngine.Random.Range(0, 2) == 1) {
				if (SSTools.IsParentTransform(npc.Transf, _transf)) {
					npc.SetTarget(target);
				}
			}
		}
	}

	/// <summary>
	/// For each open door that has a door area, adds that area to entryTargets and its leave
	/// target, plus any extra one, to exitDoors. LeaveTargets must be at least as long as the door
	/// areas used.
	/// </summary>
	private void CalculateLeaveTargets(List<Transform> exitDoors, List<NPCMovementTarget> entryTargets) {
		for (int i = 0; i < _doorsAnim.Count; i++) {
			if (i >= BusDoorAreas.Length) {
				break;
			}
			var anim = _doorsAnim[i];
			if (anim.GetBool("OpenDoors")) {
				entryTargets.Add(BusDoorAreas[i]);
				Transform tr = LeaveTargets[i];
				exitDoors.Add(tr);
                if (ExtraLeaveTargets != null && i < ExtraLeaveTargets.Length) {
                    tr = ExtraLeaveTargets[i];
                    if (tr != null) {
                        exitDoors.Add(tr);
                    }
                }
			}
		}
	}

	/// <summary>
	/// Two-phase state machine, run at most every 0.5 s. Outside a station it waits for an open
	/// door, standstill and a position within 10 m of the stop, then starts boarding. In a station
	/// it waits until the door-closing check passes and then departs, which needs closed doors,
	/// throttle of at least 0.5, or doors that were opened while driving.
	/// </summary>
	private void UpdatePassengerLogic() {
		if (_replay) {
			return;
		}
		if (_updatePassengerTime > Time.time) {
			return;
		}
		_updatePassengerTime = Time.time + 0.5f;
		if (_doorsAnim.Count == 0) {
			return;
		}
		if (_busstop == null) {
			return;
		}
		bool open = false;
		// A door still in an animator transition does not count as open yet.
		for (int i = 0; i < _doorsAnim.Count; i++) {
			if (i >= BusDoorAreas.Length) {
				break;
			}
			var anim = _doorsAnim[i];
			if (anim.GetBool("OpenDoors") && !anim.IsInTransition(0)) {
				open = true;
				break;
			}
		}
		if (!_inStation) {
			if (!open) {
				return;
			}
			// Opening doors while rolling only records the fact and waits.
			if (drivetrain.velo > 0.25f) {
                _doorsOpenedDriving = true;
				return;
			}
			var dynamics = GetComponent<CarDynamics>();
			Transform com = dynamics.centerOfMass;
			if (com == null) {
				com = _transf;
			}
			// Squared distance from the centre of mass: 100 means 10 m.
			float d = (com.position - _busstop.transform.position).sqrMagnitude;
			if (d > 100.0f) {
				// Warns at most once per second, and only while stopped.
				if (drivetrain.velo < 0.25f && _busstopWarningTime < Time.time) {
					_busstopWarningTime = Time.time + 1.0f;
					_notification.Add("You are too far!", false);
				}
				return;
			}
			_inStation = true;

			List<NPCMovementTarget> entryTargets = new List<NPCMovementTarget>();
			List<Transform> exitDoors = new List<Transform>();
			CalculateLeaveTargets(exitDoors, entryTargets);

			float fd = (_transf.position - _busstop.transform.position).magnitude;
			// Scores how close the bus stopped to 6 m from the stop's origin: 6 m gives 3 points,
			// 9 m gives |9 - 6| = 3, Lerp(3, 0, 0.5) = 1.5, cast to 1; 12 m or more gives 0.
			float dscore = fd > 6.0f ? fd - 6.0f : 6.0f - fd;
			UpdateScore((int) Mathf.Lerp(3.0f, 0.0f, dscore / 6.0f));

			if (IsFirstPersonCamera()) {
				ActivateFirstPersonObjects(false);
			}
			// Free seats, capped by MaxConcurrentPassengers when that is set and smaller.
			int maxpass = FinalTargets.Length - _passengers.Count;
			if (MaxConcurrentPassengers >= 0 && MaxConcurrentPassengers < maxpass) {
				maxpass = MaxConcurrentPassengers;
			}
			foreach (NPCMovementTarget tg in entryTargets) {
				tg.Reset();
			}
			// Boarders preselected by an IWManager event belong to another stop if they are not
			// parented to this one; both lists are then discarded and picked again here.
			if (_newpassengers.Count > 0 && _newpassengers[0].Transf.parent != _busstop.transform) {
				_newpassengers.Clear();
				_leavingpassengers.Clear();
			}
			// Lists preselected for this stop are reused, so the boarders match the stop-request
			// chime already given.
			if (_newpassengers.Count == 0) {
				_newpassengers = _busstop.Enter(_newpassengers, maxpass);
				_leavingpassengers = this.ActivateLeaveBus(_busstop, _leavingpassengers, _newpassengers.Count);
			}
			_roundPassengers += _newpassengers.Count;
			_busStopRequest = null;
            foreach (var npc in _newpassengers) {
				// Each boarder walks to a random open door area; it is switched to layer 21 with
				// its hit trigger off until departure, when leavers are set to layer 10.
				npc.SetTarget(entryTargets[UnityEngine.Random.Range(0, entryTargets.Count)]);
                npc.gameObject.layer = 21;
                npc.HitTrigger.enabled = false;
            }
			_bgm.Stats.BusPassengers += _newpassengers.Count;
			var menu = GameMenuHelper.Instance;
            menu.RequestStop.SetActive(false);
			_busstop.StopEffect.SetActive(false);
			if (EntryCollider) {
				EntryCollider.enabled = false;
			}
			if (EntryCollider2) {
				EntryCollider2.enabled = false;
			}
			if (EntryCollider3) {
				EntryCollider3.enabled = false;
			}
			// Leavers head for the nearest exit, let go of the hand holds, stand up, and get their
			// CharacterController enabled, which keeps the door-closing check false until they are
			// off the bus.
			for (int i = 0; i < _leavingpassengers.Count; i++) {
				NPCMovement npc = _leavingpassengers[i];
				NPCMovementTarget tg = FindClosestLeaveTarget(npc, entryTargets.ToArray(), exitDoors.ToArray());
				npc.SetTarget(tg);
				npc.LeftHandIK = null;
				npc.RightHandIK = null;
				npc.SetAnimatorVariable("Sit", false);
				var cc = npc.GetComponent<CharacterController>();
				if (cc) {
					cc.enabled = true;
				}
				RagdollHelper helper = npc.GetComponent<RagdollHelper>();
				if (helper) {
					helper.UpdateColliders();
				}
			}
			// Example: 1 boarder and 2 leavers give "1 passenger enter, 2 passengers depart".
			if (_leavingpassengers.Count > 0 || _newpassengers.Count > 0) {
				string msg = string.Empty;
				if (_newpassengers.Count > 0) {
					if (_newpassengers.Count == 1) {
						msg += _newpassengers.Count.ToString() + " passenger enter";
					} else {
						msg += _newpassengers.Count.ToString() + " passengers enter";
					}
				}
				if (_leavingpassengers.Count > 0) {
					if (msg.Length > 0) {
						msg += ", ";
					}
					if (_leavingpassengers.Count == 1) {
						msg += _leavingpassengers.Count.ToString() + " passenger depart";
					} else {
						msg += _leavingpassengers.Count.ToString() + " passengers depart";
					}
				}
				_notification.Add(msg, false);
				// The current camera pose is saved as the tween start, so departure reverses back
				// to it.
				FromCameraPos.position = MainCamera.transform.position;
				FromCameraPos.rotation = MainCamera.transform.rotation;
				var tweener = MainCamera.GetComponent<TweenTransform>();
				tweener.onFinished.Clear();
				// With lowering, the body freezes only after the camera tween ends and the
				// suspension is down; otherwise it freezes at once.
				if (LoweringSuspension) {
					tweener.AddOnFinished(delegate() {
						StartCoroutine(this.LowerSuspension());
					});
				} else {
					_rbody.isKinematic = true;
					if (RearSection != null) {
						RearSection.GetComponent<Rigidbody>().isKinematic = true;
					}
					if (MiddleSection != null) {
						MiddleSection.GetComponent<Rigidbody>().isKinematic = true;
					}
				}
				tweener.from = FromCameraPos;
				tweener.to = StopCameras[_stopcam];
				tweener.PlayForward();
				// The main camera component is disabled while the tween moves it to the stop
				// camera.
				_activateMainCamera = MainCamera.enabled;
				MainCamera.enabled = false;
				if (IWClimate.Instance.Night) {
					foreach (Light lgt in InteriorLights) {
						lgt.enabled = true;
					}
				}
			} else {
				// With nobody moving, the next passes find the stop closable and let the bus
				// depart.
				_notification.Add("No one wants to enter or exit!", false);
			}
			_bgm.UpdateUICamera();
		} else {
			// The passenger-moving sound loops while any passenger is still walking.
			bool closable = IsSafeToCloseDoors();
			if(!closable)
            {
				GameMenuHelper.Instance.PassengerMoving.Play();
            }
			else
            {
				GameMenuHelper.Instance.PassengerMoving.Stop();
			}
			if (closable) {
				// Unless doors were opened while driving, open doors with throttle below 0.5 keep
				// the bus waiting.
				if (!_doorsOpenedDriving) {
					if (open && drivetrain.throttle < 0.5f) {
						return;
					}
				}
				if (IsFirstPersonCamera()) {
					ActivateFirstPersonObjects(true);
				}
				// Departure: the camera tweens back, the bus is unfrozen, the stop is recorded,
				// and boarders and leavers are released.
				_inStation = false;
				var tweener = MainCamera.GetComponent<TweenTransform>();
				tweener.onFinished.Clear();
				if (LoweringSuspension) {
					StartCoroutine(this.RestoreSuspension());
				} else {
					_rbody.isKinematic = false;
					if (RearSection != null) {
						RearSection.GetComponent<Rigidbody>().isKinematic = false;
					}
					if (MiddleSection != null) {
						MiddleSection.GetComponent<Rigidbody>().isKinematic = false;
					}
					tweener.SetOnFinished(delegate() {
						if (_activateMainCamera) {
							MainCamera.enabled = true;
						}
					});
					tweener.PlayReverse();
				}
				_visitedBusStops.Add(_busstop);
				// _prevBusStop makes the BusStop setter ignore this stop if its trigger fires
				// again.
				_prevBusStop = _busstop;
				_busstop = null;
				_newpassengers.Clear();
				foreach (var npc in _leavingpassengers) {
					npc.gameObject.layer = 10;
					npc.HitTrigger.enabled = true;
				}
				if (EntryCollider) {
					EntryCollider.enabled = true;
				}
				if (EntryCollider2) {
					EntryCollider2.enabled = true;
				}
				if (EntryCollider3) {
					EntryCollider3.enabled = true;
				}
				_leavingpassengers.Clear();
				_notification.Add("You can start driving!", false);
				if (IWClimate.Instance.Night) {
					foreach (Light lgt in InteriorLights) {
						lgt.enabled = false;
					}
				}
				// At a terminal's custom stop, shows the exit arrow: left when the stop is on the
				// opposite side, right otherwise.
				var iws = _prevBusStop.GetComponent<IWCustomStop>();
				if (iws != null) {
					IWBusTerminal term = iws.GetComponentInParent<IWBusTerminal>();
					if (term != null) {
						term.ResetDirectionArrows();
						if (iws.OppositeSide) {
							term.ExitTurnLeft.SetActive(true);
						} else {
							term.ExitTurnRight.SetActive(true);
						}
					}
				}
				_bgm.UpdateUICamera();
			} else {
				// Not closable yet: pressing throttle above 0.5 with passengers moving warns at
				// most every 2 s.
				if (drivetrain.throttle > 0.5f) {
					if (_leavingpassengers.Count > 0 || _newpassengers.Count > 0) {
						if (_busstopWarningTime < Time.time) {
							_busstopWarningTime = Time.time + 2.0f;
							_notification.CancelActiveMessage(true);
							_notification.Add("Please wait! Passengers are still moving!", false);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Lowers every wheel's suspension by 75% of its original rate per second, so a full drop takes
	/// about 1.33 s. Example: rate 40000 at deltaTime 0.02 loses 600 per step. Once a wheel reaches
	/// zero it is clamped there, the loop ends, and the bus and its sections are frozen.
	/// </summary>
	private IEnumerator LowerSuspension() {
		if (_suspensionValues == null) {
			_suspensionValues = new float[_allWheels.Count];
			for (var i = 0; i < _suspensionValues.Length; i++) {
				_suspensionValues[i] = _allWheels[i].suspensionRate;
			}
		}
		bool done = false;
		while (!done) {
			for (var i = 0; i < _suspensionValues.Length; i++) {
				_allWheels[i].suspensionRate -= _suspensionValues[i] * Time.deltaTime * 0.75f;
				if (_allWheels[i].suspensionRate < 0.0f) {
					_allWheels[i].suspensionRate = 0.0f;
					done = true;
				}
			}
			if (!done) {
				yield return null;
			}
		}
		_rbody.isKinematic = true;
		if (RearSection != null) {
			RearSection.GetComponent<Rigidbody>().isKinematic = true;
		}
		if (MiddleSection != null) {
			MiddleSection.GetComponent<Rigidbody>().isKinematic = true;
		}
	}

	/// <summary>
	/// Unfreezes the bodies first so the rising suspension can lift the bus. If the suspension was
	/// never lowered, the camera reverses at once. Otherwise rates rise at the same speed until one
	/// reaches its original value, then after 0.25 s the camera tween reverses and the main camera
	/// is re-enabled when it ends.
	/// </summary>
	private IEnumerator RestoreSuspension() {
		TweenTransform tw = MainCamera.GetComponent<TweenTransform>();
		tw.onFinished.Clear();
		_rbody.isKinematic = false;
		if (RearSection != null) {
			RearSection.GetComponent<Rigidbody>().isKinematic = false;
		}
		if (MiddleSection != null) {
			MiddleSection.GetComponent<Rigidbody>().isKinematic = false;
		}
		if (_suspensionValues == null) {
			tw.SetOnFinished(delegate() {
				if (_activateMainCamera) {
					MainCamera.enabled = true;
				}
			});
			tw.PlayReverse();
			yield break;
		}
		bool done = false;
		while (!done) {
			for (var i = 0; i < _suspensionValues.Length; i++) {
				_allWheels[i].suspensionRate += _suspensionValues[i] * Time.deltaTime * 0.75f;
				if (_allWheels[i].suspensionRate >= _suspensionValues[i]) {
					_allWheels[i].suspensionRate = _suspensionValues[i];
					done = true;
				}
			}
			if (!done) {
				yield return null;
			}
		}
		yield return new WaitForSeconds(0.25f);
		tw.SetOnFinished(delegate() {
			if (_activateMainCamera) {
				MainCamera.enabled = true;
			}
		});
		tw.PlayReverse();
	}

	/// <summary>
	/// Returns false while any passenger or boarder has its CharacterController enabled, while any
	/// leaver is still parented to the bus, or while the camera tween component is enabled. Each
	/// later check runs only if the earlier ones passed.
	/// </summary>
	private bool IsSafeToCloseDoors() {
		bool closable = true;
		foreach (var npc in _passengers) {
			var cc = npc.GetComponent<CharacterController>();
			if (cc.enabled) {
				closable = false;
				break;
			}
		}
		if (closable) {
			foreach (var npc in _newpassengers) {
				var cc = npc.GetComponent<CharacterController>();
				if (cc.enabled) {
					closable = false;
					break;
				}
			}
		}
		if (closable) {
			foreach (var npc in _leavingpassengers) {
				if (npc.transform.parent == _transf) {
					closable = false;
					break;
				}
			}
		}
		if (closable) {
			var tw = MainCamera.GetComponent<TweenTransform>();
			closable = !tw.enabled;
		}
		return closable;
	}

	/// <summary>
	/// Adds the wheels of the rear and middle sections to _allWheels so suspension lowering covers
	/// the whole articulated bus, scales the stop-request volume, then prepares gameplay.
	/// </summary>
	protected override void Start() {
		base.Start();
        _level = _bgm.GameData.GetVehicle(_bgm.Local.VehicleID).GetActiveLevel().LevelData;
		if (RearSection) {
			var axles = RearSection.GetComponent<Axles>();
			_allWheels.AddRange(axles.allWheels);
		}
		if (MiddleSection) {
			var axles = MiddleSection.GetComponent<Axles>();
			_allWheels.AddRange(axles.allWheels);
		}
		_prevPos = _transf.position;
		_path = new List<TrafficWaypoint>();
		_stopidx = 0;
		if (RequestStop) {
			RequestStop.volume *= _bgm.Local.SoundFxVolume;
		}
		PrepareGameplay();
	}

    /// <summary>
    /// With a fixed route, navigation runs through OnBusTrigger. Without one it uses IWManager
    /// events: target events normally, and cell-change events alone in freedrive, where the target
    /// handlers are unsubscribed again.
    /// </summary>
    protected virtual void PrepareGameplay()
    {
		_route = _bgm.GetRoute();
		if (_route == null || _route.Count == 0) {
			_iw = IWManager.Instance;
			if (_iw != null) {
				_iw.OnTargetReached += OnIWTargetReached;
				_iw.OnNextTarget += OnIWNextTarget;
				if (_bgm.GetGameMode() == GameMode.eFreedrive) { 
					_iw.OnTargetReached -= OnIWTargetReached;
					_iw.OnNextTarget -= OnIWNextTarget;
					_iw.OnCellChanged += OnIWCellChanged;
				}
			}
		}
    }

	/// <summary>
	/// arg[0] is the next destination. If its stop needs a reset, it is filled with waiting
	/// passengers and marked. With no request pending, boarders and leavers are picked now, so the
	/// request-stop chime and button appear before the bus arrives.
	/// </summary>
	private void OnIWNextTarget(object arg) {
		object[] p = arg as object[];
		var dst = p[0] as IWDestination;
		var player = IWPlayer.Instance;
		if (player != null && player.Cell != null) {
			var stop = dst.Asset.GetComponentInChildren<BusStopTriggerArea>();
			if (stop != null && stop.Reset) {
				stop.Initialize(_bgm.Passengers);
				stop.StopEffect.SetActive(true);
				if (_busStopRequest == null) {
					_busStopRequest = stop;
					int maxpass = FinalTargets.Length - _passengers.Count;
					if (MaxConcurrentPassengers >= 0 && MaxConcurrentPassengers < maxpass) {
						maxpass = MaxConcurrentPassengers;
					}
					_newpassengers = stop.Enter(_newpassengers, maxpass);
					_leavingpassengers = this.ActivateLeaveBus(stop, _leavingpassengers, _newpassengers.Count);
					if (_leavingpassengers.Count > 0 && RequestStop) {
						RequestStop.Play();
						var menu = GameMenuHelper.Instance;
                        menu.RequestStop.SetActive(_leavingpassengers.Count > 0);
					}
				}
			}
		}
	}

	/// <summary>
	/// arg holds the new cell and the current waypoint. The cell's first type-1 destination
	/// reachable within depth 2 becomes the active stop, and _prevBusStop is cleared so it can be
	/// served again. Stops in adjacent cells entered from their access side are initialized ahead
	/// of arrival.
	/// </summary>
	private void OnIWCellChanged(object arg) {
		object[] p = arg as object[];
		IWCell cell = p[0] as IWCell;
		TrafficWaypoint wp = p[1] as TrafficWaypoint;
		if (cell.EnableDestinations) {
			foreach (var dst in cell.Destinations) {
				if (dst.Type == IWDestinationType.IWDestination1) {
					// Depth 2 allows the search to pass one branching waypoint.
					if (dst.Asset != null && IsWaypointsConnected(wp, dst.Waypoint, 2)) {
						var stop = dst.Asset.GetComponentInChildren<BusStopTriggerArea>();
						_prevBusStop = null;
						// Both branches set the same route data; this one also initializes the
						// stop first.
						if (stop != null && stop.Reset) {
							stop.Initialize(_bgm.Passengers);
							stop.StopEffect.SetActive(true);
							if (_busRouteData == null) {
								_busRouteData = new BusRouteData(dst.Waypoint, stop, null);
							} else {
								_busRouteData.BusStopTrigger = stop;
								_busRouteData.BusStopWaypoint = dst.Waypoint;
							}
						} else {
							if (_busRouteData == null) {
								_busRouteData = new BusRouteData(dst.Waypoint, stop, null);
							} else {
								_busRouteData.BusStopTrigger = stop;
								_busRouteData.BusStopWaypoint = dst.Waypoint;
							}
						}
						break;
					}
				}
			}
		}
		var adj = _iw.GetAdjacentCells(cell, wp);
		foreach (var item in adj) {
			if (item.cd.cell == null) {
				continue;
			}
			var rcell = item.cd.cell;
			if (rcell.EnableDestinations) {
				foreach (var dst in rcell.Destinations) {
					// Only the first type-1 destination matching the entry side is considered per
					// adjacent cell.
					if (dst.Type == IWDestinationType.IWDestination1 && dst.Asset != null && item.entry == dst.AccessFrom) {
						var stop = dst.Asset.GetComponentInChildren<BusStopTriggerArea>();
						if (stop != null && stop.Reset) {
							stop.Initialize(_bgm.Passengers);
							stop.StopEffect.SetActive(true);
						}
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// arg holds the destination at 0, the reached index at 2 and the target count at 3. The
	/// reached stop becomes the active stop, its terminal enter arrow is shown, and passengers are
	/// preselected if it differs from the pending request. Then the next target is set, or the
	/// route ends with a finish marker two waypoints past the stop.
	/// </summary>
	private void OnIWTargetReached(object arg) {
		object[] p = arg as object[];
		var dst = p[0] as IWDestination;
		int idx = (int) p[2];
		int tgt = (int)p[3];
		Debug.Log("OnIWTargetReached: " + idx + ", " + tgt);
		var stop = dst.Asset.GetComponentInChildren<BusStopTriggerArea>();
		_prevBusStop = null;
		if (stop != null) {
			if (stop.Reset) {
    			stop.Initialize(_bgm.Passengers);
            }
			stop.StopEffect.SetActive(true);
			IWCustomStop sstop = dst.Asset as IWCustomStop;
			if (sstop != null) {
				IWBusTerminal term = dst.Asset.GetComponentInParent<IWBusTerminal>();
				if (term != null) {
					if (sstop.OppositeSide) {
						term.EnterTurnLeft.SetActive(true);
					} else {
						term.EnterTurnRight.SetActive(true);
					}
				}
			}
			if (_busRouteData == null) {
				_busRouteData = new BusRouteData(dst.Waypoint, stop, null);
			} else {
				_busRouteData.BusStopTrigger = stop;
				_busRouteData.BusStopWaypoint = dst.Waypoint;
			}
			if (_busStopRequest != stop) {
				_busStopRequest = stop;
				int maxpass = FinalTargets.Length - _passengers.Count;
				if (MaxConcurrentPassengers >= 0 && MaxConcurrentPassengers < maxpass) {
					maxpass = MaxConcurrentPassengers;
				}
				_newpassengers = stop.Enter(_newpassengers, maxpass);
				_leavingpassengers = this.ActivateLeaveBus(stop, _leavingpassengers, _newpassengers.Count);
				if (_leavingpassengers.Count > 0 && RequestStop) {
					RequestStop.Play();
					var menu = GameMenuHelper.Instance;
                    menu.RequestStop.SetActive(_leavingpassengers.Count > 0);
				}
			}
		}
		// Example: idx 1 with tgt 3 moves on to target 2; idx 2 is the last one and ends the
		// route.
		if (idx + 1 < tgt) {
			_iw.SetRouteTarget(idx + 1);
		} else {
			_iw.ClearRoute();
			_bgm.EndRoute = GetNextWaypoint(dst.Waypoint, 2);
			
			_nextStop = _bgm.EndRoute;
			if (_finishInstance) {
				GameObject.DestroyImmediate(_finishInstance);
			}
			_finishInstance = (GameObject) GameObject.Instantiate(FinishPrefab, _bgm.EndRoute.Transf.position, _bgm.EndRoute.Transf.rotation);
		}
	}

	/// <summary>
	/// Follows the first destination up to steps times and stops early at a dead end: with steps 2
	/// and A→B where B has no destinations, returns B.
	/// </summary>
	private TrafficWaypoint GetNextWaypoint(TrafficWaypoint wp, int steps) {
		while (steps > 0) {
			if (wp.Destinations != null && wp.Destinations.Length > 0) {
				wp = wp.Destinations[0];
				--steps;
			} else {
				break;
			}
		}
		return wp;
	}

	/// <summary>
	/// Escape and Backspace skip the base update for that frame; Space toggles all doors unless a
	/// replay is running.
	/// </summary>
	protected override void Update() {
		if (Input.GetKeyDown(KeyCode.Escape)) {
			return;
		}

		if (Input.GetKeyDown(KeyCode.Space) && !_replay) {
			PerformDoorsAction(-1);
		} else if (Input.GetKeyDown(KeyCode.Backspace)) {
			return;
		}
		base.Update();
	}

	/// <summary>
	/// Estimates the jolt passengers feel. The per-step acceleration goes into a 20-slot ring
	/// buffer, and the absolute average times 65 is the jolt size. The push direction opposes the
	/// current acceleration, so braking pushes forward. Example: steady braking at -5 for 20 steps
	/// gives 5 × 65 = 325 and a push of forward × 325 × 5.
	/// </summary>
	protected override void FixedUpdate() {
		float velO = drivetrain.velo;
		float accO = (velO - _prevVelocity) / Time.deltaTime;
		_accList[_accIdx % _accList.Count] = accO;
		_accIdx++;
		float acc = 0.0f;
		foreach (var f in _accList) {
			acc += f;
		}
		acc /= (float)_accList.Count;
		acc = Mathf.Abs(acc);
		acc *= 65.0f;
		Vector3 forceDir = _transf.TransformDirection(Vector3.forward) * acc * accO * -1.0f;
		// Side force from the previous step counts toward the threshold.
		acc += _sideForce;
		// Rotation change this step, times 4. Above 2, the previous side force pushes opposite to
		// the steering. A new side force is then derived as v² / r × 70 with r = v / (2 sin cr),
		// which reduces to v × 2 sin(cr) × 70: v = 10 and cr = 4° give about 98.
		float cr = Quaternion.Angle(_transf.localRotation, _prevRot) * 4.0f;
		if (cr > 2.0f) {
			if (steerInput > 0.0f) {
				Vector3 side = _transf.TransformDirection(Vector3.left) * _sideForce;
				forceDir += side;
			} else {
				Vector3 side = _transf.TransformDirection(Vector3.right) * _sideForce;
				forceDir += side;
			}
			float r = _prevVelocity / (2.0f * Mathf.Sin(cr * Mathf.Deg2Rad));
			_sideForce = _prevVelocity * _prevVelocity / r * 70f;
		} else {
			_sideForce = 0.0f;
		}
		_prevRot = _transf.localRotation;

		float absAccO = Mathf.Abs(accO);
		// A raw acceleration above 125 triggers at once. An average at or above _dangerForce must
		// last over 0.1 s unless it exceeds 1.5 × _dangerForce: with 300, 450 triggers at once.
		if (absAccO > 125.0f || acc >= _dangerForce) {
			if (_passengers.Count > 0 && !_recording) {
				if (_overForceStartTime == 0.0f) {
					_overForceStartTime = Time.time;
				}
				if (Time.time - _overForceStartTime > 0.1f || acc > (_dangerForce * 1.5f) || absAccO > 125.0f) {
					// No accident while kinematic, that is, frozen at a stop or already in an
					// accident.
					if (!_rbody.isKinematic) {
						_overForceStartTime = 0.0f;
						int forcecount = 0;
						_jointTimers.Clear();
						List<AccidentData> fdata = new List<AccidentData>();
						foreach (NPCMovement npc in _passengers) {
							Vector3 npcforce = CalculatePassengerForce(forceDir, acc, accO, npc);
							// Any passenger whose push exceeds 0.1 in squared magnitude counts as
							// harmed, costing one point each.
							if (npcforce.sqrMagnitude > 0.1f) {
								forcecount++;
							}
							fdata.Add(new AccidentData(npcforce, npc));
						}
						if (forcecount > 0) {
							_notification.Add("Dangerous situation, passengers harmed!", false);
							UpdateScore(forcecount * -1);
							_bgm.Stats.CrashCount += forcecount;
							if (InteriorCollider) {
								InteriorCollider.enabled = true;
							}
							if (InteriorCollider2) {
								InteriorCollider2.enabled = true;
							}
							if (InteriorCollider3) {
								InteriorCollider3.enabled = true;
							}
							// The bus is frozen while the passengers' ragdolls are recorded.
							_rbody.isKinematic = true;
							if (RearSection != null) {
								RearSection.GetComponent<Rigidbody>().isKinematic = true;
							}
							if (MiddleSection != null) {
								MiddleSection.GetComponent<Rigidbody>().isKinematic = true;
							}
							_replay = true;
							// Every passenger is recorded so the replay shows all of them, but
							// only harmed ones are ragdolled and pushed.
							foreach (var fd in fdata) {
								var recorder = fd.npc.GetComponent<SceneRecorder>();
								recorder.enabled = true;
								recorder.Record();
							}
							foreach (var fd in fdata) {
								if (fd.force.sqrMagnitude > 0.1f) {
									RagdollHelper ragdoll = fd.npc.GetComponent<RagdollHelper>();
									NGUITools.SetLayer(ragdoll.SkeletonRoot, 14);
									ragdoll.Ragdolled = true;
									if (BodyParts.Length == 0) {
										ragdoll.AddForce(fd.force, "Hips");
									} else {
										ragdoll.AddForce(fd.force, BodyParts[UnityEngine.Random.Range(0, BodyParts.Length)]);
									}
								}
							}
							// Recording lasts 2 s before the replay opens.
							_recordTimer = vp_Timer.In(2.0f, OnRecordFinished);
						}
					}
				}
			} else {
				_overForceStartTime = 0.0f;
			}
		} else {
			_overForceStartTime = 0.0f;
		}
		_prevVelocity = velO;
		// Passenger logic runs after accident detection in the same step.
		UpdatePassengerLogic();

        // Shows the engine-start control while the engine is below minRPM, otherwise the stop
        // control only below speed 1.
        if (drivetrain.rpm < drivetrain.minRPM)
        {
            _input.ShowEngineStart(true);
        }
        else 
        {
            _input.ShowEngineStop(velO < 1f);
        }
		base.FixedUpdate();
	}

	/// <summary>
	/// Ends the accident recording: grip timers are cancelled, ragdolls restored, recorders stopped
	/// and collected for playback, and the replay UI replaces the main camera.
	/// </summary>
	private void OnRecordFinished() {
		foreach (vp_Timer t in _jointTimers) {
			if (t != null) {
				t.Cancel();
			}
		}
		_jointTimers.Clear();
		foreach (NPCMovement npc in _passengers) {
			RagdollHelper helper = npc.GetComponent<RagdollHelper>();
			NGUITools.SetLayer(helper.SkeletonRoot, 10);
			helper.Ragdolled = false;
			npc.Animator.enabled = false;
			var recorder = npc.GetComponent<SceneRecorder>();
			recorder.Stop();
			_recorders.Add(recorder);
		}
		MainCamera.gameObject.SetActive(false);
		_replayGUI.SetActive(true);
		UIHelper.Instance.AddAll(_replayGUI.transform, false);
		PrepareReplay();
		if (_busstop && _busstop.StopEffect.activeSelf) {
			_stopEffectActive = true;
			_busstop.StopEffect.SetActive(false);
		}
		_bgm.ShowDriverCamera(false);
		_bgm.EnableCharacter(false, true);
	}

	/// <summary>
	/// Base push is Lerp(2, 6, avg / 600) along fdir: avg 300 gives 4. Each held hand either grips,
	/// when avg &gt; 350 or on a coin flip, attaching its hinge to the forearm, cutting the push to
	/// 75% and releasing after Lerp(3, 0.08, avg / 1000) s, 1.54 s at avg 500, or it holds on and
	/// the push becomes zero. A passenger at a seat target is then zeroed, reduced or kept, and any
	/// other non-null target zeroes the push.
	/// </summary>
	protected virtual Vector3 CalculatePassengerForce(Vector3 fdir, float avg, float acc, NPCMovement npc) {
		Vector3 fpush = fdir.normalized * Mathf.Lerp(2.0f, 6.0f, avg / 600.0f);
		if (npc.RightHandIK != null) {
			if (avg > 350.0f || UnityEngine.Random.Range(0, 2) == 1) {
				Transform ik = npc.RightHandIK;
				HingeJoint hj = ik.GetComponent<HingeJoint>();
				hj.connectedBody = GameManager.FindChildTransform("LoArm_R", npc.transform).GetComponent<Rigidbody>();
				fpush *= 0.75f;
                _jointTimers.Add(vp_Timer.In(Mathf.Lerp(3.0f, 0.08f, avg / 1000.0f), delegate() {
					hj.connectedBody = null;
				}));
			} else {
				fpush = Vector3.zero;
			}
		}
		if (npc.LeftHandIK != null) {
			if (avg > 350.0f || UnityEngine.Random.Range(0, 2) == 1) {
				Transform ik = npc.LeftHandIK;
				HingeJoint hj = ik.GetComponent<HingeJoint>();
				hj.connectedBody = GameManager.FindChildTransform("LoArm_L", npc.transform).GetComponent<Rigidbody>();
				fpush *= 0.75f;
                _jointTimers.Add(vp_Timer.In(Mathf.Lerp(3.0f, 0.08f, avg / 1000.0f), delegate() {
					hj.connectedBody = null;
				}));
			} else {
				fpush = Vector3.zero;
			}
		}
		if (npc.LastTarget != null) {
			BusFinalTarget bt = npc.LastTarget as BusFinalTarget;
			if (bt) {
				if (avg > 350.0f || UnityEngine.Random.Range(0, 2) == 1) {
                    // A seated passenger is not pushed while the acceleration is positive.
                    if (bt.Sit && acc > 0.0f) {
                        fpush = Vector3.zero;
                    } else {
                        fpush *= 0.75f;
                    }
                } else {
					fpush = Vector3.zero;
				}
			} else {
				fpush = Vector3.zero;
			}
		}
		// The lift is added after any zeroing, so with LiftForce of at least 0.32 the result
		// always passes the 0.1 squared harm test in FixedUpdate.
		if (LiftForce > 0.0f) {
			fpush.y += Mathf.Lerp(LiftForce, LiftForce * 2, avg / 3000.0f);
		}
		return fpush;
	}

	/// <summary>
	/// Activates only the first replay camera, wires one UI toggle per replay camera and hides
	/// surplus toggles, binds the continue button to OnReplayContinue, and lights the interior at
	/// night.
	/// </summary>
	private void PrepareReplay()
    {
		int i = 0;
		for (i = 0; i < ReplayCameras.Length; i++) {
			ReplayCameras[i].gameObject.SetActive(i == 0);
			if (_bgm.ReplayCameras.Length <= i) {
				continue;
			}
			_bgm.ReplayCameras[i].gameObject.SetActive(true);
			UIToggle tgl = _bgm.ReplayCameras[i];
			tgl.onChange.Clear();
			tgl.onChange.Add(new EventDelegate(OnReplayCameraChanged));
			// Ensures the first toggle shows as selected, matching the active camera.
			if (!tgl.value && i == 0) {
				tgl.value = true;
			}
		}
		for (; i < _bgm.ReplayCameras.Length; i++) {
			_bgm.ReplayCameras[i].gameObject.SetActive(false);
		}
		UIButton btn = _bgm.ReplayContinue;
		btn.onClick.Clear();
		btn.onClick.Add(new EventDelegate(OnReplayContinue));
		if (IsFirstPersonCamera()) {
			ActivateFirstPersonObjects(false);
		}
		if (IWClimate.Instance.Night) {
			foreach (Light lgt in InteriorLights) {
				lgt.enabled = true;
			}
		}
	}

	/// <summary>
	/// Breadth-first search node; parent links lead back to the start for path reconstruction.
	/// </summary>
	public class PathFinderData {
		public PathFinderData parent;
		public TrafficWaypoint wp;
		public PathFinderData(PathFinderData p, TrafficWaypoint w) {
			parent = p;
			wp = w;
		}
	}

	/// <summary>
	/// Search state shared by FindPath calls and cleared at the start of each one.
	/// </summary>
	private HashSet<TrafficWaypoint> _checked = new HashSet<TrafficWaypoint>();
	private LinkedList<PathFinderData> _available = new LinkedList<PathFinderData>();

	/// <summary>
	/// Fired for each waypoint trigger. It notifies movement and gives a red-light penalty when a
	/// stop waypoint is connected to the current one. Without IWManager it also runs route
	/// navigation: it clears a reached intersection arrow, advances the target, re-plans on a new
	/// road section, and schedules an arrow for the next intersection.
	/// </summary>
	public override void OnBusTrigger(Collider col) {
		base.OnBusTrigger(col);
		TrafficWaypoint wp = col.GetComponent<TrafficWaypoint>();
		if (!CheckValidWaypoint(wp)) {
			return;
		}

		if (_bgm != null) {
			_bgm.NotifyMovement(wp);
		}
		Transform rtp = wp.transform.parent;
		if (wp.Stop && IsWaypointsConnected(_currentWaypoint, wp)) {
			_notification.Add("You have to stop at a red traffic light!", true);
			UpdateScore(-1);
		}
		if (_iw != null) {
			return;
		}
		if (_nextIntersection == wp) {
			_nextIntersection = null;
			Destroy(_targetInstance);
		}
		// A new target is taken when the current waypoint is the stop or no stop is set.
		if (_currentWaypoint == _nextStop || _nextStop == null) {
			ActivateNextTarget();
		}
		if (_nextStop != null) {
			bool wayPassed = false;

			if (_roadSection != rtp) {
				_roadSection = rtp;
				if (_nextIntersection != null) {
					// Walking the path from its start: meeting the current waypoint before the
					// intersection keeps the path; meeting the intersection first means it was
					// passed, so it is dropped and the path re-planned.
					foreach (TrafficWaypoint p in _path) {
						if (p == _currentWaypoint) {
							wayPassed = true;
							break;
						} else if (_nextIntersection == p) {
							_nextIntersection = null;
							wayPassed = false;
							break;
						}
					}
				}
				if (!wayPassed) {
					if (_path != null) {
						_path.Clear();
					}
					FindPath(_currentWaypoint, _nextStop);
				}
			}
			string next = null;
			if (_nextIntersection == null && _path != null) {
				for (int i = 0; i < _path.Count; i++) {
					var item = _path[i];
					if (item == _currentWaypoint) {
						i++;
						for (; i < _path.Count; i++) {
							var nwp = _path[i];
							// The next intersection is the first waypoint after the current one
							// with more than one destination; the arrow is chosen from the name of
							// the waypoint after it.
							if (nwp.Destinations.Length > 1) {
								_nextIntersection = nwp;
								if (i + 1 < _path.Count) {
									next = _path[i + 1].name;
									break;
								}
							}
						}
						break;
					}
				}
				if (_nextIntersection != null && next != null) {
					if (_spawnDirTimer) {
						_spawnDirTimer.Cancel();
					}
					// A pending arrow is replaced, and the new one appears after 1 s.
					_spawnDirTimer = vp_Timer.In(1.0f, SpawnDirectionArrow, new object[] { _nextIntersection, next });
				}
			}
		}
	}

	/// <summary>
	/// Takes the next route entry, with its stop waypoint, route data, marker and precomputed path.
	/// After the last entry it places the finish marker at EndRoute, plans a path there and clears
	/// the route, so later calls return at once.
	/// </summary>
	public virtual void ActivateNextTarget()
	{
		if(_route.Count == 0)
		{
			return;
		}
		_nextStop = null;
		if(_route.Count > _stopidx)
		{
			_nextStop = _route[_stopidx].BusStopWaypoint;
			_busRouteData = _route[_stopidx];
			_busRouteData.BusStopTrigger.StopEffect.SetActive(true);
			_path = _route[_stopidx].Path;
			++_stopidx;
		}
		else
		{
			Debug.Log("Route Completed");
			_stopidx = 0;
			_nextStop = _bgm.EndRoute;
			if (_finishInstance) {
				GameObject.DestroyImmediate(_finishInstance);
			}
            _finishInstance = (GameObject)GameObject.Instantiate(FinishPrefab, _nextStop.transform.position, _nextStop.transform.rotation);
			_path.Clear();
			FindPath(_currentWaypoint, _nextStop);
			_route.Clear();
		}
		if (_nextIntersection != null) {
			_nextIntersection = null;
			Destroy(_targetInstance);
		}
	}

	/// <summary>
	/// Breadth-first search that appends the found path to _path; the caller clears it first. start
	/// == end leaves _path untouched.
	/// </summary>
	protected void FindPath(TrafficWaypoint start, TrafficWaypoint end) {
		_checked.Clear();
		_available.Clear();
		if (start == end) {
			return;
		}
		_available.AddLast(new PathFinderData(null, start));
		_FindPath(end);
	}

	/// <summary>
	/// The linked list serves as a queue that grows while being iterated. Waypoints are marked
	/// checked only when expanded, so one may be queued twice, but the first dequeued match has the
	/// fewest hops. The path is rebuilt through parents and reversed to run start-first; with no
	/// route, false is returned and _path is unchanged.
	/// </summary>
	private bool _FindPath(TrafficWaypoint end) {
		for (LinkedListNode<PathFinderData> itr = _available.First; itr != null; itr = itr.Next) {
			var item = itr.Value;
			if (item.wp == end) {
				while (item != null) {
					_path.Add(item.wp);
					item = item.parent;
				}
				_path.Reverse();
				return true;
			} else {
				_checked.Add(item.wp);
				foreach (TrafficWaypoint wp in item.wp.Destinations) {
					if (_checked.Contains(wp)) {
						continue;
					}
					_available.AddLast(new PathFinderData(item, wp));
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Refills lst with leavers. The limit is the stop's free waiting spots plus the spots boarders
	/// vacate: 5 spots, 4 waiting and 2 boarders give 3. Each passenger is picked with a 60%
	/// chance, in list order, until a limit is hit.
	/// </summary>
	private List<NPCMovement> ActivateLeaveBus(BusStopTriggerArea stop, List<NPCMovement> lst, int entryPassengerCount) {
		lst.Clear();
		int tmax = stop.WaitingSpots.Length - stop.Passengers.Count + entryPassengerCount;
		foreach (NPCMovement npc in _passengers) {
			if (tmax == 0) {
				break;
			}
			if (MaxConcurrentLeavers >= 0 && MaxConcurrentLeavers <= lst.Count) {
				break;
			}
			if (UnityEngine.Random.value > 0.6f) {
				continue;
			}
			lst.Add(npc);
			--tmax;
		}
		return lst;
	}

	/// <summary>
	/// Finds the open door area nearest the NPC, maps it to its door index, then returns the
	/// nearest child of that door's leave targets only. Returns null with no open exits; the result
	/// is the child's NPCMovementTarget, whatever that lookup returns.
	/// </summary>
	private NPCMovementTarget FindClosestLeaveTarget(NPCMovement npc, NPCMovementTarget[] exits, Transform[] exitDoors) {
		var p = npc.transform.position;
		int exit = -1;
		NPCMovementTarget tr = null;
		float md = float.MaxValue;
		for (int i = 0; i < exits.Length; ++i) {
			var wp = exits[i];
			var diff = wp.transform.position - p;
			float d = diff.sqrMagnitude;
			if (d < md) {
				exit = i;
				md = d;
			}
		}
		md = float.MaxValue;
		if (exit >= 0) {
			int door = System.Array.IndexOf(BusDoorAreas, exits[exit]);
			foreach (Transform doorExit in exitDoors) {
				if (doorExit != LeaveTargets[door] && (ExtraLeaveTargets == null || door >= ExtraLeaveTargets.Length || doorExit != ExtraLeaveTargets[door])) {
					continue;
				}
				for (int i = 0; i < doorExit.childCount; ++i) {
					var wp = doorExit.GetChild(i);
					var diff = wp.position - p;
					float d = diff.sqrMagnitude;
					if (d < md) {
						tr = wp.GetComponent<NPCMovementTarget>();
						md = d;
					}
				}
			}
		}
		return tr;
	}

	/// <summary>
	/// args holds the intersection waypoint and the name of the following waypoint. The arrow
	/// replaces any previous one at "DirectionsPos" under the waypoint's grandparent, facing along
	/// the waypoint.
	/// </summary>
	private void SpawnDirectionArrow(object args) {
		object[] toks = args as object[];
		TrafficWaypoint wp = toks[0] as TrafficWaypoint;
		string nname = toks[1] as string;
		if (_targetInstance != null) {
			GameObject.Destroy(_targetInstance);
		}
		GameObject prefab;
		if (nname.IndexOf("Left") >= 0) {
			prefab = DirectionPrefabs[0];
		} else if (nname.IndexOf("Right") >= 0) {
			prefab = DirectionPrefabs[1];
		} else {
			prefab = DirectionPrefabs[2];
		}
		Transform tr = SSTools.FindChildTransform("DirectionsPos", wp.transform.parent.parent, true);
		_targetInstance = (GameObject)GameObject.Instantiate(prefab, tr.position, wp.transform.rotation);
	}

	/// <summary>
	/// Accepts only NPCs in the boarding list that are not yet aboard; awards 3 plus the level
	/// bonus and removes the NPC from the stop.
	/// </summary>
	public void AddPassenger(NPCMovement npc) {
		if (!_passengers.Contains(npc) && _newpassengers.Contains(npc)) {
			_passengers.Add(npc);
			UpdateScore(3 + _level.BonusXP);
			if (_busstop) {
				_busstop.RemovePassenger(npc);
			}
		}
	}

	/// <summary>
	/// Frees the passenger's seat reservation, awards the same score, and hands the NPC to the
	/// current stop, if any.
	/// </summary>
	public void RemovePassenger(NPCMovement npc) {
		if (_passengers.Contains(npc)) {
			_passengers.Remove(npc);
			_npc2seat.Remove(npc);
			UpdateScore(3 + _level.BonusXP);
			if (_busstop) {
				_busstop.AddPassenger(npc);
			}
		}
	}

	/// <summary>
	/// Reserves a random free seat on first call, then returns the next step toward it.
	/// _FindPathToFinal yields the path seat-first, and the reverse puts busTarget first, so index
	/// 1 is the next move: A→B→seat gives [A, B, seat] and returns B. It returns null at the seat
	/// itself or when no seat is free.
	/// </summary>
	public NPCMovementTarget FindPassengerTarget(BusPathFinderTarget busTarget, NPCMovement npc) {
		if (!_npc2seat.ContainsKey(npc)) {
			List<NPCMovementTarget> lst = new List<NPCMovementTarget>();
			foreach (NPCMovementTarget tg in FinalTargets) {
				if (!_npc2seat.ContainsValue(tg)) {
					lst.Add(tg);
				}
			}
			if (lst.Count > 0) {
				_npc2seat.Add(npc, lst[UnityEngine.Random.Range(0, lst.Count)]);
			}
		}
		if (!_npc2seat.ContainsKey(npc)) {
			return null;
		}
		NPCMovementTarget final = _npc2seat[npc];
		var path = _FindPathToFinal(busTarget, final);
		path.Reverse();
		return path.Count > 1 ? path[1] : null;
	}

	/// <summary>
	/// Depth-first search over NextTargets with no visited set; it ends only if no cycle is
	/// reachable from current, and returns null when final cannot be reached.
	/// </summary>
	protected List<NPCMovementTarget> _FindPathToFinal(NPCMovementTarget current, NPCMovementTarget final) {
		if (current == final) {
			return new List<NPCMovementTarget>()
            {final};
		}
		foreach (var tg in current.NextTargets) {
			var rc = _FindPathToFinal(tg, final);
			if (rc != null) {
				rc.Add(current);
				return rc;
			}
		}
		return null;
	}

	public void StartBusRoute() {
		if (!_started) {
			_started = true;
		}
	}

	/// <summary>
	/// Acts only when heading for the end of the route. It awards 2, reports the round, resets
	/// stops and counters, and completes the active mission unless the score is below its minimum.
	/// </summary>
	public void FinishBusRoute() {
		if (_nextStop != _bgm.EndRoute) {
			return;
		}
		UpdateScore(2);
		_notification.Add("Round completed, passengers " + _roundPassengers, true);
		_roundPassengers = 0;
		_visitedBusStops.Clear();
		_bgm.ResetBusStops();
		bool complete = true;
		MissionData mission = _bgm.Local.ActiveMission;
		if (complete && mission != null) {
			if (mission.MinimumScore > _score) {
				complete = false;
			}
		}
		_bgm.OnMissionCompleted(complete);
	}

	/// <summary>
	/// Besides the penalty, an NPC tagged with a stop moves from that stop's waiting passengers to
	/// its knocked list.
	/// </summary>
	protected override void PedestrianHit(NPCMovement npc) {
		base.PedestrianHit(npc);
		_notification.Add("Ohh no, you hit pedestian!", false);
		UpdateScore(-1);
		Tag tg = npc.GetComponent<Tag>();
		if (tg != null) {
			BusStopTriggerArea bsta = tg.ObjectValue as BusStopTriggerArea;
			if (bsta) {
				bsta.RemovePassenger(npc);
				bsta.AddKnockedPassenger(npc);
			}
		}
	}

	/// <summary>
	/// In a station it cycles the stop cameras (index 2 of 3 wraps to 0), snaps the camera there
	/// and retargets the tween so its end point matches the new view.
	/// </summary>
	public override int ChangeCamera() {
		if (_inStation) {
			if (StopCameras == null || StopCameras.Length == 0) {
				return _stopcam;
			}
			_stopcam++;
			_stopcam = _stopcam % StopCameras.Length;
			MainCamera.transform.position = StopCameras[_stopcam].position;
			MainCamera.transform.rotation = StopCameras[_stopcam].rotation;
			var tw = MainCamera.GetComponent<TweenTransform>();
			tw.to = StopCameras[_stopcam];
			return _stopcam;
		}
		return base.ChangeCamera();
	}

	/// <summary>
	/// Camera count and index reflect the stop cameras while in a station.
	/// </summary>
	public override int GetMaxCameras() {
		if (_inStation) {
			return StopCameras.Length;
		}
		return base.GetMaxCameras();
	}

	public override int GetActiveCamera() {
		if (_inStation) {
			return _stopcam;
		}
		return base.GetActiveCamera();
	}

	/// <summary>
	/// True when wp2 is wp1 or one of its direct destinations, but false when wp1 has no
	/// destinations, even if the two are equal.
	/// </summary>
	public static bool IsWaypointsConnected(TrafficWaypoint wp1, TrafficWaypoint wp2) {
		if (wp1 == null || wp2 == null) {
			return false;
		}
		if (wp1.Destinations.Length == 0) {
			return false;
		}
		if (wp1 == wp2) {
			return true;
		}
		foreach (var dest in wp1.Destinations) {
			if (dest == wp2) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Follows single-destination chains without using depth; each branching waypoint costs one
	/// level, so depth 2 can look past one branch, while depth 1 fails at any branch.
	/// </summary>
	public static bool IsWaypointsConnected(TrafficWaypoint wp, TrafficWaypoint wpEnd, int depth) {
		if (wp == null || wpEnd == null) {
			return false;
		}
		if (depth == 0) {
			return false;
		}
		while (wp != null) {
			if (wp == wpEnd) {
				return true;
			}
			if (wp.Destinations != null && wp.Destinations.Length > 0) {
				if (wp.Destinations.Length > 1) {
					for (int  i = 0; i < wp.Destinations.Length; i++) {
						bool bio = IsWaypointsConnected(wp.Destinations[i], wpEnd, depth - 1);
						if (bio) {
							return bio;
						}
					}
					return false;
				} else {
					wp = wp.Destinations[0];
				}
			} else {
				return false;
			}
		}
		return false;
	}
}
