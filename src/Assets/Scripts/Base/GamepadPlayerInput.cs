/*
 * Reads gamepad axes and buttons into driving inputs and forwards button presses to the callbacks
 * bound through the base class.
 */
using UnityEngine;

public class GamepadPlayerInput : PlayerInput
{
	/// <summary>
	/// Each flag latches once its axis first leaves the ±0.1 deadzone; until then the mapped output
	/// stays 0, since a resting axis value of 0 would otherwise map to 0.5.
	/// </summary>
	private bool _brake;
	private bool _throttle;

	public GamepadPlayerInput ()
	{
	}

	public override void GetInput (out float throttleInput, out float brakeInput, out float steerInput, out float handbrakeInput)
	{
		throttleInput = brakeInput = steerInput = handbrakeInput = 0;

		float in_accel = Input.GetAxisRaw ("ThrottleAxis");
		if (Mathf.Abs (in_accel) > 0.1f) {
			_throttle = true;
		}
		// Shifts the raw axis from -1..1 to 0..2 so that halving maps it to 0..1, e.g. -1 gives 0,
		// 0 gives 0.5 and 1 gives 1.
		in_accel++;
		if (_throttle) {
			throttleInput = Mathf.Lerp (0f, 1f, in_accel / 2f);
		}

		float in_brake = Input.GetAxisRaw ("BrakeAxis");
		if (Mathf.Abs (in_brake) > 0.1f) {
			_brake = true;
		}
		in_brake++;
		if (_brake) {
			brakeInput = Mathf.Lerp (0f, 1f, in_brake / 2f);
		}

		steerInput += Input.GetAxisRaw ("SteeringAxis");
		// Steering values smaller than 0.2 in magnitude are treated as centred.
		if (Mathf.Abs (steerInput) < 0.2f) {
			steerInput = 0;
		}
	}

	public override void BindCallbacks (SSTools.CallbackArg doorsAction, SSTools.Callback dirleft, SSTools.Callback dirright, SSTools.CallbackArg horn, SSTools.CallbackArg engine)
	{
		base.BindCallbacks (doorsAction, dirleft, dirright, horn, engine);
	}

	protected override void Update ()
	{
		base.Update ();

		if (Input.GetButtonDown ("DirLeft")) {
			_DirLeftAction ();
		}
		if (Input.GetButtonDown ("DirRight")) {
			_DirRightAction ();
		}
		if (Input.GetButtonDown ("Doors")) {
			// The doors callback receives -1 from the gamepad.
			_doorsAction (-1);
		}
		if (Input.GetButtonDown ("Horn")) {
			_HornAction (true);
		}
		if (Input.GetButtonUp ("Horn")) {
			_HornAction (false);
		}
	}
}
