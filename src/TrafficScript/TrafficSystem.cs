/*
 * Pools traffic vehicles and keeps some of them running near the player. Awake deactivates every
 * object in Vehicles and puts it in the available pool. OnSpawnTimer reschedules itself every
 * TickInterval; it walks the waypoint graph forward from the player's waypoint to gather spawn
 * points and activates at most one pooled vehicle per tick. FixedUpdate decides which TrafficLogic
 * cars raycast, and every 0.5 s it returns at most one vehicle to the pool once that vehicle is
 * too far away or well past the player. Suspend, Resume, ReleaseCell and Clear act on the running
 * set.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class TrafficSystem : MonoBehaviour
{
	/// <summary>
	/// Spawning moves a vehicle from _available to _running; RemoveRunning moves it back.
	/// </summary>
	protected BetterList<GameObject> _available = new BetterList<GameObject>();
	protected BetterList<GameObject> _running = new BetterList<GameObject>();
	public GameObject[] Vehicles;
	public int VehicleLimit = 5;
	public float TickInterval = 2f;
	public float SpawnDistance = 50f;
	public float RemoveDistance = 140f;
	/// <summary>
	/// Threshold on the dot product of (player minus vehicle) with the vehicle's forward. Example:
	/// a car 100 units ahead of the player and driving away gives -100, which is below -90, so it
	/// is removed.
	/// </summary>
	public float RemoveOtherDirection = -90f;
	public bool AutoStart = false;
	public bool CheckSpawnRay = false;
	public LayerMask SpawnOcclusionMask;
	public LayerMask Ground;
	public Material[] BodyColors;
	
	protected Transform _vehicle;
	protected BetterList<Transform> _spawns = new BetterList<Transform>();

	protected vp_Timer _spawnTimer;
	/// <summary>
	/// Recomputed each tick as VehicleLimit minus running vehicles; FindSpawns stops once it holds
	/// twice this many candidates.
	/// </summary>
	protected int _freeVehicles;
	protected float _nextRemove;
	protected BetterList<GameObject> _tempList = new BetterList<GameObject>();
	/// <summary>
	/// Optional extra test in IsSafeSpawn; a false result rejects the waypoint.
	/// </summary>
	protected SSTools.IsCallbackArg _customSafeCheck = null;
	protected float _nextRaycastCheck;

	private static TrafficSystem _instance;

	void Awake()
	{
		_instance = this;

		foreach (var go in Vehicles)
		{
			go.SetActive(false);
			_available.Add(go);
		}
	}

	// Use this for initialization
	void Start ()
	{
		if (AutoStart)
		{
			// The first spawn tick comes 2 s after start, and only with AutoStart; otherwise
			// Resume starts the timer.
			_spawnTimer = vp_Timer.In(2f, OnSpawnTimer, 1);
		}

		_nextRaycastCheck = Time.time + 1f;
	}

	public void RemoveRunning(GameObject go)
	{
		if (go != null)
		{
			// Remove is true only for a running vehicle, so a second call can't add it to
			// _available again, but the reset and deactivation still happen.
			if (_running.Remove(go))
			{
				_available.Add(go);
			}
			SimpleTraffic st = go.GetComponent<SimpleTraffic>();
			if (st != null)
				st.Reset();
			TrafficLogic tl = go.GetComponent<TrafficLogic>();
			if(tl != null)
				tl.Reset();
			go.SetActive(false);
		}
	}

	public void SetCustomSafeCheck(SSTools.IsCallbackArg safeCheck)
	{
		_customSafeCheck = safeCheck;
	}

	void FixedUpdate()
	{
		IWPlayer player = IWPlayer.Instance;

		for (int i = 0; i < _running.Count; ++i)
		{
			var tl = _running[i].GetComponent<TrafficLogic>();
			if (tl == null)
				continue;
			Vector3 v = PlayerVehicle.position - tl.transform.position;
			// Squared distance against 900, that is 30 units, which avoids a square root.
			tl.DoRaycast = v.sqrMagnitude < 30 * 30;
		}
		// any two cars run more or less nearby should both do raycast
		for (int i = 0; i < _running.Count; ++i)
		{
			var tl1 = _running[i].GetComponent<TrafficLogic>();
			if (tl1 == null || tl1.DoRaycast)
				continue;
			for (int j = 0; j < _running.Count; ++j)
			{
				// Any other running vehicle counts, whether or not it has TrafficLogic.
				if (j == i)
					continue;
				Vector3 v = tl1.transform.position - _running[j].transform.position;
				if (v.sqrMagnitude < 30 * 30)
				{
					tl1.DoRaycast = true;
					break;
				}
			}
		}

		// Removal checks are throttled to every 0.5 s.
		if (_nextRemove > Time.time)
			return;

		_nextRemove = Time.time + 0.5f;

		// Stops after one removal, since RemoveRunning changes _running while it is being
		// iterated.
		foreach (var vehicle in _running)
		{
			Vector3 d = PlayerVehicle.position - vehicle.transform.position;

			// With RemoveDistance 140 the squared limit is 19600.
			if (d.sqrMagnitude > RemoveDistance * RemoveDistance)
			{
				RemoveRunning(vehicle);
				break;
			}

			float dot = Vector3.Dot(d, vehicle.transform.forward);
			if (dot < RemoveOtherDirection)
			{
				RemoveRunning(vehicle);
				break;
			}
		}
	}

	public static TrafficSystem Instance()
	{
		return _instance;
	}

	/// <summary>
	/// Cached on first use from the CarGameManager's LocalVehicle; stays null until that vehicle
	/// exists.
	/// </summary>
	protected Transform PlayerVehicle
	{
		get { 
			if (_vehicle == null)
			{
                var gm = GameManager.Instance() as CarGameManager;
                if (gm.LocalVehicle)
					_vehicle = gm.LocalVehicle.transform;
			}
			return _vehicle;
		}
	}

	/// <summary>
	/// Cancels the pending tick so it can't run after this object is gone.
	/// </summary>
	void OnDestroy()
	{
		if (_spawnTimer)
		{
			_spawnTimer.Cancel();
			_spawnTimer = null;
		}

		_instance = null;
	}

	/// <summary>
	/// Rescheduling first keeps the ticks at TickInterval, whatever this tick does; candidates from
	/// earlier ticks are discarded.
	/// </summary>
	void OnSpawnTimer()
	{
		_spawns.Clear();
		_spawnTimer = vp_Timer.In(TickInterval, OnSpawnTimer, 1);

		// Example: VehicleLimit 5 with 3 running leaves 2 free, so FindSpawns gathers up to about
		// 4 candidates.
		_freeVehicles = VehicleLimit - _running.size;
		if (_freeVehicles > 0 && PlayerVehicle != null)
		{
			TrafficWaypoint nearest = (GameManager.Instance() as CarGameManager).GetPlayerVehicleWaypoint();
			if (nearest != null)
				FindSpawns(nearest, PlayerVehicle, 0f);
		}

		if (_spawns.size > 0)
		{
			// The break at the end means at most one spawn per tick; other passes only drop unsafe
			// candidates, and the loop bound caps the attempts.
			for (int i = _running.size; i < VehicleLimit; i++)
			{
				if (_available.size == 0)
					break;

				if (_spawns.size == 0)
					break;

				int idx = UnityEngine.Random.Range(0, _spawns.size);
				Transform spawn = _spawns[idx];

				if (!IsSafeSpawn(spawn.GetComponent<TrafficWaypoint>()))
				{
					_spawns.RemoveAt(idx);
					continue;
				}

				// Keeps the spawn index, because idx is reused for the vehicle.
				int spawnIdx = idx;
				idx = UnityEngine.Random.Range(0, _available.size);
				GameObject go = _available[idx];
				SimpleTraffic simple = go.GetComponent<SimpleTraffic>();
				TrafficLogic logic = go.GetComponent<TrafficLogic>();

				_spawns.RemoveAt(spawnIdx);

				go.transform.position = spawn.position;
				go.transform.rotation = spawn.rotation;
                if (logic != null)
                {

					Transform t = go.transform;
					
					logic.steerInput = 0f;
					logic.steering = 0f;
					logic.brakeInput = 0f;
				
					RaycastHit hit;
					// Drops the car onto ground found within 2 units below, raises it by
					// GroundOffset and tilts it to the surface normal. Without ground the
					// candidate is dropped and the vehicle stays pooled, though it has been moved.
					if (Physics.Raycast(t.position, -t.up, out hit, 2f, Ground.value))
					{
						t.position = hit.point;
						t.Translate(t.up * logic.GroundOffset);
						t.rotation = Quaternion.FromToRotation(t.up, hit.normal) * t.rotation;
					
						logic.Next = spawn.GetComponent<TrafficWaypoint>();
					}
					else
						continue;
				}

				// idx now indexes the chosen vehicle, not the spawn.
				_available.RemoveAt(idx);

				// Keeps half the old speed, turned to point along the new heading.
				go.GetComponent<Rigidbody>().velocity = go.transform.forward * go.GetComponent<Rigidbody>().velocity.magnitude / 2f;

                if (simple != null)
				{
					simple.Resume();

					if (BodyColors.Length > 0)
					{
                        // Renderer.materials returns a copy, so the edited array has to be
                        // assigned back.
                        Material[] materials = simple.Body.materials;
						materials[simple.BodyColorSlot] = BodyColors[UnityEngine.Random.Range(0, BodyColors.Length)];
						simple.Body.materials = materials;
					}
				}

				if (logic != null)
				{
					logic.Resume();

					if (BodyColors.Length > 0)
					{
                        Material[] materials = logic.Body.materials;
						materials[logic.BodyColorSlot] = BodyColors[UnityEngine.Random.Range(0, BodyColors.Length)];
						logic.Body.materials = materials;
					}
				}

				go.SetActive(true);
				_running.Add(go);

				break;
			}
		}
	}

	/// <summary>
	/// Walks forward from wp, adding up x/z distance, and collects waypoints and their opposites
	/// once the distance passes SpawnDistance. At branches it recurses into each destination. The
	/// tag and speed-limit checks apply only to the waypoint each call starts from. Results go into
	/// the shared _spawns, which is returned and also filled by the recursion.
	/// </summary>
	BetterList<Transform> FindSpawns(TrafficWaypoint wp, Transform player, float distance)
	{
		TrafficWaypoint p = wp;

		if (p.tag == "NoTraffic")
			return _spawns;

        if (p.tag == "NoTruckSpawn")
            return _spawns;

        if (p.SpeedLimit < 0)
			return _spawns;

		while (true)
		{
			// Integer division: with 2 free, 3 candidates give 1 and the walk goes on, while 4
			// candidates stop it.
			if (_spawns.size / 2 >= _freeVehicles)
				return _spawns;

			if (distance > SpawnDistance)
			{
				if (CheckSpawnRay)
				{
					// Past twice SpawnDistance, a waypoint is taken only when nothing has been
					// found, whether or not the player can see it.
					if (distance > SpawnDistance * 2f)
					{
						if (_spawns.size == 0)
						{
							if (IsSafeSpawn(p))
								_spawns.Add(p.Transf);

							if (p.Opposite != null    &&    IsSafeSpawn(p.Opposite))
								_spawns.Add(p.Opposite.Transf);

							return _spawns;
						}
						else
							return _spawns;
					}

					// Between SpawnDistance and twice it, only spots hidden from the player are
					// taken; if this one is visible, the walk goes on.
					if (!IsPlayerVisible(player, p.Transf))
					{
						if (IsSafeSpawn(p))
							_spawns.Add(p.Transf);

						if (p.Opposite != null    &&    IsSafeSpawn(p.Opposite)    &&    !IsPlayerVisible(player, p.Opposite.Transf))
							_spawns.Add(p.Opposite.Transf);

						return _spawns;
					}
				}
				else
				{
					if (IsSafeSpawn(p))
						_spawns.Add(p.Transf);

					if (p.Opposite != null    &&    IsSafeSpawn(p.Opposite))
						_spawns.Add(p.Opposite.Transf);

					return _spawns;
				}
			}

			if (p.Destinations != null && p.Destinations.Length > 0 && p.Destinations[0] != null)
			{
				if (p.Destinations.Length > 1)
				{
					foreach (TrafficWaypoint next in p.Destinations)
						FindSpawns(next, player, distance + CalcSimpleDistance(next.Transf.position, p.Transf.position));

					return _spawns;
				}
				else
				{
					TrafficWaypoint next = p.Destinations[0];

					distance += CalcSimpleDistance(next.Transf.position, p.Transf.position);
					p = next;

					// On a single-destination chain, a hidden waypoint is accepted from 16 units
					// on, before SpawnDistance is reached.
					if (distance > 16f    &&    CheckSpawnRay)
					{
						if (!IsPlayerVisible(player, p.Transf))
						{
							if (IsSafeSpawn(p))
								_spawns.Add(p.Transf);

							if (p.Opposite != null    &&    IsSafeSpawn(p.Opposite)    &&    !IsPlayerVisible(player, p.Opposite.Transf))
								_spawns.Add(p.Opposite.Transf);

							return _spawns;
						}
					}
				}
			}
			else
			{
				return _spawns;
			}
		}
	}

	/// <summary>
	/// Sum of x and z differences; height is ignored. Example: (3,5,4) and (0,0,0) give 7.
	/// </summary>
	float CalcSimpleDistance(Vector3 p1, Vector3 p2)
	{
		return Mathf.Abs(p1.x - p2.x) + Mathf.Abs(p1.z - p2.z);
	}

	/// <summary>
	/// Rejects tagged waypoints, waypoints holding a TrafficLogic car faster than 20, any running
	/// vehicle within 8 units, a failed custom check, and a player within 10 units.
	/// </summary>
	bool IsSafeSpawn(TrafficWaypoint tw)
	{
		if (tw.tag == "NoTraffic")
			return false;

		if (tw.tag == "NoTruckSpawn")
			return false;

		if (tw.GetPriorityVehicleCount() > 0)
		{
			for (int j = 0; j < tw.Vehicles.Count; j++)
			{
				TrafficLogic logic = tw.Vehicles[j];

				if (logic.Speed > 20f)
				{
					return false;
				}
			}
		}

		foreach (var go in _running)
		{
            float dist = (go.transform.position - tw.Transf.position).sqrMagnitude;
			if (dist < 8 * 8)
				return false;
		}
		
		// custom check
		if (_customSafeCheck != null)
			if (!_customSafeCheck(tw))
				return false;
		
		float pd = (PlayerVehicle.position - tw.Transf.position).sqrMagnitude;
		if (pd <= 10 * 10)
			return false;
		
		return true;
	}

	bool IsPlayerVisible(Transform player, Transform spwn)
	{
		Vector3 v = player.position - spwn.position;

		// The ray stops 1 unit short so the player's own collider isn't counted; any hit on the
		// mask means the spot is hidden. Debug lines are blue when hidden and red when visible,
		// and last 1 s.
		if (Physics.Raycast(spwn.position, v, v.magnitude - 1f, SpawnOcclusionMask.value))
		{
			Debug.DrawLine(spwn.position, player.position, Color.blue, 1);
			return false;
		}

		Debug.DrawLine(spwn.position, player.position, Color.red, 1);
		return true;
	}

	/// <summary>
	/// Stops spawning and suspends each running vehicle's TrafficLogic, or its SimpleTraffic if
	/// there is no TrafficLogic.
	/// </summary>
	public void Suspend()
	{	

		if (_spawnTimer != null)		{
			_spawnTimer.Cancel();
			_spawnTimer = null;
		}
		foreach (var go in _running)
		{
			TrafficLogic tl = go.GetComponent<TrafficLogic>();

			if (tl != null)
			{
				tl.Suspend();
			}
			else
			{
				SimpleTraffic st = go.GetComponent<SimpleTraffic>();
				if (st != null)
				{
					st.Suspend();
				}
			}
		}
	}

	/// <summary>
	/// Starts a new spawn timer at TickInterval and resumes every running vehicle.
	/// </summary>
	public void Resume()
	{
				
		_spawnTimer = vp_Timer.In(TickInterval, OnSpawnTimer, 1);
		
		foreach (var go in _running)
		{
			TrafficLogic tl = go.GetComponent<TrafficLogic>();

			if (tl != null)
			{
				tl.Resume();
			}
			else
			{
				SimpleTraffic st = go.GetComponent<SimpleTraffic>();
				if (st != null)
				{
					st.Resume();
				}
			}
		}
	}

	/// <summary>
	/// Vehicles are gathered first and then removed, since RemoveRunning changes _running. A
	/// vehicle matched by both components is listed twice, but the second removal doesn't add it to
	/// the pool again.
	/// </summary>
	public void ReleaseCell(Transform transf)
	{
		_tempList.Clear();

		foreach (var go in _running)
		{
			SimpleTraffic st = go.GetComponent<SimpleTraffic>();

			if (st != null)
			{
				if (st.IsDepending(transf))
					_tempList.Add(go);
			}

			TrafficLogic tl = go.GetComponent<TrafficLogic>();

			if (tl != null)
			{
				if (tl.IsDepending(transf))
					_tempList.Add(go);
			}
		}

		for (int i = 0; i < _tempList.size; ++i)
		{
			RemoveRunning(_tempList[i]);
		}
	}

	/// <summary>
	/// Copies the running set before removing, for the same reason as ReleaseCell.
	/// </summary>
	public void Clear()
	{
		_tempList.Clear();

		foreach (var go in _running)
		{
			_tempList.Add(go);
		}

		for (int i = 0; i < _tempList.size; ++i)
		{
			RemoveRunning(_tempList[i]);
		}
	}
}
