/*
 * Turns two on-screen sliders into vehicle input. GetInput maps the steering and accelerator
 * positions to values from -1 to 1, and Update eases each slider back to centre while its press
 * handler reports that it is not held.
 */
using UnityEngine;

public class AxisPlayerInput : PlayerInput
{        
    protected override void Start()
    {
        base.Start();

        UIEventListener.Get(SteerObject).onPress += OnSteerPress;
        UIEventListener.Get(AccelObject).onPress += OnAccelPress;
    }

	public override void GetInput(out float throttleInput, out float brakeInput, out float steerInput, out float handbrakeInput)
	{		
        throttleInput = 0.0f;
        steerInput = 0.0f;
        brakeInput = 0.0f;
        handbrakeInput = 0.0f;

        // Maps a slider value from 0..1 to -1..1; for example, 0.75 gives 0.5 and 0.5 gives 0.
        float steer = Mathf.Lerp(-1.0f, 1.0f, Steering.value);
        float accel = Mathf.Lerp(-1.0f, 1.0f, Accelerator.value);
        
        // A dead zone of 0.1 zeroes small offsets, so a slider at 0.53 (0.06) gives no input.
        if(Mathf.Abs(steer) < 0.1f) steer = 0.0f;
        if(Mathf.Abs(accel) < 0.1f) accel = 0.0f;

        throttleInput += accel;

        // Below centre, the magnitude also goes to brake while throttle keeps the negative value;
        // for example, accel -0.4 gives throttle -0.4 and brake 0.4.
        if(accel < 0.0f)
        {
            brakeInput += -accel;
        }

        steerInput += steer;
    }

    protected override void Update()
    {        
        base.Update();

        if(!_steeringActive)
        {
            // Steering returns to 0.5 at 2 units per second, so from 1.0 it takes 0.25 seconds.
            // The accelerator returns twice as fast.
            Steering.value = Mathf.MoveTowards(Steering.value, 0.5f, Time.deltaTime * 2.0f);
        }

        if(!_accelActive)
        {
            Accelerator.value = Mathf.MoveTowards(Accelerator.value, 0.5f, Time.deltaTime * 4.0f);
        }
    }

    public override void Initialize()
    {
        UIHelper.Instance.AddWidget(SteerObject.GetComponent<UIWidget>(), false);
        UIHelper.Instance.AddWidget(AccelObject.GetComponent<UIWidget>(), false);

        base.Initialize();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
    }

    void OnSteerPress(GameObject go, bool state)
    {        
        _steeringActive = state;
    }

    void OnAccelPress(GameObject go, bool state)
    {
        _accelActive = state;
    }

    public UISlider Steering;
    public UISlider Accelerator;

    public GameObject SteerObject;
    public GameObject AccelObject;

    protected bool _steeringActive = false;
    protected bool _accelActive = false;

}
