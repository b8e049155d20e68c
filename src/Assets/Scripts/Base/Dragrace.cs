/*
 * Times how long the vehicle takes to accelerate from a standstill to TargetSpeed (km/h) and
 * stores the result in AccelerationTime.
 */
using UnityEngine;

public class Dragrace : MonoBehaviour
{
	#region INTERFACE

	[SerializeField]
	public float TargetSpeed = 100.0f;

	public float AccelerationTime;

	#endregion

	#region MEMBERS

	/// <summary>
	/// Time the run started; 0 means no run is being timed.
	/// </summary>
	float _start;

	Drivetrain _drive;

	bool _stationary;

	#endregion

	#region CACHE BEHAVIOURS

	void Start ()
	{
		_drive = GetComponent<Drivetrain> ();
	}

	#endregion

	void Update ()
	{
		_stationary = Mathf.RoundToInt (_drive.velo) == 0;
		if (_start == 0) {
			// A run starts only when speed is at least 0.25 yet still rounds to 0, with throttle
			// above 0.1.
			if (_drive.velo >= 0.25 && _stationary && _drive.throttle > .1) {
				_start = Time.time;
			}
		} else if (_drive.velo * 3.6f >= TargetSpeed) {
			AccelerationTime = Time.time - _start;
			_start = 0;	//reset!
		}
	}
}
