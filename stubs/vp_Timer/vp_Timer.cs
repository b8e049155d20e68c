// Stand-in for the UFPS vp_Timer plug-in (1.x form, a MonoBehaviour): In() schedules a callback after a
// delay in game time, repeated `iterations` times at `interval`, on the frame loop; Cancel() stops it.
// Written from the game's calls; not the plug-in's code.
using UnityEngine;

public class vp_Timer : MonoBehaviour
{
    public delegate void Callback();
    public delegate void ArgCallback(object arg);

    Callback _callback;
    float _due;
    float _interval;
    int _left;

    public static vp_Timer In(float delay, Callback callback, int iterations = 1, float interval = 0f)
    {
        vp_Timer t = new GameObject("vp_Timer").AddComponent<vp_Timer>();
        t._callback = callback;
        t._due = Time.time + delay;
        t._left = Mathf.Max(1, iterations);
        t._interval = interval;
        return t;
    }

    public static vp_Timer In(float delay, ArgCallback callback, object arg, int iterations = 1, float interval = 0f)
    {
        return In(delay, () => callback(arg), iterations, interval);
    }

    void Update()
    {
        while (!destroyed && Time.time >= _due)
        {
            _due += _interval;
            if (--_left <= 0) Cancel();
            _callback();
        }
    }

    public void Cancel() { DestroyImmediate(gameObject); }
}
