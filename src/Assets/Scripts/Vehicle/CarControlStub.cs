/*
 * Plain holder for steering, gear, throttle and brake inputs and their limits.
 */
using UnityEngine;

public class CarControlStub
{
    public float steerInput;
    public int gearInput;
    public float motorInput;
    public float brakeInput;
    public float brakeMax;
    public float steerMax;
}
