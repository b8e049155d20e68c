/*
 * Movement waypoint whose successor is chosen by the linked taxi; it also clears ChangeParent
 * after finishing.
 */
using UnityEngine;

public class TaxiLeaveTarget : NPCMovementTarget
{
	public TaxiInputManager Taxi;

	public override NPCMovementTarget GetNextTarget(NPCMovement npc)
	{
		return Taxi.FindNextLeaveTarget(this, npc);
	}

	public override void Finish(NPCMovement npc)
	{
		base.Finish(npc);
		ChangeParent = false;
	}
}
