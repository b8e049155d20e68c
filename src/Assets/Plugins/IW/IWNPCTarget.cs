using UnityEngine;

// A sidewalk spot of a streamed cell that walkers go between; a walker doesn't turn back where it came from.
public class IWNPCTarget : NPCMovementTarget
{
	[HideInInspector] public int Id;
	[HideInInspector] public bool Used;

	Transform _transf;

	public Transform Transf { get { return _transf != null ? _transf : (_transf = transform); } }

	public override NPCMovementTarget GetNextTarget(NPCMovement npc)
	{
		IWNPCMovement walker = npc as IWNPCMovement;
		if (walker != null && NextTargets.Length > 1)
		{
			NPCMovementTarget next;
			do
				next = base.GetNextTarget(npc);
			while (next == walker.PrevTarget);
			walker.PrevTarget = this;
			return next;
		}
		if (walker != null)
			walker.PrevTarget = this;
		return base.GetNextTarget(npc);
	}
}
