/*
 * Holds two waypoint sets, named notify and check, and a link to the paired crossing on the
 * opposite side.
 */
using UnityEngine;

public class PedestrianCrossing : MonoBehaviour
{
	public TrafficWaypoint[] NotifyWaypoints;

	public TrafficWaypoint[] CheckWaypoints;

	public PedestrianCrossing OtherSide;

	private void Start()
	{
	}

	private void OnTriggerEnter(Collider col)
	{
	}

	private void OnTriggerStay(Collider col)
	{
	}

	private void OnTriggerExit(Collider col)
	{
	}
}
