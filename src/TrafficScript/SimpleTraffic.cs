using UnityEngine;

// A light traffic car, the twin of TrafficLogic without its physics: it drives from waypoint to waypoint
// at the lane's speed limit, waits at a red light and keeps its place in the waypoints' lists.
public class SimpleTraffic : MonoBehaviour
{
	public Renderer Body;
	public int BodyColorSlot;

	TrafficWaypoint _next;
	bool _running;

	public void Reset()
	{
		Suspend();
		if (_next != null)
			_next.RemoveSimpleVehicle(this);
		_next = null;
	}

	public void Suspend()
	{
		_running = false;
	}

	public void Resume()
	{
		_running = true;
		if (_next == null)
			SetNext(Nearest());
	}

	public bool IsDepending(Transform transf)
	{
		return _next != null && SSTools.IsParentTransform(_next.Transf, transf);
	}

	void SetNext(TrafficWaypoint wp)
	{
		if (_next != null)
			_next.RemoveSimpleVehicle(this);
		_next = wp;
		if (_next != null)
			_next.AddSimpleVehicle(this);
	}

	TrafficWaypoint Nearest()
	{
		TrafficWaypoint best = null;
		float bestSq = 4f;
		foreach (TrafficWaypoint wp in FindObjectsOfType<TrafficWaypoint>())
		{
			float d = (wp.Transf.position - transform.position).sqrMagnitude;
			if (d < bestSq)
			{
				bestSq = d;
				best = wp.GetNextWaypoint() ?? wp;
			}
		}
		return best;
	}

	void Update()
	{
		if (!_running || _next == null)
			return;

		Vector3 to = _next.Transf.position - transform.position;
		if (_next.Stop && to.magnitude < 8f)
			return;
		float step = _next.SpeedLimit / 3.6f * Time.deltaTime;
		if (to.magnitude <= step)
		{
			transform.position = _next.Transf.position;
			SetNext(_next.GetNextWaypoint());
			return;
		}
		transform.LookAt(_next.Transf.position);
		transform.position += to.normalized * step;
	}
}
