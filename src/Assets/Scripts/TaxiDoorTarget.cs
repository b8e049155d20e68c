/*
 * Ends an NPC's walk at a taxi door, seating it and adding it as a passenger.
 */
using UnityEngine;

public class TaxiDoorTarget: BusPathFinderTarget
{
	public override NPCMovementTarget GetNextTarget(NPCMovement npc)
	{
		// Null marks this door as the path's last target.
		return null;
	}
	
	public override void Finish(NPCMovement npc)
	{
		if(ChangeParent)
		{
			npc.transform.position = transform.position;
			npc.transform.rotation = transform.rotation;
			npc.transform.parent = Parent;
			npc.GetComponent<NPCCharacterLookAt>().LookAtTarget = null;
			(npc as NPCTaxiMovement).StartSitCarAnimation(true);
			Bus.AddPassenger(npc);
		}
	}
}
