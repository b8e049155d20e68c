/*
 * Final step for leaving the truck: on arrival it can snap and reparent the NPC, then starts the
 * jump animation toward the base class's next target.
 */
using UnityEngine;

public class TruckJumpOffTarget : NPCMovementTarget
{	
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
		if (ChangeParent)
		{
			npc.transform.position = transform.position;
			npc.transform.rotation = transform.rotation;
			
			npc.transform.parent = Parent;
		}

		(npc as NPCBusMovement).StartJumpAnimation(true, base.GetNextTarget(npc));        
	}
}
