/*
 * Tracks which bus stop area the bus is inside and reacts to waypoints. The game manager's begin
 * and end waypoints start or finish the route, and every waypoint is passed on to OnBusTrigger.
 */
using UnityEngine;

public class BusTrigger : MonoBehaviour {

	public BusInputManager Bus;

	void OnTriggerExit(Collider other) {
		BusStopTriggerArea bsta= other.GetComponent<BusStopTriggerArea>();
		// Only leaving the current stop clears it.
		if (bsta == Bus.BusStop) {
			Bus.BusStop= null;
		}
	}

	void OnTriggerEnter(Collider col) {
		BusStopTriggerArea bsta= col.GetComponent<BusStopTriggerArea>();
		if (bsta) {
			Bus.BusStop= bsta;
		}
		else {
			TrafficWaypoint wp= col.GetComponent<TrafficWaypoint>();
			if (wp) {
				BusGameManager gm= GameManager.Instance() as BusGameManager;
				if (wp == gm.BeginRoute) {
					Bus.StartBusRoute();
				}
				else if (wp == gm.EndRoute) {
					Bus.FinishBusRoute();
				}
				Bus.OnBusTrigger(col);
			}
		}
	}
}
