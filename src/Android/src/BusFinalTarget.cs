/*
 * When an NPC finishes at this target, its CharacterController is disabled if it has one, its hand
 * IK transforms are taken from this target, and its animator's Sit flag is set to Sit.
 */
using UnityEngine;

public class BusFinalTarget : NPCMovementTarget
{
    public BusInputManager Bus;

    public Transform RightHandIK;
    public Transform LeftHandIK;
    public bool Sit;

	public override void Finish(NPCMovement npc)
	{
		base.Finish(npc);
		
		CharacterController cc = npc.GetComponent<CharacterController>();
        if(cc)
        {
            cc.enabled = false;
        }

        npc.LeftHandIK = LeftHandIK;
        npc.RightHandIK = RightHandIK;
        npc.SetAnimatorVariable("Sit", Sit);
    }
}
