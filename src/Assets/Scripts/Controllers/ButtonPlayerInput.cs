/*
 * Turns four on-screen buttons into vehicle inputs. Press events only set flags. Update ramps the
 * steering, throttle and brake values toward their targets each frame, and GetInput hands out the
 * current values with handbrake always zero. Show(true) clears all values and flags so the
 * controls start neutral.
 */
using UnityEngine;

public class ButtonPlayerInput : PlayerInput {
	public GameObject SteerLeftObject;
	public GameObject SteerRightObject;
	public GameObject AccelObject;
	public GameObject BrakeObject;

	protected float _steerValue;
	protected float _accelValue;
	protected float _brakeValue;

	protected bool _steerLeftActive;
	protected bool _steerRightActive;
	protected bool _accelActive;
	protected bool _brakeActive;

	protected override void Start() {
		base.Start();
		
		// onPress reports true on press and false on release, which drives the active flags.
		UIEventListener.Get(SteerLeftObject).onPress+= OnSteerLeftPress;
		UIEventListener.Get(SteerRightObject).onPress+= OnSteerRightPress;
		UIEventListener.Get(AccelObject).onPress+= OnAccelPress;
		UIEventListener.Get(BrakeObject).onPress+= OnBrakePress;
	}

	public override void GetInput(out float throttleInput, out float brakeInput, out float steerInput, out float handbrakeInput) {
		throttleInput= 0.0f;
		steerInput= 0.0f;
		brakeInput= 0.0f;
		handbrakeInput= 0.0f;

		brakeInput+= _brakeValue;
		steerInput+= _steerValue;
		throttleInput+= _accelValue;
	}

	protected override void Update() {
		base.Update();

		// Left wins when both steering buttons are held.
		if (_steerLeftActive) {
			_steerValue= Mathf.MoveTowards(_steerValue, -1.0f, Time.deltaTime * _local.SSensitivity);
		}
		else if (_steerRightActive) {
			_steerValue= Mathf.MoveTowards(_steerValue, 1.0f, Time.deltaTime * _local.SSensitivity);
		}
		else {
 			// Released steering recentres at twice the steering rate.
 			_steerValue= Mathf.MoveTowards(_steerValue, 0.0f, Time.deltaTime * 2.0f * _local.SSensitivity);
		}
		if (_accelActive == false) {
 			// Throttle falls to zero in 0.25 s after release and reaches full in 0.5 s while held.
 			_accelValue= Mathf.MoveTowards(_accelValue, 0.0f, Time.deltaTime * 4.0f);
		} 
		else {
 			_accelValue= Mathf.MoveTowards(_accelValue, 1.0f, Time.deltaTime * 2.0f);
		}
		if (_brakeActive == false) {
 			_brakeValue= Mathf.MoveTowards(_brakeValue, 0.0f, Time.deltaTime * 4.0f);
		} 
		else {
 			// Brake rises more slowly, taking 0.8 s to reach full.
 			_brakeValue= Mathf.MoveTowards(_brakeValue, 1.0f, Time.deltaTime * 1.25f);
		}
	}

	void OnSteerLeftPress(GameObject go, bool state) {
		_steerLeftActive= state;
	}

	void OnSteerRightPress(GameObject go, bool state) {
		_steerRightActive= state;
	}

	void OnAccelPress(GameObject go, bool state) {
		_accelActive= state;
	}

	void OnBrakePress(GameObject go, bool state) {
		_brakeActive= state;
	}

	public override void Initialize() {
		// Button widgets are registered with UIHelper before the base initialisation runs.
		UIHelper.Instance.AddWidget(SteerLeftObject.GetComponent<UIWidget>(), true);
		UIHelper.Instance.AddWidget(SteerRightObject.GetComponent<UIWidget>(), true);
		UIHelper.Instance.AddWidget(AccelObject.GetComponent<UIWidget>(), true);
		UIHelper.Instance.AddWidget(BrakeObject.GetComponent<UIWidget>(), true);
		base.Initialize();
	}

	public override void Show(bool show) {
		base.Show(show);
		if (show) {		// reset state
			_accelValue= 0.0f;
			_accelActive= false;

			_brakeValue= 0.0f;
			_brakeActive= false;

			_steerLeftActive= false;
			_steerRightActive= false;
			_steerValue= 0.0f;
		}
	}
}
