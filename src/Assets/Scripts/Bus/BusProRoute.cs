/*
 * Builds a random bus route by walking waypoint links from Begin, preferring the waypoints visited
 * least often, until a distance or stop limit is reached. BuildRoute resets the shared state and
 * then asks FindNextRoute for each hop. FindNextRoute reads the _visited map of per-waypoint
 * RouteData, and BuildRoute increments each hop's visitcount so later choices steer away from it.
 * Waypoints whose name contains "busstop" become stops. Optional markers are spawned along the
 * path and tinted from the start colour to the end colour.
 */
using System.Collections.Generic;
using UnityEngine;

public class RouteData {
	public TrafficWaypoint wp;
	public int visitcount;
	public RouteData parent;
	public bool Stop;

	public RouteData(TrafficWaypoint twp, RouteData rd, int vc) {
		wp= twp;
		parent= rd;
		visitcount= vc;
	}
}

public class BusProRoute : MonoBehaviour {
	public TrafficWaypoint Begin;
	public TrafficWaypoint End;
	public float MaxDistance= 1000.0f;
	public int MaxStops= 10;
	public bool ShowVisualize;
	public GameObject Visualize;
	public Color VisStartColor;
	public Color VisEndColor;

	Dictionary<TrafficWaypoint, RouteData> _visited= new Dictionary<TrafficWaypoint, RouteData>();
	HashSet<TrafficWaypoint> _available= new HashSet<TrafficWaypoint>();
	List<RouteData> _route= new List<RouteData>();

	int _stopCount;
	List<GameObject> _visualize= new List<GameObject>();

	public int StopCount {
		get { return _stopCount; }
	}

	public List<RouteData> BuildRoute(out TrafficWaypoint wpStart, out TrafficWaypoint wpFinish) {
		_visited.Clear();
		_available.Clear();
		_route.Clear();
		foreach (GameObject go in _visualize) {
			DestroyImmediate(go);
		}
		_visualize.Clear();

		_stopCount= 0;

		int visitcount= 0;
		float dist= 0.0f;

		TrafficWaypoint wp= Begin;
		TrafficWaypoint laststop= null;
		wpStart= Begin;
		// Begin starts with a visit count of 1, so FindNextRoute ranks it as already visited.
		RouteData current= new RouteData(Begin, null, 1);
		_visited.Add(wp, current);
		_route.Add(current);

		SpawnVisualize(wp.transform);

		while(true) {
			RouteData found= FindNextRoute(wp);
			_route.Add(found);
			found.visitcount++;
			if (!_visited.ContainsKey(found.wp)) {
				_visited.Add(found.wp, found);
			}
			dist+= (wp.transform.position - found.wp.transform.position).magnitude;
			wp= found.wp;

			SpawnVisualize(wp.transform);

			if (wp.name.ToLower().IndexOf("busstop") >= 0) {	// found stop
				if (laststop != wp) {
					found.Stop= true;
					_stopCount++;
					visitcount= 0;
					laststop= wp;
				}
				else {	// passed again right after itself: no route stop this time
					// Reaching the same stop twice in a row swaps in a fresh entry, which has Stop
					// false and is not in _visited, so the repeat does not count as a second stop.
					_route[_route.Count - 1]= new RouteData(wp, null, found.visitcount);
				}
			}
			else {
				visitcount++;
				// Ends only after the distance is reached, at least one stop exists and more than
				// two plain waypoints have passed since the last stop. For example, dist 1005 with
				// visitcount 3 and one stop finishes when MaxDistance is 1000.
				if (MaxDistance >= 0.0f && dist >= MaxDistance && visitcount > 2 && _stopCount > 0) {
					wpFinish= wp;
					break;
				}
				// A negative MaxStops switches this limit off.
				if (MaxStops >= 0 && _stopCount >= MaxStops && visitcount > 2) {
					 wpFinish= wp;
					break;
				}
			}
		}

		for (int cc= 0; cc < _visualize.Count; cc++) {
			Renderer renderer= _visualize[cc].GetComponentInChildren<Renderer>();
			// Colour fraction is cc / count, so with 4 markers it is 0, 0.25, 0.5 and 0.75.
			renderer.material.color= Color.Lerp(VisStartColor, VisEndColor, cc / (float)_visualize.Count);
		}

		Debug.Log("BuildRoute: " + _stopCount + " stops");

		return _route;
	}

	/// <summary>
	/// Keeps the destinations with the lowest visitcount, treating unvisited ones as 0, and picks
	/// randomly among ties. For example, A visited 2, B unvisited and C visited 1 leaves only B.
	/// New RouteData is not stored here; BuildRoute adds it to _visited.
	/// </summary>
	RouteData FindNextRoute(TrafficWaypoint wp) {
		RouteData unvisited= null;
		int lowestCount= int.MaxValue;
		List<RouteData> lstSel= new List<RouteData>(4);

		foreach(TrafficWaypoint twp in wp.Destinations) {
			if (_visited.ContainsKey(twp)) {
				RouteData visited= _visited[twp];
				if (lowestCount > visited.visitcount) {
					lowestCount= visited.visitcount;
					lstSel.Clear();
					lstSel.Add(visited);
				}
				else if (lowestCount == visited.visitcount) {
					lstSel.Add(visited);
				}
			}
			else {
				lowestCount= 0;
				RouteData data= new RouteData(twp, null, 0);
				if (lstSel.Count > 0 && lstSel[0].visitcount > 0) {
					lstSel.Clear();
				}
				lstSel.Add(data);
			}
		}

		if (lstSel.Count > 1) {
			return lstSel[Random.Range(0, lstSel.Count)];
		}
		return lstSel[0];
	}

	void SpawnVisualize(Transform tf) {
		if (!ShowVisualize) {
			return;
		}
		GameObject vis= Instantiate(Visualize, tf.position, tf.rotation);
		_visualize.Add(vis);
	}

	public void Clear() {
		_visited.Clear();
		_available.Clear();
		_stopCount= 0;
		_route.Clear();
		foreach (GameObject go in _visualize) {
			DestroyImmediate(go);
		}
		_visualize.Clear();
	}
}
