/*
 * Blinks a car's left and right signal materials by ramping their shader _Intensity up and down in
 * FixedUpdate, and plays a sound at each peak. SetDirLights picks the sides and stores the
 * steering input at that moment. Once steering moves more than 0.4 away from it and then comes
 * back within 0.2, the signals switch off, as after a finished turn. While Hazards is set,
 * SetDirLights and the auto-off do nothing. Callbacks get an object array of left, right and
 * whether the lamp is at its peak.
 */
using UnityEngine;

public class TurnSignals : MonoBehaviour
{
    [HideInInspector]public CarController _controller;
    public Material DirLeftMat;
    public Material DirRightMat;
    public AudioClip BlinkAudio;
	/// <summary>
	/// Resting intensity; each flash peaks at this value plus 2.
	/// </summary>
	public float InitialIntensity = 0.01f;

    private float startValue;
    private float intensityValue;
    private bool _left;
    private bool _right;
    private bool _onphase;
    /// <summary>
    /// Steering input captured by SetDirLights; the auto-off measures against it.
    /// </summary>
    private float _turnStart;
    /// <summary>
    /// True once steering has moved far enough; from then on, a return toward _turnStart turns the
    /// signals off.
    /// </summary>
    private bool _autooff;
    private float _phaseTime;
    /// <summary>
    /// Makes the off-phase callback fire once per dark phase instead of every step.
    /// </summary>
    private bool _phaseEventDone;
	private bool _hazards;
	private SSTools.CallbackArg _phaseCallback;

    public bool Left
    {
        get { return _left; }
    }

    public bool Right
    {
        get { return _right; }
    }
	
	public bool Hazards
	{
		get { return _hazards; }
		set { _hazards = value; }
	}

    void Awake()
    {
        _controller = GetComponent<CarController>();

        // startValue is fixed here, so changing InitialIntensity later alters the reset level used
        // in SetDirLights but not the ramp bounds.
        startValue = InitialIntensity;
        intensityValue = InitialIntensity;

        DirLeftMat.SetFloat("_Intensity", startValue);
		DirRightMat.SetFloat("_Intensity", startValue);
    }

	/// <summary>
	/// Set replaces every registered callback, while Add and Remove combine delegates.
	/// </summary>
	public void SetSignalsCallback(SSTools.CallbackArg phaseOnCallback)
	{
		_phaseCallback = phaseOnCallback;
	}
	
	public void AddSignalsCallback(SSTools.CallbackArg phaseOnCallback)
	{
		_phaseCallback += phaseOnCallback;
	}
	
	public void RemoveSignalsCallback(SSTools.CallbackArg phaseOnCallback)
	{
		_phaseCallback -= phaseOnCallback;
	}


	/// <summary>
	/// Swaps in other materials and gives them the current intensityValue, which may be partway
	/// through a ramp.
	/// </summary>
	public void Initialize(Material matL, Material matR)
	{
        DirLeftMat = matL;
        DirRightMat = matR;

        DirLeftMat.SetFloat("_Intensity", intensityValue);
        DirRightMat.SetFloat("_Intensity", intensityValue);
	}

    public void SetDirLights(bool left, bool right)
    {
		// While hazards are on the call is ignored, so the current sides stay lit.
		if(_hazards)
			return;

        _left = left;
        _right = right;

        // intensityValue and _onphase are not reset, so blinking resumes from its current ramp
        // position.
        _turnStart = _controller.steerInput;
        _autooff = false;
        _phaseTime = Time.time;

        DirLeftMat.SetFloat("_Intensity", InitialIntensity);
        DirRightMat.SetFloat("_Intensity", InitialIntensity);

		if (_phaseCallback != null)
			_phaseCallback(new object[] { _left, _right, false });
    }

    void FixedUpdate()
    {
        // With neither side on, the lamps stay at whatever intensity was last written.
        if (_left == false && _right == false)
            return;

		if (_onphase)
		{
			if (_phaseTime < Time.time)
			{
				// Rises by 10 per second; with a 0.02 s fixed step that is 0.2 per step, so from
				// 0.01 the peak of 2.01 takes about ten steps, or 0.2 s.
				if (intensityValue < startValue + 2f)
				{
					intensityValue += Time.deltaTime * 10f;

					if (DirLeftMat != null && _left) DirLeftMat.SetFloat("_Intensity", intensityValue);
					if (DirRightMat != null && _right) DirRightMat.SetFloat("_Intensity", intensityValue);
				}
				else
				{
					// At the peak the lamp holds for 0.2 s, listeners get the peak flag, the off
					// callback is re-armed and the blink sound plays.
					_onphase = false;
					_phaseTime = Time.time + 0.2f;
					if (_phaseCallback != null)
						_phaseCallback(new object[] { _left, _right, true });
					_phaseEventDone = false;
                    
					NGUITools.PlaySound(BlinkAudio, 0.3f);
				}
			}
		}
		else
		{
			if (_phaseTime < Time.time)
			{
				// The first step after the hold tells listeners that the lamps are going dark.
				if(!_phaseEventDone)
				{
					_phaseEventDone = true;
					if (_phaseCallback != null)
						_phaseCallback(new object[] { _left, _right, false });
				}

				if (intensityValue > startValue)
				{
					intensityValue -= Time.deltaTime * 10f;
					if (DirLeftMat != null && _left) DirLeftMat.SetFloat("_Intensity", intensityValue);
					if (DirRightMat != null && _right) DirRightMat.SetFloat("_Intensity", intensityValue);
				}
				else
				{
					// Back at rest, the lamp stays dark 0.2 s, so one full cycle is about 0.8 s.
					_onphase = true;
					_phaseTime = Time.time + 0.2f;
				}
			}
		}

		if(!_hazards)
		{
	        if (_left || _right)
	        {
	            if (!_autooff)
	            {
	                // Example: signal set at steer 0; turning to 0.5 (difference 0.5) arms the
	                // auto-off, and returning to 0.1 (difference 0.1) switches it off.
	                if (Mathf.Abs(_turnStart - _controller.steerInput) > 0.4f)
	                {           
	                    _autooff = true;
	                }
	            }
	            else
	            {
	                // The lamps are reset here, but intensityValue keeps its value.
	                if (Mathf.Abs(_turnStart - _controller.steerInput) < 0.2f)
	                {
	                    _autooff = false;
	                    _left = false;
	                    _right = false;
	
                        DirLeftMat.SetFloat("_Intensity", InitialIntensity);
                        DirRightMat.SetFloat("_Intensity", InitialIntensity);

						if (_phaseCallback != null)
							_phaseCallback(new object[] { _left, _right, false });
	                }
	            }
	        }
		}
    }
}
