/*
 * Path waypoint that continues only when exactly one next target exists and otherwise returns
 * null.
 */
using UnityEngine;

public class TaxiPathTarget : NPCMovementTarget
{
	public override NPCMovementTarget GetNextTarget(NPCMovement npc)
	{
		if (NextTargets.Length == 1)
			return NextTargets[0];
		else
			return null;
	}
}
