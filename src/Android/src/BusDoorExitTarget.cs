using UnityEngine;

public class BusDoorExitTarget : NPCMovementTarget {
    public BusInputManager Bus;

    public override NPCMovementTarget GetNextTarget(NPCMovement npc)
    {
        if(Bus.BusStop == null)
        {
            return null;
        }

        // remove the npc and send them to the waitBusStop when they are done
        Bus.RemovePassenger(npc);

        BusStopTriggerArea waitStop = Bus.BusStop;

        waitStop.AddPassenger(npc);

        NPCMovementTarget ret = waitStop.GetFreeWaitTarget();

        return ret;
    }
}
