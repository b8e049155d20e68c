/*
 * Hatch step for truck passengers: on arrival it can snap the NPC to this transform and reparent
 * it, then starts the climb toward the base next target and registers the passenger with Bus.
 */
using UnityEngine;

public class TruckHatchTarget : NPCMovementTarget
{
	public BusInputManager Bus;

	public override NPCMovementTarget GetNextTarget(NPCMovement npc)
	{
		return null;
	}


	public override void Begin(NPCMovement npc)
	{
		base.Begin(npc);
	}

	public override void Finish(NPCMovement npc)
	{
		// Pose is copied first, and the parent change keeps that world pose.
		if (ChangeParent)
		{
			npc.transform.position = transform.position;
			npc.transform.rotation = transform.rotation;
			
			npc.transform.parent = Parent;
		}

		(npc as NPCBusMovement).StartClimbAnimation(true, base.GetNextTarget(npc));        
		Bus.AddPassenger(npc);
	}
}
