using UnityEngine;

// A walker of the streamed city: it remembers where it came from and animates only while seen.
public class IWNPCMovement : NPCMovement
{
	[HideInInspector] public NPCMovementTarget PrevTarget;

	public void SetVisible(bool visible)
	{
		if (Animator != null)
			Animator.enabled = visible;
	}
}
