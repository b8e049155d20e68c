/*
 * Marks one gate of a race: the owning CheckpointRace is attached through Initialize and toggles
 * the gate with Activate and Deactivate.
 */
using UnityEngine;

public class Checkpoint : MonoBehaviour
{
	public int Reward = 1;
	public float TimeLimit;

	private CheckpointRace _race;
	private bool _active;

	/// <summary>
	/// Must be called before an active checkpoint is entered, because the trigger handler calls
	/// into the stored race.
	/// </summary>
	public void Initialize (CheckpointRace race)
	{
		_race = race;
	}

	public void Deactivate ()
	{
		gameObject.SetActive (false);
		_active = false;
	}

	public void Activate ()
	{
		gameObject.SetActive (true);
		_active = true;
	}

	void OnTriggerEnter (Collider other)
	{
		// Entries while the checkpoint is inactive are ignored, so only the current gate reports
		// progress to the race.
		if (_active) {
			_race.Checkpoint (this);
		}
	}
}
