// Stand-in for the NGUI plug-in's tweens (UITweener, TweenAlpha, TweenScale, TweenPosition) and EventDelegate: a tween plays over
// its duration in game time, then stops and runs its onFinished delegates. Written from the game's
// calls; not NGUI's code.
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class EventDelegate
{
    public delegate void Callback();

    public Callback callback;

    public EventDelegate(Callback call) { callback = call; }

    EventDelegate() { }

    public void Execute() { if (callback != null) callback(); }

    /// <summary>Runs each delegate of the list that is still in it when its turn comes.</summary>
    public static void Execute(List<EventDelegate> list)
    {
        foreach (EventDelegate d in list.ToArray()) if (list.Contains(d)) d.Execute();
    }
}

public abstract class UITweener : MonoBehaviour
{
    public static UITweener current;

    public float duration = 1f;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    float _factor;
    bool _forward = true;

    protected virtual void Update()
    {
        float step = duration > 0f ? Time.deltaTime / duration : 1f;
        _factor = Mathf.Clamp01(_factor + (_forward ? step : -step));
        OnUpdate(_factor);
        if (_forward ? _factor >= 1f : _factor <= 0f)
        {
            enabled = false;
            UITweener before = current;
            current = this;
            EventDelegate.Execute(onFinished);
            current = before;
        }
    }

    protected abstract void OnUpdate(float factor);

    public void ResetToBeginning()
    {
        _factor = _forward ? 0f : 1f;
        OnUpdate(_factor);
    }

    public void PlayForward() { Play(true); }
    public void PlayReverse() { Play(false); }

    void Play(bool forward)
    {
        _forward = forward;
        enabled = true;
    }

    public void SetOnFinished(EventDelegate del)
    {
        onFinished.Clear();
        onFinished.Add(del);
    }

    public void SetOnFinished(EventDelegate.Callback call) { SetOnFinished(new EventDelegate(call)); }
    public void AddOnFinished(EventDelegate.Callback call) { onFinished.Add(new EventDelegate(call)); }

    public void RemoveOnFinished(EventDelegate del) { onFinished.Remove(del); }
}

public class TweenTransform : UITweener
{
    public Transform from;
    public Transform to;

    protected override void OnUpdate(float factor)
    {
        if (from == null || to == null) return;
        transform.position = Vector3.Lerp(from.position, to.position, factor);
        transform.rotation = Quaternion.Slerp(from.rotation, to.rotation, factor);
    }
}

public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    float _value = 1f;

    public float value
    {
        get { return _value; }
        set
        {
            _value = value;
            UIWidget w = GetComponent<UIWidget>();
            if (w != null) w.alpha = value;
        }
    }

    protected override void OnUpdate(float factor) { value = Mathf.Lerp(from, to, factor); }
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    protected override void OnUpdate(float factor) { transform.localScale = Vector3.Lerp(from, to, factor); }
}

public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;

    protected override void OnUpdate(float factor) { transform.localPosition = Vector3.Lerp(from, to, factor); }
}
