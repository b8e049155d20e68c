// Stand-in for UnityCar (asset-store vehicle physics), written from the game's calls only; not the
// package's code. Each physics step a car takes its controller's input and moves its body by a simple
// model: the engine turns only with ignition, the gear's ratio sets the pull and the top speed, brakes
// and rolling friction slow it, the front axle's angle turns it. The engine idles from the start. An
// automatic box shifts by rpm and, with autoReverse, brake held for a second at a standstill drives backwards.
using UnityEngine;

public abstract class CarController : MonoBehaviour
{
    public Drivetrain drivetrain;
    public float throttleInput, brakeInput, steerInput, handbrakeInput, clutchInput;
    public float steering;
    public float throttleTime = 0.1f;
    protected bool _stopped;

    Axles _axles;
    Rigidbody _body;

    protected virtual void Start()
    {
        drivetrain = GetComponent<Drivetrain>();
        _axles = GetComponent<Axles>();
        _body = GetComponent<Rigidbody>();
    }

    protected virtual void Update() { }

    protected virtual void FixedUpdate()
    {
        bool startEngine;
        int targetGear;
        GetInput(out throttleInput, out brakeInput, out steerInput, out handbrakeInput, out clutchInput, out startEngine, out targetGear);
        if (drivetrain == null || !drivetrain.enabled) return;
        if (startEngine) drivetrain.StartEngine();
        if (targetGear != drivetrain.gear) drivetrain.Shift(targetGear);

        float dt = Time.fixedDeltaTime;
        float maxAngle = _axles != null ? _axles.frontAxle.maxSteeringAngle : 30f;
        steering = Mathf.MoveTowards(steering, steerInput, dt * 2f);
        float brakeDecel = _axles != null ? (_axles.frontAxle.brakeFrictionTorque + _axles.rearAxle.brakeFrictionTorque) / 500f : 6f;
        drivetrain.Step(throttleInput, brakeInput, handbrakeInput, brakeDecel, dt);

        if (_body != null && _body.isKinematic)
        {
            drivetrain.Stop();
            return;
        }
        float speed = drivetrain.Speed;
        transform.Rotate(0f, speed * dt * Mathf.Tan(steering * maxAngle * Mathf.Deg2Rad) / 6f * Mathf.Rad2Deg, 0f);
        transform.position += transform.forward * speed * dt;
        if (_body != null) _body.velocity = transform.forward * speed;
    }

    protected abstract void GetInput(out float throttleInput, out float brakeInput, out float steerInput, out float handbrakeInput, out float clutchInput, out bool startEngineInput, out int targetGear);
}

public class Drivetrain : MonoBehaviour
{
    public float[] gearRatios = { -4.5f, 0f, 4.5f, 2.8f, 1.8f, 1.2f, 0.9f };
    public int firstReverse = 0, neutral = 1, first = 2;
    public int gear = 1;
    public float minRPM = 800f, maxRPM = 2400f, rpm;
    public float throttle, velo;
    public float engineFrictionFactor = 0.25f, shiftTime = 0.5f, powerMultiplier = 1f;
    public bool ignition = true, shifter, autoReverse, automatic = true;
    public bool grindGears, burnClutch;

    float _speed, _shifting, _braked;

    public float FakeVeloKmh { get { return velo * 3.6f; } }

    /// <summary>Signed speed along the body's forward, m/s.</summary>
    public float Speed { get { return _speed; } }

    /// <summary>The engine idles from the start.</summary>
    void Awake()
    {
        StartEngine();
    }

    /// <summary>A held (kinematic) body doesn't roll.</summary>
    internal void Stop()
    {
        _speed = 0f;
        velo = 0f;
    }

    public void StartEngine()
    {
        if (ignition) rpm = minRPM;
    }

    public void Shift(int g)
    {
        g = Mathf.Clamp(g, 0, gearRatios.Length - 1);
        if (g == gear) return;
        gear = g;
        _shifting = shiftTime;
    }

    internal void Step(float throttleIn, float brake, float handbrake, float brakeDecel, float dt)
    {
        throttle = Mathf.Clamp01(throttleIn);
        bool running = ignition && rpm >= minRPM;
        _braked = velo < 0.5f && brake > 0f && throttle == 0f ? _braked + dt : 0f;
        if (!shifter && autoReverse && velo < 0.5f)
        {
            if (_braked > 1f && gear != firstReverse) Shift(firstReverse);
            else if (throttle > 0f && gear == firstReverse) Shift(first);
        }
        if (autoReverse && !shifter && gear == firstReverse)
        {
            float t = throttle; throttle = brake; brake = t;
        }

        float ratio = gearRatios[gear];
        float top = ratio == 0f ? 0f : maxRPM / (Mathf.Abs(ratio) * 60f);
        _shifting = Mathf.Max(0f, _shifting - dt);
        if (running && ratio != 0f && _shifting == 0f && Mathf.Abs(_speed) < top)
            _speed += Mathf.Sign(ratio) * throttle * powerMultiplier * Mathf.Abs(ratio) * dt;
        float slow = (Mathf.Max(brake, handbrake) * brakeDecel + 0.3f) * dt;
        _speed = Mathf.Abs(_speed) <= slow ? 0f : _speed - Mathf.Sign(_speed) * slow;
        velo = Mathf.Abs(_speed);

        rpm = !ignition ? Mathf.Max(0f, rpm - minRPM * engineFrictionFactor * dt * 4f)
            : running ? Mathf.Min(maxRPM, minRPM + velo * Mathf.Abs(ratio) * 60f) : rpm;
        if (running && automatic && !shifter && gear >= first && _shifting == 0f)
        {
            if (rpm > maxRPM * 0.9f && gear < gearRatios.Length - 1) Shift(gear + 1);
            else if (rpm < maxRPM * 0.45f && gear > first) Shift(gear - 1);
        }
        burnClutch = running && gear > first + 1 && velo < 2f && throttle > 0.5f;
        grindGears = false;
    }
}

public class Axle
{
    public float maxSteeringAngle = 35f;
    public float brakeFrictionTorque = 1500f;
}

public class Axles : MonoBehaviour
{
    public Axle frontAxle = new Axle();
    public Axle rearAxle = new Axle();
    public Wheel[] allWheels = new Wheel[0];
}

public class Wheel : MonoBehaviour
{
    public float lateralSlip, suspensionRate = 1f, gripSlip, gripVelo;
}

public class CarDynamics : MonoBehaviour
{
    public Transform centerOfMass;

    /// <summary>The cars read their axles' brake torque each step, so there is nothing to recompute.</summary>
    public void SetBrakes() { }
}

public class SoundController : MonoBehaviour { }
