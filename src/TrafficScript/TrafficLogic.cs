/*
 * Drives an AI traffic car along a chain of TrafficWaypoint triggers, producing throttle, brake
 * and steering values that the CarController base reads through GetInput. Each physics step,
 * FixedUpdate aims at _next and sphere-casts ahead for traffic. It then sets _desiredSpeed from
 * the obstacle distance or from UpdateTrafficObstacles (stop waypoints, priority vehicles,
 * characters, speed limits), turns the speed error into pedal values and animates the brake and
 * indicator lights. Entering the trigger of _next calls _SetNextWaypoint, which advances _next and
 * _forward and moves this car's priority registration. Start must run first, because it creates
 * _control, and Next must be assigned from outside, or FixedUpdate returns at once.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
public class TrafficLogic : CarController {


	public int BodyColorSlot = 1;
	public float GroundOffset = 0f;
	public LayerMask Traffic;
	public Transform RaycastOrigin;
	public float TravelDistance;
	public int Priority;
	public GameObject[] Suspendables;

	/// <summary>
	/// Current target waypoint; _forward is the one after it and _last is the one just passed.
	/// </summary>
	private TrafficWaypoint _next;
	private TrafficWaypoint _forward;
	private TrafficWaypoint _last;
	private CarControlStub _control;
	/// <summary>
	/// _desiredSpeed times 3.6, exposed through Speed.
	/// </summary>
	private float _speed;
	/// <summary>
	/// Target speed, compared directly with drivetrain.velo when the pedals are set.
	/// </summary>
	private float _desiredSpeed;
	private float _distance;
	private float _fwddistance;
	private float _totalDistance;
	private float _trafficCheckDistance;
	private float _speedLimit;
	/// <summary>
	/// Set when this car is stuck behind another stopped car and has won the deadlock check, so it
	/// creeps forward anyway.
	/// </summary>
	private bool _forced_drive;
	/// <summary>
	/// Code of the obstacle that began the current braking (2, 3 or 4); 0 together with
	/// _brakeAmount of -1 means none.
	/// </summary>
	private int _brakeType;

	public Renderer Body;
	public Renderer BrakeLight;
	public Renderer TurnLeftLight;
	public Renderer TurnRightLight;

	private Transform _transf;
	private Rigidbody _body;
	private CarControlStub _lastControl;
	private float _nextRay;
	private RaycastHit _lastHit;
	private RaycastHit _groundHit;
	private bool _hit;
	private Material _brakeMat;
	private float _brakeAmount = -1f;
	private Material _turnLeftMat;
	private Material _turnRightMat;
	private float _brakeIntensity;
	private float _turnIntensity;
	private float _turnBlinkTime;
	private bool _doRaycast;
	/// <summary>
	/// Zero keeps the periodic ground check off; Reset arms it 10 seconds ahead.
	/// </summary>
	private float _nextRayCheckTime;
	private bool _malfunction;
	/// <summary>
	/// Waypoint triggers counted since malfunction began; OnTriggerEnter stops advancing once it
	/// exceeds 1.
	/// </summary>
	private int _malfwpcount;
	private TurnDirection _turn;
	/// <summary>
	/// Audio sources that were playing at Suspend, re-enabled by Resume.
	/// </summary>
	private List<AudioSource> _audioState = new List<AudioSource>();

	public bool XMalfunc;

	private SSTools.IsCallbackArg _clearRoadCallback = null;
	public SSTools.IsCallbackArg ClearRoadCallback {
		get { return _clearRoadCallback; }
		set { _clearRoadCallback = value; }
	}

	public float Speed {
		get { return _speed;}
	}

	public float Distance {
		get { return _distance;}
	}

	public TrafficWaypoint Next {
		get { return _next;}
		set { _next = value;}
	}

	public bool DoRaycast {
		get { return _doRaycast;}
		set { _doRaycast = value;}
	}


	protected override void GetInput(out float throttleInput, out float brakeInput, out float steerInput, out float handbrakeInput, out float clutchInput, out bool startEngineInput, out int targetGear)
	{
		 handbrakeInput = 0f;
		 clutchInput = 0f;
		 targetGear = drivetrain.gear;
		 startEngineInput = false;

		 steerInput = _control.steerInput;

		 // Change braking behavior if low speed, so that controlled slowing distance is longer
		 if(drivetrain.velo <= 0.5f) {
			// On the first step a pedal goes from zero to positive at low speed, both pedals are
			// held at zero; on the next step _lastControl already holds the positive value, so the
			// input passes through.
			if(_control.brakeInput > 0f && _lastControl.brakeInput == 0f) {
				brakeInput = 0f;
				throttleInput = 0f;
			}
			else if(_control.motorInput > 0f && _lastControl.motorInput == 0f) {
				brakeInput = 0f;
				throttleInput = 0f;
			}
			else {
			 	throttleInput = _control.motorInput;
			 	brakeInput = _control.brakeInput;
			}
		 }
		 else {
		 	throttleInput = _control.motorInput;
		 	brakeInput = _control.brakeInput;
		 }
		 // Recorded after the check so the next call compares against this step's values.
		 _lastControl.brakeInput = _control.brakeInput;
		 _lastControl.motorInput = _control.motorInput;
	}

	protected override void Start () {
		

		base.Start();

		// Random tie-breaker used in FixedUpdate when two stopped cars face more than 90 degrees
		// apart.
		Priority = UnityEngine.Random.Range(0, int.MaxValue);
	
		_control = new CarControlStub();
		_lastControl = new CarControlStub();

		if(RaycastOrigin == null) {
			RaycastOrigin = transform;
		}
		// This allows for approximate turning shape
		_control.steerMax = GetComponent<Axles>().frontAxle.maxSteeringAngle;
		
		_transf = transform;

		_stopped = true;
		_body = GetComponent<Rigidbody>();

		if(BrakeLight) {
			// Reading Renderer.material gives this renderer its own material instance, so
			// intensity changes affect only this car's lights.
			_brakeMat = BrakeLight.material;
			BrakeLight.material = _brakeMat;
		}
		if(TurnLeftLight != null && TurnRightLight != null) {
			_turnLeftMat = TurnLeftLight.material;
			TurnLeftLight.material = _turnLeftMat;

			_turnRightMat = TurnRightLight.material;
			TurnRightLight.material = _turnRightMat;
		}

		
		// Start in 1st gear
		drivetrain.Shift(drivetrain.first);


	}

	protected override void FixedUpdate () {
		// Without a waypoint even base.FixedUpdate is skipped, so the car gets no physics driving.
		if(_next == null) {
			return;
		}

		float _tempspeed = _desiredSpeed;
		_speed = _desiredSpeed * 3.6f;


		// Look-ahead scales with speed: 60 km/h gives 30 m, anything under 10 km/h gives 5 m, and
		// anything over 100 km/h gives 50 m.
		_trafficCheckDistance = Mathf.Clamp(drivetrain.FakeVeloKmh / 2f, 5f, 50f);


		Vector3 forward = _transf.forward;
		Vector3 dir;
		// A malfunctioning car aims 2.5 m to the right of the waypoint, stops casting for traffic
		// and shows hazards.
		if(_malfunction) {
			_doRaycast = false;
			_hit = false;

			dir = _next.Transf.position;
			dir += _next.Transf.TransformDirection(Vector3.right * 2.5f);
			dir -= _transf.position;
			_turn = TurnDirection.Hazards;
		}
		else {
			// When the callback reports true, the car aims 1.25 m right of the waypoint and
			// signals right.
			if(ClearRoadCallback != null && ClearRoadCallback(_transf.position)) {
				dir = _next.Transf.position;
				dir += _next.Transf.TransformDirection(Vector3.right * 1.25f);
				dir -= _transf.position;

				_turn = TurnDirection.Right;
			}
			else {
				dir = _next.Transf.position - _transf.position;
			}
		}

		// After a hit the cast repeats every 0.04 s, otherwise every 0.08 s.
		if(_doRaycast && (_nextRay < Time.time)) {

			// Get traffic in front
			if(Physics.SphereCast(RaycastOrigin.position, 1.1f, forward, out _lastHit, _trafficCheckDistance, Traffic.value, QueryTriggerInteraction.Ignore)) {
				_nextRay = Time.time + 0.04f;
				_hit = true;
			}
			else {
				_hit = false;
				_nextRay = Time.time + 0.08f;
			}

			// Every 10 seconds a ray is cast down from 10 m above over 12 m against the Traffic
			// layer; if it finds nothing, or XMalfunc is set, the car enters malfunction until
			// Reset.
			if(_nextRayCheckTime > 0f && _nextRayCheckTime < Time.time && IWPlayer.Instance != null) {

				if(	XMalfunc || !Physics.Raycast(
					((_transf.position + new Vector3(0f, 10f, 0f))), 
					Vector3.down, 12f, Traffic.value, QueryTriggerInteraction.Ignore)) {

					_malfunction = true;
					_nextRayCheckTime = 0f;
				}
				else {
					_nextRayCheckTime = Time.time + 10f;
				}
			}
		}



		
		float _stopTime = -1f;

		// Speed falls harder the closer the hit. For example, at 20 m with a desired speed of 12,
		// the target is 12/3+2=6, approached at 10 per second; UpdateTrafficObstacles may then
		// lower the speed further but never raise it.
		if(_hit) {
			if(_lastHit.distance < 25f && _lastHit.distance >= 15f) {
				// Slowing
				_desiredSpeed = Mathf.MoveTowards(_desiredSpeed, _desiredSpeed / 3f + 2f, Time.deltaTime * 10f);

				_stopTime = UpdateTrafficObstacles();
				if(_stopTime >= 0f && _stopTime < _desiredSpeed) {
					_desiredSpeed = _stopTime;
				}
			}
			else if(_lastHit.distance < 15f && _lastHit.distance >= 5f) {
				// Slowing
				_desiredSpeed = Mathf.MoveTowards(_desiredSpeed, _desiredSpeed / 4f + 2f, Time.deltaTime * 12f);

				_stopTime = UpdateTrafficObstacles();
				if(_stopTime >= 0f && _stopTime < _desiredSpeed) {
					_desiredSpeed = _stopTime;
				}
			}
			else if(_lastHit.distance < 5f && _lastHit.distance >= 2f) {
				// Slowing
				_desiredSpeed = Mathf.MoveTowards(_desiredSpeed, 3f, Time.deltaTime * 18f);

				_stopTime = UpdateTrafficObstacles();
				if(_stopTime >= 0f && _stopTime < _desiredSpeed) {
					_desiredSpeed = _stopTime;
				}
			}
			else if(_lastHit.distance < 2f && _lastHit.distance >= 0.5f) {
				// Slowing
				_desiredSpeed = Mathf.MoveTowards(_desiredSpeed, 0f, Time.deltaTime * 24f);

				_stopTime = UpdateTrafficObstacles();
				if(_stopTime >= 0f && _stopTime < _desiredSpeed) {
					_desiredSpeed = _stopTime;
				}
			}
			else if(_lastHit.distance < 0.5f) {
				// Stopped fully
				_body.velocity = Vector3.zero;
				_body.angularVelocity = Vector3.zero;
				_desiredSpeed = 0f;
			}

			// Forced drive pulls the speed toward a crawl of 3 even while something is ahead.
			if(_forced_drive) {
				_desiredSpeed = Mathf.MoveTowards(_desiredSpeed, 3f, Time.deltaTime);
			}
			else if(drivetrain.velo < 0.1f) {
				GameObject go = GetRigidbodyGameObject(_lastHit.transform);
				if(go != null) {
					TrafficLogic tl = go.GetComponent<TrafficLogic>();
					if(tl) {
						// Did not move
						if(tl.drivetrain.velo < 0.1f) {
							if(tl.Depends(this)) {
								_forced_drive = true;
							}
							else if(Vector3.Angle(forward, tl._transf.forward) > 90f && Priority > tl.Priority){
								_forced_drive = true;
							}
						}
					}
				}
			}
		}
		else {
			_forced_drive = false;

			_stopTime = UpdateTrafficObstacles();
			// The obstacle speed applies only while the car is already moving.
			if(_desiredSpeed > 0f && _stopTime >= 0f) {
				_desiredSpeed = _stopTime;
			}
			else if(_malfunction) {
				// Crawls at 4 until within 4 m of the aim point (16 is 4 squared), then stops.
				if(dir.sqrMagnitude > 16f) {
					_desiredSpeed = 4f;
				}
				else {
					_desiredSpeed = 0f;
				}
			}
			else {
				// The km/h limit divided by 3.6 is approached at 5 per second when slowing and 4
				// per second when speeding up.
				float speed = _speedLimit / 3.6f;
				if(_desiredSpeed > speed) {
					_desiredSpeed = Mathf.MoveTowards(_desiredSpeed, speed, Time.deltaTime * 5f);
				}
				else {
					_desiredSpeed = Mathf.MoveTowards(_desiredSpeed, speed, Time.deltaTime * 4f);
				}
			}
		}

		// Signed heading error toward the aim point, positive when the target lies to the right.
		float a = SidedAngle(forward, dir);
		float b = SidedAngle(forward, _next.Transf.forward);
		a = (a + a) / 2f;


		// Steering is proportional to error over maximum wheel angle: 15 degrees with steerMax 30
		// gives 0.5; larger errors clamp to ±1.
		_control.steerInput = Mathf.Lerp(0f, 1f, Math.Abs(a) / _control.steerMax);
		_control.steerInput = a > 0f ? _control.steerInput : -_control.steerInput;
		_control.steerInput = Mathf.Clamp(_control.steerInput, -1f, 1f);

		if(_desiredSpeed == 0f) {
			_control.brakeInput = 1f;
			_control.motorInput = 0f;
		}
		else {
			float err = _desiredSpeed - drivetrain.velo;
			if(drivetrain.velo < _desiredSpeed) {
				_control.brakeInput = 0f;

				if(drivetrain.velo < 3f) {
					// Mathf.Lerp clamps its t, so an error of 4 or more gives full throttle; an
					// error of 2 gives 0.55, raised to 0.75 below 3 to overcome standing start.
					_control.motorInput = Mathf.Max(0.75f, Mathf.Lerp(0.1f, 1f, err / 4f));
				}
				else {
					_control.motorInput = Mathf.Lerp(0.1f, 1f, err / 4f);
				}
			}
			else {
				// Overspeed of 2 gives brake 0.55; overspeed of 4 or more gives full braking.
				_control.brakeInput = Mathf.Lerp(0.1f, 1f, -err / 4f);
				_control.motorInput = 0f;
			}
		}

		//Animate lights
		if(_control.brakeInput > 0.1f) {
			// The material is written only when the state changes.
			if(_brakeIntensity != 1f && _brakeMat != null) {
				_brakeIntensity = 1f;
				_brakeMat.SetFloat("_Intensity", _brakeIntensity);
			}
		}
		else {
			if(_brakeIntensity != 0f && _brakeMat != null) {
				_brakeIntensity = 0f;
				_brakeMat.SetFloat("_Intensity", _brakeIntensity);
			}
		}

		if(_turnLeftMat != null && _turnRightMat != null) {
			if(_turn != TurnDirection.None) {
				// Toggles every 0.4 s between 0 and 1; Hazards, or any value other than Left or
				// Right, flashes both sides.
				if(_turnBlinkTime < Time.time) {
					_turnBlinkTime = Time.time + 0.4f;
					_turnIntensity = 1f - _turnIntensity;

					if(_turn == TurnDirection.Left) {
						_turnLeftMat.SetFloat("_Intensity", _turnIntensity);
						_turnRightMat.SetFloat("_Intensity", 0f);
					}
					else if(_turn == TurnDirection.Right) {
						_turnLeftMat.SetFloat("_Intensity", 0f);
						_turnRightMat.SetFloat("_Intensity", _turnIntensity);
					}
					else {
						_turnLeftMat.SetFloat("_Intensity", _turnIntensity);
						_turnRightMat.SetFloat("_Intensity", _turnIntensity);
					}
				}
			}
			else {
				if(_turnIntensity != 0f) {
					_turnIntensity = 0f;
					_turnRightMat.SetFloat("_Intensity", _turnIntensity);
					_turnLeftMat.SetFloat("_Intensity", _turnIntensity);
				}
			}
		}

		base.FixedUpdate();
	}


	/// <summary>
	/// Returns -1 when nothing constrains the car, otherwise a desired speed; it also refreshes
	/// _distance and, on the unconstrained path, _speedLimit.
	/// </summary>
	private float UpdateTrafficObstacles() {
		float ret = -1f;
		_distance = (_next.Transf.position - RaycastOrigin.position).magnitude;

		if(_next.Stop) {

			// t is 5/(d+0.1): at 50 m it is about 0.1, so the speed stays near the waypoint limit,
			// and from 4.9 m inward it reaches 1, giving a speed of 2.
			ret = Mathf.Lerp(_next.SpeedLimit / 3.6f, 2f, 5f / (_distance + 0.1f));

			// Within 1 m and under 5.5 the car is pinned in place.
			if(_distance < 1f && drivetrain.velo < 5.5f) {
				_body.velocity = Vector3.zero;
				_body.angularVelocity = Vector3.zero;
				ret = 0f;
			}

			return ret;
		}

		// First, stop if vehicle incoming
		if(_next != null && _next.AdditionalPriorities != null && _next.AdditionalPriorities.Length > 0) {
			foreach(TrafficWaypoint tw in _next.AdditionalPriorities) {
				if(tw.GetPriorityVehicleCount() > 0) {
					float tti = GetTimeToImpact(_desiredSpeed, _distance);
					ret = StopVehicleTime(tti, 2);
					return ret;
				}
			}
		}
		if(_forward != null && _forward.AdditionalPriorities != null && _forward.AdditionalPriorities.Length > 0) {
			foreach(TrafficWaypoint tw in _forward.AdditionalPriorities) {
				if(tw == null) {
					continue;
				}
				if(tw.GetPriorityVehicleCount() > 0) {
					// For _forward, the distance counts half the _next to _forward segment as
					// well.
					float tti = GetTimeToImpact(_desiredSpeed, _distance + _fwddistance / 2f);
					ret = StopVehicleTime(tti, 3);
					return ret;
				}
			}
		}

		// Next, stop if person crossing in front of bus
		if(_next.Characters.Count > 0) {
			float tti = GetTimeToImpact(_desiredSpeed, _distance);
			ret = StopVehicleImpact(tti, 4);
			return ret;
		}

		

		// With a stop or characters at _forward the limit is halved; otherwise t=1/(d+0.1) blends
		// toward _forward's limit, fully only within 0.9 m.
		if(_forward != null) {
			if(_forward.Stop || _forward.Characters.Count > 0) {
				_speedLimit = _next.SpeedLimit / 2f;
			}
			else {
				_speedLimit = Mathf.Lerp(_next.SpeedLimit, _forward.SpeedLimit, 1f / (_distance + 0.1f));
			}
		}
		else {
			_speedLimit = _next.SpeedLimit;
		}

		_brakeAmount = -1f;
		_brakeType = 0;
		return ret;
	}

	/// <summary>
	/// Eases toward zero with t = speed/tti per second: desired 10, tti 5 and a 0.02 s step give
	/// t=0.04 and a result of 9.6.
	/// </summary>
	private float StopVehicleImpact(float tti, int type) {
		if(_brakeAmount < 0f || type != _brakeType) {
			_brakeAmount = _desiredSpeed / tti;
			_brakeType = type;
		}

		return Mathf.Lerp(_desiredSpeed, 0f, (_desiredSpeed / tti) * Time.deltaTime);
	}

	/// <summary>
	/// Drops speed linearly by desired/brakeTime per second; with tti = d/v that rate is v²/d, so
	/// 10 at 20 m loses 5 per second.
	/// </summary>
	private float StopVehicleTime(float brakeTime, int type) {
		if(_brakeAmount < 0f || _brakeType != type) {
			_brakeAmount = _desiredSpeed / brakeTime;
			_brakeType = type;
		}
		return Mathf.MoveTowards(_desiredSpeed, 0f, (_desiredSpeed / brakeTime) * Time.deltaTime);
	}

	/// <summary>
	/// Sets the pedals directly: full brake when tti is 1 or less, none when it is 3 or more.
	/// </summary>
	private void StopVehicleImpact(float tti) {
		_control.gearInput = 0;
		_control.motorInput = 0f;
		_control.brakeInput = Mathf.Lerp(1f, 0f, (tti - 1f) / 2f);
	}
	/// <summary>
	/// Adds brake over brakeTime seconds, clamped to 0..1.
	/// </summary>
	private void StopVehicleTime(float brakeTime) {
		_control.gearInput = 0;
		_control.motorInput = 0f;
		_control.brakeInput += Time.deltaTime / brakeTime;
		_control.brakeInput = Mathf.Clamp01(_control.brakeInput);
	}

	/// <summary>
	/// A stationary car gets 10000, meaning impact is effectively never; zero distance means it is
	/// already there.
	/// </summary>
	private float GetTimeToImpact(float speed, float distance) {
		if(speed <= 0f)
			return 10000f;
		if(distance <= 0)
			return 0;

		return distance / speed;
	}

	/// <summary>
	/// Returns the first transform, walking up from tf, that carries a Rigidbody, or the root when
	/// none does.
	/// </summary>
	public static GameObject GetRigidbodyGameObject(Transform tf) {
		Transform current = tf;
		if(current.GetComponent<Rigidbody>() != null) {
			return current.gameObject;
		}

		while(current.parent != null) {
			if(current.GetComponent<Rigidbody>() != null) {
				return current.gameObject;
			}
			current = current.transform.parent;
		}

		return current.gameObject;
	}

	/// <summary>
	/// Flattens both vectors to the XZ plane and signs the angle by the side of Cross(up, A), which
	/// points right of A, giving -180 to 180.
	/// </summary>
	public static float SidedAngle(Vector3 vec1, Vector3 vec2)
	{
		// Project vectors onto XZ plane and normalize
		Vector3 A = vec1; A.y = 0f; A.Normalize();
		
		Vector3 normal = Vector3.Cross(Vector3.up, A);
		Vector3 B = vec2; B.y = 0f; B.Normalize();

		// Get angle from camera forward to target wp from -180  to 180
		float angle = Vector3.Angle(B, A);
		float sign = (Vector3.Dot(B, normal) > 0f) ? 1f : -1f;

		return sign * angle;
	}

	void OnTriggerEnter(Collider col) {
		
		// Once malfunctioning, two more waypoints are processed; every trigger after that is
		// ignored.
		if(_malfwpcount > 1) {
			return;
		}
		if(_malfunction) {
			_malfwpcount++;
		}
		TrafficWaypoint tw = col.GetComponent<TrafficWaypoint>();
		if(tw == null) {
			return;
		}
		
		_SetNextWaypoint(tw);
	}

	private void _SetNextWaypoint(TrafficWaypoint tw) {
		float sa = Vector3.Angle(_transf.forward, tw.transform.forward);
		
		// Only _next counts, and only when it faces within 90 degrees of the car.
		if(sa >= 90f) {
			return;
		}
		
		if(_next != tw) {
			return;
		}
		
		_last = _next;
		TrafficWaypoint next;
		if(_forward != null) {
			next = _forward;
		}
		else {
			next = GetNextWaypoint(_next);
		}
		
		if(next) {

			_forward = GetNextWaypoint(next);
			// When the route has no waypoint after next, the car is dropped from the running set
			// and _next stays unchanged.
			if(_forward) {
				_fwddistance = (next.transform.position - _forward.transform.position).magnitude;
				UpdateNextWaypoint(next);
			}
			else {
				TrafficSystem.Instance().RemoveRunning(gameObject);
			}
		}
		else {
			_next.RemovePriorityVehicle(this);
			_next = next;

			TrafficSystem.Instance().RemoveRunning(gameObject);
		}

		// The indicator follows the first of _last, _next or _forward that has a turn.
		if(_last != null) {
			if(_last.Turn != TurnDirection.None) {
				_turn = _last.Turn;
			}
			else if(_next != null) {
				if(_next.Turn != TurnDirection.None) {
					_turn = _next.Turn;
				}
				else if(_forward != null) {
					_turn = _forward.Turn;
				}
			}
		}

	}

	/// <summary>
	/// Calls wp.GetNextWaypoint until it yields null or a waypoint with a non-negative SpeedLimit;
	/// after 101 calls it returns whatever came last.
	/// </summary>
	private TrafficWaypoint GetNextWaypoint(TrafficWaypoint wp) {
		TrafficWaypoint ret = null;

		int i = 0;
		do {
			ret = wp.GetNextWaypoint();
			i++;
			if(i > 100) {
				break;
			}
		} while(ret != null && ret.SpeedLimit < 0f);

		return ret;

	}

	private void UpdateNextWaypoint(TrafficWaypoint wp) {
		_next.RemovePriorityVehicle(this);
		wp.AddPriorityVehicle(this);

		_next = wp;
		// Adds the straight-line length of the segment just finished, measured when that segment
		// began.
		TravelDistance += _totalDistance;
		_totalDistance = (_next.transform.position - _transf.position).magnitude;

		if(_forward != null) {
			if(_forward.SpeedLimit < _next.SpeedLimit) {
				float distSqr = (_forward.transform.position - _transf.position).sqrMagnitude;
				if(distSqr < 64f) {
					// Within 8 m (64 is 8 squared) of a slower _forward the limit blends down: at
					// 4 m, t is 16/64=0.25.
					_speedLimit = Mathf.Lerp(_forward.SpeedLimit, _next.SpeedLimit, distSqr / 64f);
				}
				else {
					_speedLimit = _next.SpeedLimit;
				}
			}
			else {
				_speedLimit = _next.SpeedLimit;
			}
		}
		else {
			_speedLimit = _next.SpeedLimit;
		}
	}

	
	
	/// <summary>
	/// Removes this car from any waypoint priority lists so it no longer holds up others.
	/// </summary>
	private void OnDestroy() {
		if(_next != null) {
			_next.RemovePriorityVehicle(this);
		}
		if(_forward != null) {
			_forward.RemovePriorityVehicle(this);
		}
	}

	/// <summary>
	/// True when other is registered on any priority waypoint of _next or of _forward.
	/// </summary>
	private bool Depends(TrafficLogic other) {
		if(_next == null || _next.AdditionalPriorities.Length == 0) {
			return false;
		}
		for(int i = 0; i < _next.AdditionalPriorities.Length; i++) {
			TrafficWaypoint wp = _next.AdditionalPriorities[i];
			for(int j = 0; j < wp.GetPriorityVehicleCount(); j++) {
				if(wp.Vehicles[j] == other) {
					return true;
				}
			}
		}
		if(_forward == null || _forward.AdditionalPriorities.Length == 0) {
			return false;
		}
		for(int i = 0; i < _forward.AdditionalPriorities.Length; i++) {
			TrafficWaypoint wp = _forward.AdditionalPriorities[i];
			for(int j = 0; j < wp.GetPriorityVehicleCount(); j++) {
				if(wp.Vehicles[j] == other) {
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Freezes physics, drivetrain, sound and Suspendables, and remembers which audio sources were
	/// playing.
	/// </summary>
	public void Suspend() {
		GetComponent<Rigidbody>().isKinematic = true;
		GetComponent<Drivetrain>().enabled = false;
		GetComponent<CarDynamics>().enabled = false;
		GetComponent<Axles>().enabled = false;
		GetComponent<SoundController>().enabled = false;

		AudioSource[] srcs = GetComponentsInChildren<AudioSource>();
		foreach(AudioSource src in srcs) {
			if(src.isPlaying) {
				_audioState.Add(src);
				src.enabled = false;
			}
		}

		foreach(GameObject go in Suspendables) {
			go.SetActive(false);
		}
		enabled = false;

	}

	public void Resume() {
		GetComponent<Drivetrain>().enabled = true;
		GetComponent<CarDynamics>().enabled = true;
		GetComponent<Axles>().enabled = true;
		GetComponent<SoundController>().enabled = true;

		foreach(AudioSource src in _audioState) {
			src.enabled = true;
		}
		_audioState.Clear();

		foreach(GameObject go in Suspendables) {
			go.SetActive(true);
		}
		enabled = true;
		// Kinematic is cleared last, after the driving components are back on.
		GetComponent<Rigidbody>().isKinematic = false;
	}

	/// <summary>
	/// Drops waypoint registrations, clears malfunction and arms the ground check 10 seconds ahead.
	/// </summary>
	public void Reset() {
		if(_next != null) {
			_next.RemovePriorityVehicle(this);
			_next = null;
		}
		if(_forward != null) {
			_forward.RemovePriorityVehicle(this);
			_forward = null;
		}
		_malfwpcount = 0;
		_malfunction = false;
		_nextRayCheckTime = Time.time + 10f;
	}

	/// <summary>
	/// True when transf is a parent of either tracked waypoint, as decided by
	/// SSTools.IsParentTransform.
	/// </summary>
	public bool IsDepending(Transform transf) {
		if(_next != null && SSTools.IsParentTransform(_next.Transf, transf)) {
			return true;
		}
		if(_forward != null && SSTools.IsParentTransform(_forward.Transf, transf)) {
			return true;
		}
		return false;
	}

}
