using UnityEngine;

/// <summary>
/// Input for school bus (new doors) in IW.
/// </summary>
public class SchoolBusInput : BusInputManager
{
	public Animator StopSignAnim;

	protected override void ActivateDoorsAnimation(bool open, int door = -1)
	{
		base.ActivateDoorsAnimation(open, door);
		// The stop sign animator follows the same open state passed to the base class.
		StopSignAnim.SetBool("OpenDoors", open);
	}
}
