/*
 * Vehicle input where steering comes from device tilt, and throttle and brake come from two
 * on-screen press buttons. Presses only set flags; Update ramps the values each frame, and
 * GetInput reports them.
 */
using UnityEngine;

public class TiltPlayerInput : PlayerInput
{
	public GameObject AccelObject;
    public GameObject BrakeObject;

    protected float _accelValue;
    protected float _brakeValue;

    protected int _steerIdx;
    protected bool _accelActive;
    protected bool _brakeActive;
    protected float[] _steerVals = new float[10];

	// Use this for initialization
	protected override void Start ()
    {
        base.Start();

        UIEventListener.Get(AccelObject).onPress += OnAccelPress;
        UIEventListener.Get(BrakeObject).onPress += OnBrakePress;
	}

	public override void GetInput(out float throttleInput, out float brakeInput, out float steerInput, out float handbrakeInput)
	{
        throttleInput = 0f;
        steerInput = 0f;
        brakeInput = 0f;
        handbrakeInput = 0f;

        // Handbrake stays 0; throttle and brake are the ramped button values.
        brakeInput += _brakeValue;
        throttleInput += _accelValue;

        // Tilt x is scaled by sensitivity and doubled, then clamped. With sensitivity 1, a tilt of
        // 0.3 steers 0.6, and a tilt of 0.6 saturates at 1.
        steerInput += Mathf.Clamp(_local.SSensitivity * Input.acceleration.x*2f, -1f, 1f);
	}

    protected override void Update()
    {
    	base.Update();

        // Released buttons fall at 4 per second (0.25 s to zero). Held accel rises at 2 per second
        // (0.5 s), and held brake at 1.25 per second (0.8 s).
        if (!_accelActive)
            _accelValue = Mathf.MoveTowards(_accelValue, 0f, Time.deltaTime*4f);
        else
            _accelValue = Mathf.MoveTowards(_accelValue, 1f, Time.deltaTime*2f);

        if (!_brakeActive)
            _brakeValue = Mathf.MoveTowards(_brakeValue, 0f, Time.deltaTime*4f);
        else
            _brakeValue = Mathf.MoveTowards(_brakeValue, 1f, Time.deltaTime*1.25f);
    }

    private void OnAccelPress(GameObject go, bool state)
    {
        _accelActive = state;
    }

    private void OnBrakePress(GameObject go, bool state)
    {
        _brakeActive = state;
    }

    public override void Initialize()
    {
    	base.Initialize();
    	UIHelper.Instance.AddWidget(AccelObject.GetComponent<UIWidget>(), true);
    	UIHelper.Instance.AddWidget(BrakeObject.GetComponent<UIWidget>(), true);
    }

	public override void Show(bool show)
	{
		base.Show(show);
		// Clears held state on showing, so a press from before hiding cannot carry over.
		if(show)
		{
           _accelActive = false;
           _accelValue = 0f;
           _brakeActive = false;
           _brakeValue = 0f;
		}
	}
}
