/*
 * Runs taxi gameplay on top of the bus controller. IWManager route callbacks prepare each taxi
 * stop, the doors action picks up or drops off a passenger once the car is stopped near that stop,
 * and hit handling counts clients who are knocked out. OnIWTargetReached stores the stop area, its
 * waiting NPC in _targetNPC and the stop's spot in _taxiDestination. Opening the doors makes the
 * body kinematic and sends the NPC walking. Closing them is refused until that NPC reports Safe.
 * Pickups plus knock-outs are compared with the mission's MaxStops to end the mission or move the
 * route on through _iwIdx.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static SSTools;

public class TaxiInputManager : BusInputManager {

    public GameObject PassengerPrefab;
	public GameObject DestinationPrefab;

	public NPCMovementTarget TaxiEntryTarget;
	public NPCMovementTarget TaxiExitTarget;
	public bool Cabrio;

	/// <summary>
	/// The client tied to the current stop; it is cleared once the pickup stop is reset.
	/// </summary>
	private GameObject _targetNPC;
	private GameObject[] _npcSpawns;

    private Transform _taxiDestination;
    /// <summary>
    /// The leave target chosen at drop-off that the passenger walks to before heading for
    /// _taxiDestination.
    /// </summary>
    private NPCMovementTarget _exitDestination;

	private MissionData _mission;
	private int _pickupCount;
	/// <summary>
	/// Clients knocked out; it counts toward MaxStops together with _pickupCount.
	/// </summary>
	private int _deadCount;
	private bool _hitTarget;

	private TaxiStopArea _iwPickupTaxiStop;
	/// <summary>
	/// The next route index to pass to SetRouteTarget, and the path count reported by the last
	/// reached target.
	/// </summary>
	private int _iwIdx;
	private int _iwMax;

	protected override void Start()
	{
		base.Start();

		_mission = _bgm.Local.ActiveMission;
		// True with no mission or with a taxi mission; spawn points are collected only when no
		// IWManager drives the route.
		if (_mission != null && _mission.Mode == GameMode.eTaxi || _mission == null) {
			if (_iw == null) {
				_npcSpawns = GameObject.FindGameObjectsWithTag("NPCSpawnLocation");
				Debug.Log("Spawns: " + _npcSpawns.Length);
			}
		}
	}

	protected override void FixedUpdate()
	{
		base.FixedUpdate();
	}

	protected override void Update()
	{
		base.Update();
		// While parked at a stop, PassengerMoving plays until the target NPC reports Safe, so the
		// player knows why the doors stay open.
		if(_rbody.isKinematic && !_replay && _inStation)
		{
			bool safe = _targetNPC.GetComponent<NPCTaxiMovement>().Safe;
			if(!safe)
			{
				GameMenuHelper.Instance.PassengerMoving.Play();
			}
			else
			{
				GameMenuHelper.Instance.PassengerMoving.Stop();
			}
		}
	}

	private void OnIWPathUpdated(object arg)
	{
		IWManager.IWRouteData rd = arg as IWManager.IWRouteData;
		if (rd != null)
		{
			// Remaining cells after the current one; for example, Count 10 and pathidx 4 give 5.
			SetTravelingDistance(rd.path.Count - rd.pathidx - 1);
		}
	}

	private void SetTravelingDistance(int cells)
	{
		GameMenuHelper gmh = GameMenuHelper.Instance;
		if (cells >= 0)
		{
			// For example, 5 cells show "540m". A negative count hides the label at the end of the
			// method.
			gmh.RouteDistance.text = (cells * 108).ToString() + "m";
			TweenScale ts = gmh.RouteDistance.GetComponent<TweenScale>();
			if (ts != null)
			{
				ts.ResetToBeginning();
				ts.PlayForward();
			}
		}
		gmh.RouteDistance.gameObject.SetActive(cells >= 0);
	}

	protected override void PerformDoorsAction(object arg)
	{
		if (_targetNPC == null)
		{
			return;
		}

		// A moving, non-kinematic car means the doors are being opened; a kinematic car means they
		// are being closed.
		if (!GetComponent<Rigidbody>().isKinematic)
		{
			if (drivetrain.velo > 0.25f)
			{
				_notification.CancelActiveMessage(true);
				_notification.Add("You are going too fast!", true);
				return;
			}

            float distance = (_transf.position - _taxiDestination.position).magnitude;
			if (distance <= 6f)
			{
                _inStation = true;
                // Distance is at most 6 here, so kdist = 6 - distance. Distance 1.5 gives kdist
                // 4.5 and Lerp(3,0,0.75) = 0.75, which casts to 0.
                float kdist = (distance > 6f) ? distance-6f : 6f-distance;
                UpdateScore((int)Mathf.Lerp(3f, 0f, kdist/6f));

				DoorsAnimator.SetBool("OpenDoors", true);
				if(_doorsCallback != null)
				{
					_doorsCallback.Invoke(true);
				}

                if(IsFirstPersonCamera())
                {
                    ActivateFirstPersonObjects(false);
                }

				// Freezing the body stops the car while the NPC walks; closing the doors undoes
				// this.
				GetComponent<Rigidbody>().isKinematic = true;

				// An empty cab means pickup; otherwise the first passenger gets off.
				if (_passengers.Count == 0)
				{
					NPCMovement npc = _targetNPC.GetComponent<NPCMovement>();
					npc.StopWave();

                    NPCMovementTarget nearestTarget = null;
                    float dist = float.MaxValue;

                    foreach(NPCMovementTarget item in FinalTargets)
                    {
                        // Cost is the squared distance to the entry point plus the squared segment
                        // lengths along its chain into the car, so a close entry with a long walk
                        // can lose.
                        float distance2 = (item.transform.position - _targetNPC.transform.position).sqrMagnitude + DistanceToEnter(item);
                        if(distance2 < dist)
                        {
                            dist = distance2;
                            nearestTarget = item;
                        }
                    }

					npc.HitTrigger.enabled = false;
					npc.SetTarget(nearestTarget);
					(npc as NPCTaxiMovement).Safe = false;

					UpdateScore(8+_level.BonusXP);
					_bgm.Stats.TaxiPassengers++;
					_pickupCount++;
				}
				else
				{
					NPCMovement npc = _passengers[0];
					NPCMovementTarget nearestTarget = null;
					float dist = float.MaxValue;

					List<NPCMovementTarget> entryTargets = new List<NPCMovementTarget>();
					for (int i = 0; i < LeaveTargets[0].childCount; i++)
						entryTargets.Add(LeaveTargets[0].GetChild(i).GetComponent<NPCMovementTarget>());

            		foreach (NPCMovementTarget item in entryTargets)
					{
						// Only the leave target nearest the destination keeps ChangeParent set.
						item.ChangeParent = false;
                        float distance2 = (item.transform.position - _taxiDestination.position).sqrMagnitude;
						if(distance2 < dist)
						{
							dist = distance2;
							nearestTarget = item;
						}
					}

                    _exitDestination = nearestTarget;
						nearestTarget.ChangeParent = true;

					(npc as NPCTaxiMovement).StartSitCarAnimation(false);
					(npc as NPCTaxiMovement).Safe = false;
					npc.GetComponent<NPCCharacterLookAt>().LookAtTarget = null;
					npc.SetTarget(TaxiExitTarget);
					UpdateScore(8+_level.BonusXP);
				}

				// Tweens the camera from its current pose to ToCameraPos and disables MainCamera,
				// remembering its state so the reverse tween can restore it.
				FromCameraPos.position = MainCamera.transform.position;
				FromCameraPos.rotation = MainCamera.transform.rotation;

				TweenTransform tweenTransform = MainCamera.GetComponent<TweenTransform>();
				tweenTransform.onFinished.Clear();
				tweenTransform.from = FromCameraPos;
				tweenTransform.to = ToCameraPos;
				tweenTransform.PlayForward();

				_activateMainCamera = MainCamera.enabled;
				MainCamera.enabled = false;
			}
			else
			{
				_notification.Add("You are too far!", true);
			}
		}
		else if (GetComponent<Rigidbody>().isKinematic)
		{
			bool safe = _targetNPC.GetComponent<NPCTaxiMovement>().Safe;
			if (safe)
			{
				// A passenger is still aboard: the destination is dropped and the route moves on
				// to the next stop.
				if (_passengers.Count > 0)
				{
                    _taxiDestination = null;

					if (_iwIdx < _iwMax)
						_iw.SetRouteTarget(_iwIdx);
				}
				else
				{
					_targetNPC.GetComponent<NPCMovement>().HitTrigger.enabled = true;

					if (_mission != null)
					{
						if (_pickupCount + _deadCount == _mission.MaxStops)
						{
							// With ReachFinish the mission always succeeds; otherwise it succeeds
							// only if no client was knocked out.
							_bgm.OnMissionCompleted((_mission.ReachFinish) ? true : _deadCount == 0);
						}
						else
						{
							// More stops remain: the pickup stop is freed and the route advances.
							_iwPickupTaxiStop.Reset();
							_targetNPC = null;

							if (_iwIdx < _iwMax)
								_iw.SetRouteTarget(_iwIdx);

							int rem = _mission.MaxStops - (_pickupCount+_deadCount);
							_notification.Add(rem.ToString()+" more "+((rem == 1) ? "passanger" :"passangers")+" to serve", true);
						}
					}
					else
					{
						_iwPickupTaxiStop.Reset();
						_targetNPC = null;
					}
				}

				TweenTransform tweenTransform = MainCamera.GetComponent<TweenTransform>();
				tweenTransform.SetOnFinished(delegate() {
					if (_activateMainCamera)
						MainCamera.enabled = true;
				});
				tweenTransform.PlayReverse();

				DoorsAnimator.SetBool("OpenDoors", false);
				if (_doorsCallback != null)
				{
					_doorsCallback.Invoke(false);
				}

                if(IsFirstPersonCamera())
                {
                    ActivateFirstPersonObjects(true);
                }

				GetComponent<Rigidbody>().isKinematic = false;

				_notification.Add("Doors are closed, you can start driving!", true);

				_inStation = false;
			}
			else
			{
				_notification.CancelActiveMessage(true);
				_notification.Add("Please wait! Passengers are still moving!", true);
			}
		}
	}

    /// <summary>
    /// Walks the first-NextTargets chain to its end and sums the squared lengths of its segments; a
    /// target with no next targets gives 0.
    /// </summary>
    private float DistanceToEnter(NPCMovementTarget t)
    {
        float dist = 0f;
        while(t.NextTargets.Length > 0)
        {
            dist += (t.NextTargets[0].transform.position - t.transform.position).sqrMagnitude;
            t = t.NextTargets[0];
        }
        return dist;
    }

    protected override void PrepareGameplay()
    {
		_iw = IWManager.Instance;
		if (_iw)
		{
			_iw.OnTargetReached += OnIWTargetReached;
			_iw.OnNextTarget += OnIWNextTarget;
			_iw.OnPathUpdated += OnIWPathUpdated;
			if(_bgm.Local.ActiveMission != null)
				_iw.BuildRoute(_bgm.Local.ActiveMission.MaxStops*2, IWDestinationType.IWDestination2, 2);
			_iw.SetRouteTarget(0);
		}
    }

	private void OnIWTargetReached(object arg)
	{
		// The args array holds the destination, the route data, the path index and the path count.
		object[] args = arg as object[];
		IWDestination to = args[0] as IWDestination;
		IWManager.IWRouteData data = args[1] as IWManager.IWRouteData;
		int pathidx = (int)args[2];
		int pathcnt = (int)args[3];

		_iwMax = pathcnt;

		Debug.Log("OnIWTargetReached: " + pathidx + ", " + (pathcnt-1));

		TaxiStopArea tsa = to.Asset.GetComponent<TaxiStopArea>();
		if (tsa)
		{
		    // An empty cab makes this stop a pickup: its passenger is spawned, waves, looks at the
		    // taxi and becomes the only new passenger. Otherwise the stop is set up for drop-off
		    // without a passenger.
		    if (_passengers.Count == 0)
		    {
		        _iwPickupTaxiStop = tsa;
		        tsa.Initialize(true);
		        tsa.Passenger.GetComponent<NPCMovement>().Wave = true;
			    tsa.Passenger.GetComponent<NPCCharacterLookAt>().LookAtTarget = _transf;

				_newpassengers.Clear();
				_newpassengers.Add(tsa.Passenger.GetComponent<NPCMovement>());

		        _targetNPC = tsa.Passenger;
				_taxiDestination = tsa.SpawnPoint;
		    }
		    else
		    {
		        tsa.Initialize(false);
				_taxiDestination = tsa.SpawnPoint;
		    }
		}

		// The last target clears the route; any other stores the following index for later doors
		// or hit handling.
		if (pathidx + 1 < pathcnt)
		    _iwIdx = pathidx + 1;
		else
			_iw.ClearRoute();
	}

	/// <summary>
	/// Prepares the upcoming stop the same way, but leaves _targetNPC, _iwPickupTaxiStop and
	/// _newpassengers untouched.
	/// </summary>
	private void OnIWNextTarget(object arg)
	{
		object[] args = arg as object[];
		IWDestination to = args[0] as IWDestination;
		IWManager.IWRouteData data = args[1] as IWManager.IWRouteData;
		int pathidx = (int)args[2];
		int pathcnt = (int)args[3];

		TaxiStopArea tsa = to.Asset.GetComponent<TaxiStopArea>();
		if (tsa)
		{
		    if (_passengers.Count == 0)
		    {
		        tsa.Initialize(true);
		        tsa.Passenger.GetComponent<NPCMovement>().Wave = true;
			    tsa.Passenger.GetComponent<NPCCharacterLookAt>().LookAtTarget = _transf;
				_taxiDestination = tsa.SpawnPoint;
		    }
		    else
		    {
		        tsa.Initialize(false);
				_taxiDestination = tsa.SpawnPoint;
		    }
		}
	}

	private Transform GetNextStopPoint()
	{
		Transform dest;
		while (true)
		{
			// Keeps picking random spawn points until the waypoint path to the spot is longer than
			// 5 entries.
			dest = _npcSpawns[UnityEngine.Random.Range(0, _npcSpawns.Length)].transform;
			_nextStop = dest.parent.GetComponent<TrafficWaypoint>();
			_path.Clear();
			FindPath(_currentWaypoint, _nextStop);

			if (_path.Count > 5)
				break;
		}

		return dest;
	}

	public override void ActivateNextTarget()
	{
		if (_npcSpawns == null)
            return;

		if (_iw) // managed by the IW manager
			return;
	}

	public NPCMovementTarget FindNextLeaveTarget(TaxiLeaveTarget current, NPCMovement npc)
	{
		// Only the first passenger with an active destination is steered; every other case returns
		// null.
		if (_passengers[0] == npc && _taxiDestination != null)
		{
            if (current == _exitDestination)
			{
				// Reaching the exit target ends the ride: the NPC leaves the passenger list, is
				// marked Safe and walks to the stop's own target.
				RemovePassenger(npc);
				(npc as NPCTaxiMovement).Safe = true;
				return _taxiDestination.GetComponent<NPCMovementTarget>();
			}
			
			List<NPCMovementTarget> path = _FindPathToFinal(current, _exitDestination);
			path.Reverse();

			// Returns element 1 of the reversed path as the next step; a path of one entry or none
			// gives null.
			if (path.Count > 1)
				return path[1];
		}

    	return null;
	}

	protected override Vector3 CalculatePassengerForce(Vector3 fdir, float avg, float acc, NPCMovement npc)
	{
		// No push while accelerating. Otherwise a push comes when avg exceeds 450, or on one
		// random draw out of three values 0 to 2.
		if (acc > 0f)
			return Vector3.zero;
		else if (avg > 450f || UnityEngine.Random.Range(0, 3) == 1)
		{
			// Strength runs from 2 to 4 as avg goes from 0 to 1000 (clamped), so avg 500 gives 3.
			Vector3 result = fdir.normalized * Mathf.Lerp(2f, 4f, avg / 1000f);
			// Above avg 1000 a cabrio lifts by 1.5 to 2 (for example, 1.75 at 1500); a closed car
			// adds 0.2.
			result.y += (avg > 1000f) ? ((Cabrio) ? Mathf.Lerp(1.5f, 2f, avg / 3000f) : 0.2f) : 0f;
			return result;
		}
		else
			return Vector3.zero;
	}

	protected override void PedestrianHit(NPCMovement npc)
	{
		base.PedestrianHit(npc);

		// Only hitting the current client counts as a knock-out; _hitTarget defers the follow-up
		// to OnHitContinue.
		if (npc.gameObject == _targetNPC)
		{
			NPCTaxiMovement tnpc = npc.GetComponent<NPCTaxiMovement>();
			tnpc.StopWave();

			_notification.Add("You knocked out your client", true);
			_deadCount++;
			_hitTarget = true;
		}
	}

	protected override void OnHitContinue()
    {
    	base.OnHitContinue();
		RagdollHelper rh = (_targetNPC != null) ? _targetNPC.GetComponent<RagdollHelper>() : null;

	    if (_mission != null)
	    {
	    	if (_hitTarget)
	    	{
	    		_hitTarget = false;
				// A client knock-out can finish the mission; otherwise, if the client lies
				// ragdolled, the route skips ahead and the remaining count is shown.
				if (_pickupCount + _deadCount == _mission.MaxStops)
				{
					_bgm.OnMissionCompleted((_mission.ReachFinish) ? true : _deadCount == 0);
				}
				else if (rh && rh.Ragdolled)
				{
					if (_iwIdx + 1 < _iwMax)
					{
						_iwIdx++;
						_iw.SetRouteTarget(_iwIdx);
					}

					_targetNPC = null;
					_iwPickupTaxiStop.Reset();

					int rem = _mission.MaxStops - (_pickupCount+_deadCount);
					_notification.Add(rem.ToString()+" more "+((rem == 1) ? "passanger" :"passangers")+" to serve", true);
				}
	    	}
	    	else if (rh && rh.Ragdolled)
		    {
				if (_iwIdx + 1 < _iwMax)
				{
					_iwIdx++;
					_iw.SetRouteTarget(_iwIdx);
				}

		    	_targetNPC = null;
				_iwPickupTaxiStop.Reset();
			}
	    }
    }
}
