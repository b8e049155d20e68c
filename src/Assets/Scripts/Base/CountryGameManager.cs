/*
 * Specialises the bus game manager by shortening the camera's far clip plane on low quality and by
 * doubling positive score changes.
 */
using UnityEngine;

public class CountryGameManager : BusGameManager
{
	public CountryGameManager ()
	{
	}

	protected override void Start ()
	{
		base.Start ();
		// The base Start runs first, so the far clip set here replaces any value it set.
		if (_local.GameQuality == PTSQuality.eLow) {
			MainCamera.farClipPlane = GetLowQualityCameraFarClip ();
		}
	}

	protected override void SpawnLocalVehicle (int vehicleID)
	{
		base.SpawnLocalVehicle (vehicleID);
	}

	protected override float GetLowQualityCameraFarClip ()
	{
		return 175;
	}

	/// <summary>
	/// Gains are doubled and losses pass through unchanged, e.g. +5 returns 10 while -3 returns -3.
	/// </summary>
	public override int ChangeScore (int change)
	{
		if (change > 0) {
			return change + change;
		}
		return change;
	}
}
