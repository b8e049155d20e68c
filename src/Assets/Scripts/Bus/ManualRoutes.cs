using System;
using UnityEngine;

// The bus routes placed in a level: each from its start waypoint through its stops to its end.
public class ManualRoutes : MonoBehaviour
{
	public ManualBusRoute[] Routes = new ManualBusRoute[0];
}

[Serializable]
public class ManualBusRoute
{
	public TrafficWaypoint Start;
	public ManualBusStop[] Stops = new ManualBusStop[0];
	public TrafficWaypoint End;
}

// A stop of a placed route and the waypoint where the bus stands in it.
[Serializable]
public class ManualBusStop
{
	public BusStopTriggerArea Stop;
	public TrafficWaypoint Waypoint;
}
