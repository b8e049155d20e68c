/*
 * Bus terminal cell whose four turn arrows are all hidden whenever it is enabled.
 */
using UnityEngine;

public class IWBusTerminal : IWCell
{
	public GameObject EnterTurnRight;
	public GameObject EnterTurnLeft;
	public GameObject ExitTurnRight;
	public GameObject ExitTurnLeft;

	public void ResetDirectionArrows ()
	{
		// All four arrow objects must be assigned, since they are used without null checks.
		EnterTurnLeft.SetActive (false);
		EnterTurnRight.SetActive (false);
		ExitTurnLeft.SetActive (false);
		ExitTurnRight.SetActive (false);
	}

	void OnEnable ()
	{
		ResetDirectionArrows ();
	}
}
