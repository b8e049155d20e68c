/*
 * Counts a label up from zero towards XPEnd - XPBegin in timed steps, pops the label with a scale
 * tween on each step and moves an optional progress slider along. PlayProgress works out the step
 * size and starts a repeating timer that calls OnStepCompleted. The completion callback fires
 * once, when the count reaches the target.
 */
using UnityEngine;

public class ProgressScroller : MonoBehaviour {
    // Inspector properties
    public UILabel ActiveValue;
    public UISlider Progress;

    public float Duration = 5.0f;
    public float StepDuration = 0.25f;

    public int ProgressBegin;
    public int ProgressEnd;
    public int XPBegin;
    public int XPEnd;
    public bool ShowSign;

    // Private properties
    private TweenScale _tws;
    private SSTools.Callback _onCompleted;

    // Protected properties
    protected int _current;
    protected int _step;
    protected vp_Timer _timer;

    public void Awake() {
        if (ActiveValue == null) {
            // Falls back to a label on the same object when none is assigned.
            ActiveValue = GetComponent<UILabel>();
        }

        ActiveValue.text = string.Empty;
        _tws = ActiveValue.GetComponent<TweenScale>();
    }

    /// <summary>
    /// Aims for about Duration/StepDuration steps. With Duration 5, StepDuration 0.25 and a gain of
    /// 250 XP, there are 20 steps and the step is ceil(12.5) = 13. The timer then fires
    /// ceil(250/13) = 20 times. The step is at least 1 in size and takes the sign of the gain.
    /// </summary>
    public void  PlayProgress(SSTools.Callback completed = null) {
        _onCompleted = completed;
        int delta = XPEnd - XPBegin;
        int steps = Mathf.RoundToInt(Duration / StepDuration);
        _tws.duration  = StepDuration;
        _step = Mathf.Clamp(Mathf.CeilToInt((float)delta / steps), 1, int.MaxValue);
        if (delta < 0) {
            _step = -_step;
        }

        _current = 0;
        _timer = vp_Timer.In(StepDuration, OnStepCompleted, Mathf.CeilToInt((float)delta / _step), StepDuration);
    }
    
    private void OnStepCompleted() {
        // XP is without bonus
        _current += _step;
        // An overshoot is clamped to the target. In the example, 20 × 13 = 260 is cut back to 250.
        if (_current + XPBegin > XPEnd) {
            _current = XPEnd - XPBegin;
        }

        // When ShowSign is set, values of zero and above get a leading "+".
        ActiveValue.text = (ShowSign && _current >= 0 ? "+" : string.Empty) + _current.ToString();
        UpdateProgress();
        _tws.ResetToBeginning();
        _tws.PlayForward();

        // The callback is cleared after use so it runs only once.
        if ((_current + XPBegin == XPEnd) && (_onCompleted != null)) {
            _onCompleted();
            _onCompleted = null;
        }
    }

    public void Reset() {
        _current = 0;
        XPBegin = 0;
        XPEnd = 0;

        ActiveValue.text = string.Empty;
        _tws.ResetToBeginning();

        // The slider is updated only if it exists and ProgressEnd is nonzero, which avoids
        // dividing by zero.
        if (Progress && ProgressEnd != 0) {
            Progress.value = Mathf.Clamp01((float)(ProgressBegin + _current) / ProgressEnd);
        }
    }

    /// <summary>
    /// Fills the slider to (ProgressBegin + current gain) / ProgressEnd, clamped to 0..1.
    /// </summary>
    protected virtual void UpdateProgress() {
        if (Progress == false) {
            return;
        }
        if (ProgressEnd == 0) {
            return;
        }
        Progress.value = Mathf.Clamp01((float)(ProgressBegin + _current) / ProgressEnd);
    }
}
