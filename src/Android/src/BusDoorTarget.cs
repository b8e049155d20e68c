using UnityEngine;

public class BusDoorTarget : BusPathFinderTarget {
	public override void Finish(NPCMovement npc)
	{
		base.Finish(npc);
		
		// add npc to internal bus state management
        Bus.AddPassenger(npc);
    }
}
