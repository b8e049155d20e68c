/*
 * Plain holder pairing an IWDirection with a TrafficWaypoint.
 */
using UnityEngine;

public class IWRoadData
{
	public IWDirection	direction;
	public TrafficWaypoint	waypoint;
}
