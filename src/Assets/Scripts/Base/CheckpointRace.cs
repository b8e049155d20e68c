/*
 * Runs a timed checkpoint race. Start deactivates every checkpoint, Initialize turns on the first,
 * and each Checkpoint call moves on to the next. Time limits add to a shared end time that Update
 * shows in TimeLabel.
 */
using UnityEngine;

public class CheckpointRace : MonoBehaviour
{
	public Transform Spawn;
	public Checkpoint[] Checkpoints;

	private Checkpoint _active;
	private int _idx;
	private float _startTime;
	private float _endTime;

	private BusGameManager _bgm; 

	void Start ()
	{
		foreach (Checkpoint cp in Checkpoints) {
			cp.Initialize (this);
			cp.Deactivate ();
		}
	}

	public void Initialize (BusGameManager bgm)
	{
		ActivateCheckpoint (Checkpoints [0]);
		// This reset comes after the first activation, so the first checkpoint's limit never
		// counts. The clock starts only when that checkpoint is reached.
		_endTime = 0;
		_idx = 0;
		_bgm = bgm; 
		_bgm.TimeLabel.gameObject.SetActive (true);
	}

	void Update ()
	{
		if (_endTime > 0) {
			float remainingTime = _endTime - Time.time;
			if (remainingTime > 5) {
				_bgm.TimeLabel.color = Color.white;
			} else if (remainingTime > 0) {
				_bgm.TimeLabel.color = Color.red;
			}
			_bgm.TimeLabel.text = System.Math.Round (remainingTime, 1).ToString ("N1");
		}
	}

	void ActivateCheckpoint (Checkpoint cp)
	{
		if (cp.TimeLimit > 0) {
			_endTime += cp.TimeLimit;
			//move the reward points of the previous checkpoint
			if (_active) {
				// A checkpoint's Reward is paid when the next timed checkpoint turns on.
				PTSInputManager pim = _bgm.LocalVehicle.GetComponent<PTSInputManager> ();
				pim.UpdateScore (_active.Reward);
			}
		}
		_active = cp;
		_active.Activate ();
	}

	public void Checkpoint (Checkpoint cp)
	{
		cp.Deactivate ();
		if (_idx == 0) {
			_startTime = Time.time;
			_endTime = Time.time;
		}
		_idx++;
		if (_idx < Checkpoints.Length) {
			ActivateCheckpoint (Checkpoints [_idx]);
		} else {//Done complete race
			if (_idx != 1) {
				Update ();	//reach the last checkpoint in full circle race
			}
			// Finishing with time left scores 3 plus 2 per rounded second. For example, 4.6 s left
			// gives 3 + 5 × 2 = 13.
			bool asTime = _endTime - Time.time >= 0;
			if (asTime) {
				PTSInputManager pim = _bgm.LocalVehicle.GetComponent<PTSInputManager> ();
				//award 2 points per second left in timer 
				pim.UpdateScore (3 + Mathf.RoundToInt (_endTime - Time.time) * 2 + (_idx == 1 ? cp.Reward : 0));
			}
			_bgm.OnMissionCompleted (asTime);
			// A zero end time stops Update from changing the label.
			_endTime = 0;
			Debug.Log ("Finish! [" + (Time.time - _startTime) + "]");
		}
	}
}
