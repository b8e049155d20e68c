/*
 * Plain holder pairing a bus stop waypoint and its trigger area with a waypoint path.
 */
using System.Collections.Generic;
using UnityEngine;

public class BusRouteData {
	public TrafficWaypoint BusStopWaypoint;
	public BusStopTriggerArea BusStopTrigger;
	public List<TrafficWaypoint> Path;

	public BusRouteData(TrafficWaypoint wp, BusStopTriggerArea bsta, List<TrafficWaypoint> path) {
		BusStopTrigger= bsta;
		BusStopWaypoint= wp;
		Path= path;
	}
}
