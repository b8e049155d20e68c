/*
 * Movement target whose next target comes from the bus's FindPassengerTarget.
 */
using UnityEngine;

public class BusPathFinderTarget : NPCMovementTarget {
	public BusInputManager Bus;

	public override NPCMovementTarget GetNextTarget(NPCMovement npc) {
		return Bus.FindPassengerTarget(this, npc);
	}
}
