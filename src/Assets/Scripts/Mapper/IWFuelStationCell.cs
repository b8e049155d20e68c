/*
 * Fuel station cell that picks the left or right entry and exit arrow by comparing a direction
 * with RightTurnEntry; arrows are cleared whenever the cell is enabled.
 */
using UnityEngine; 


public class IWFuelStationCell : IWCell
{
	public IWDirection RightTurnEntry;

	public GameObject EnterRightArrow;
	public GameObject EnterLeftArrow;
	public GameObject ExitRightArrow;
	public GameObject ExitLeftArrow;

	public override void HideDirectionArrow ()
	{
		base.HideDirectionArrow ();
	}

	public override void ShowDirectionArrow (IWDirection cellentry, IWDirection cellexit)
	{
		base.ShowDirectionArrow (cellentry, cellexit);
	}

	public void ResetDirectionArrows ()
	{

		// Each arrow is optional and is skipped when unassigned.
		if (EnterRightArrow) {
			EnterRightArrow.SetActive (false);
		}
		if (EnterLeftArrow) {
			EnterLeftArrow.SetActive (false);
		}
		if (ExitRightArrow) {
			ExitRightArrow.SetActive (false);
		}
		if (ExitLeftArrow) {
			ExitLeftArrow.SetActive (false);
		}
	}

	public void ShowFuelEntryDirection (IWDirection entry)
	{
		// Entering from RightTurnEntry shows the right-turn arrow; any other direction shows the
		// left one.
		if (RightTurnEntry == entry) {
			if (EnterRightArrow) {
				EnterRightArrow.SetActive (true);
			}
		} else {
			if (EnterLeftArrow) {
				EnterLeftArrow.SetActive (true);
			}
		}
	}

	public void ShowFuelExitDirection (IWDirection exit)
	{
		// The exit mapping is reversed: leaving through RightTurnEntry shows the left exit arrow,
		// any other direction shows the right one.
		if (RightTurnEntry == exit) {
			if (ExitLeftArrow) {
				ExitLeftArrow.SetActive (true);
			}
		} else {
			if (ExitRightArrow) {
				ExitRightArrow.SetActive (true);
			}
		}
	}

	void OnEnable ()
	{
		// Arrows are only switched on by the show methods, so resetting here clears those left
		// from an earlier use.
		ResetDirectionArrows ();
	}
}
