/*
 * Runs a seat-adjustment overlay for a PTSInputManager. Show loads the current seat values into
 * three sliders, switches to camera 1, disables the main camera script and fades the panel in.
 * Each slider change pushes all three values back through AdjustSeat. OnContinue runs the
 * completion callback and calls Hide, which restores the earlier camera and handbrake state.
 */
using UnityEngine;

public class AdjustSeatUI : MonoBehaviour
{
    public UISlider LeftRight;
    public UISlider UpDown;
    public UISlider FwdBck;

    private bool _done = false;
    SSTools.Callback _completedCallback = null;
    private PTSInputManager _pim = null;

    private float _updown;
    private float _fwdbck;
    private float _leftright;
    private int _activeCamera;
    private bool _handbrake;

    public void OnContinue()
    {
        // _done lets Continue act only once per Show; a later press returns without calling the
        // callback again.
        if(_done)
        {
            return;
        }

        if(_completedCallback != null)
        {
            _completedCallback();
        }

        Hide();
    }

    public void OnReset()
    {
        // Reset puts all three axes at 0.5, the middle of the slider range, and applies them at
        // once.
        _updown = _fwdbck = _leftright = 0.5f;
        LeftRight.value = _leftright;
        UpDown.value = _updown;
        FwdBck.value = _fwdbck;
        _pim.AdjustSeat(_updown, _fwdbck, _leftright);
    }

    void Hide()
    {        
        TweenAlpha ta = GetComponent<TweenAlpha>();        
        // The panel is deactivated only after the reverse fade finishes, not immediately.
        ta.SetOnFinished(()=>{
            gameObject.SetActive(false);
        });
        ta.PlayReverse();

        _pim.SetCamera(_activeCamera);
        _pim.MainCameraScript.enabled = true;

        if(!_handbrake)
        {
            _pim.ToggleHandBrake();
        }

        _pim = null;

        _done = true;

        UIHelper.Instance.RemoveAll(transform);
    }
    
    public void Show(PTSInputManager pim, SSTools.Callback completed)
    {
        _done = false;

        _pim = pim;            
        _pim.GetSeatAdjustments(out _updown, out _fwdbck, out _leftright);
        _pim.AdjustSeat(_updown, _fwdbck, _leftright);

        _completedCallback = completed;

        LeftRight.value = _leftright;
        UpDown.value = _updown;
        FwdBck.value = _fwdbck;

        _activeCamera = _pim.GetActiveCamera();
        _pim.SetCamera(1);
        _pim.MainCameraScript.enabled = false;
        
        gameObject.SetActive(true);
            
        TweenAlpha ta = GetComponent<TweenAlpha>();        
        ta.onFinished.Clear();
        ta.value = 0.0f;
        ta.PlayForward();

        // If the toggle returns false it is toggled straight back. If it returns true, the change
        // stays in effect until Hide toggles it again, so Hide undoes only what Show left changed.
        _handbrake = !_pim.ToggleHandBrake();

        if(_handbrake)
        {
            _pim.ToggleHandBrake();
        }

        UIHelper.Instance.AddAll(transform, false);
    }
    
    public void OnSliderUpDown()
    {
        // Slider events that arrive while the panel is inactive are ignored.
        if(!gameObject.activeSelf) return;
        _updown = UIProgressBar.current.value;
        _pim.AdjustSeat(_updown, _fwdbck, _leftright);
    }
    
    public void OnSliderFwdBck()
    {
        if(!gameObject.activeSelf) return;
        _fwdbck = UIProgressBar.current.value;
        _pim.AdjustSeat(_updown, _fwdbck, _leftright);
    }
    
    public void OnSliderLeftRight()
    {
        if(!gameObject.activeSelf) return;
        _leftright = UIProgressBar.current.value;
        _pim.AdjustSeat(_updown, _fwdbck, _leftright);
    }
}
