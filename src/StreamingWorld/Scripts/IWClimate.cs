/*
 * Drives a day-night cycle and random rain or snow by blending a ring of timed lighting presets,
 * then writing the result to the sun light, fog, ambient light, sky material tint and camera far
 * clip. Awake links the presets into a ring and places the clock. A one-second timer then advances
 * the clock, moves to the next preset pair and calls SetClimate. While weather is on, or fading
 * out, SetClimate mixes the blended preset toward the rain or snow preset, starting from a
 * snapshot taken at the change. It also scales the matching particle effect's emission. Material
 * maps swap shared materials for night and snow.
 */
using UnityEngine;

/// <summary>
/// Pairs a material with two sources; the swap code copies the shader and all properties of Active
/// or Inactive into Target.
/// </summary>
[System.Serializable]
public class MaterialMap
{
	// The final material used at run time.
	public Material Target;
	public Material Active;
	public Material Inactive;
}

/// <summary>
/// One lighting preset; its time is a 0 to 1 day fraction and it marks where the preset applies in
/// full.
/// </summary>
[System.Serializable]
public class IWClimateData
{
	public	string	name;
	// Time of day.
	public	float	time;
	public	float	SunIntensity;
	public	Vector3	SunAngle = new Vector3(50, -30, 0);
	public Color SunColor;
	public Color FogColor;
	public float FogStart, FogEnd;
	public Color AmbientColor;
	public Color SkyColor;
	public	float	CameraFarClip;

	/// <summary>
	/// Ring links, set by IWClimate.Awake; the last preset's Next is the first.
	/// </summary>
	private IWClimateData _next, _prev;

	public IWClimateData Next
	{
		get { return _next; }
		set { _next = value; }
	}
	
	public IWClimateData Prev
	{
		get { return _prev; }
		set { _prev = value; }
	}
	
	public override string ToString()
	{
		return string.Format("[IWClimateData: {0}]", name);
	}

	/// <summary>
	/// Copies every field including name and time, unlike Interpolate, which leaves those two
	/// untouched.
	/// </summary>
	public	void	Set(IWClimateData cd)
	{
		name = cd.name;
		time = cd.time;
		SunIntensity = cd.SunIntensity;
		SunColor = cd.SunColor;
		SunAngle = cd.SunAngle;
		FogColor = cd.FogColor;
		FogStart = cd.FogStart;
		FogEnd = cd.FogEnd;
		AmbientColor = cd.AmbientColor;
		SkyColor = cd.SkyColor;
		CameraFarClip = cd.CameraFarClip;
	}
}

public class IWClimate : MonoBehaviour
{
	public	float	SunriseTime = 0.25f;
	public	float	SunsetTime = 0.75f;
	// Sun light and position.
	public	Light	SunLight;
	public	Camera	MainCam;
	public	IWClimateData[]	DayClimate;
	public	IWClimateData	RainData;
	public	IWClimateData	SnowData;
	public	bool	CanRain = true;
	public	float	RainTransitionTime = 5.0f;
	private Material	_sky;
	private	float	_dayStartTime;
	private	float	_time;
	public	float	DayLength = 1200.0f;
	public	float	TimeOfDay = 0.0f;
	public	float	DaySpeed = 1.0f;
	public	float	StartTime = 0.25f;
	public	float	RainProbability = 0.2f;
	private	IWClimateData	_from, _to;
	/// <summary>
	/// Blended result written every tick; SetClimate applies this same object.
	/// </summary>
	private	IWClimateData	_current = new IWClimateData();
	private	bool	_israining, _issnow;
	private	vp_Timer	_rainTimer, _timeTimer;
	/// <summary>
	/// Time.time when a weather fade began, or 0 when no fade is running.
	/// </summary>
	private	float	_rainTransition;
	private	bool	_isOutside = true;
	private	SSTools.CallbackArg	_onRainStateChanged;
	public	MaterialMap[]	NightMatMaps;
	public	MaterialMap[]	SnowMatMaps;
	private	bool	_night = false;
	
	/// <summary>
	/// Index 0 is the snow effect and index 1 the rain effect; _effectEmissionRate keeps their
	/// authored full rates.
	/// </summary>
	private	ParticleSystem[]	Effects = new ParticleSystem[2];
	private	float[]	_effectEmissionRate = new float[2];
	private	IWClimateData	_transitionData = new IWClimateData();
	
	private	IWClimateData	_activeWeatherData;
	private	float	_rateMultiplier = 0.0f;

	private static	IWClimate	__inst;

	public	static	IWClimate	Instance
	{
		get
		{
			return __inst;
		}
	}

	public	bool	Night
	{
		get
		{
			// Night spans the wrap of the day, for example 0.85 and 0.1 both count, while 0.5 does
			// not.
			return (TimeOfDay >= 0.8f || TimeOfDay <= 0.2f);
		}
	}

	public	bool	Snow
	{
		get
		{
			return _issnow;
		}
	}

	public	bool	Outside
	{
		get
		{
			return _isOutside;
		}
	}
	
	public	SSTools.CallbackArg	RainCallback
	{
		get
		{
			return _onRainStateChanged;
		}
		set
		{
			_onRainStateChanged = value;
		}
	}
	
	// Use this for initialization
	void	Awake()
	{
		// Needs at least one preset; a single preset becomes its own Next and Prev.
		__inst = this;

		for (int i = 1; i < DayClimate.Length; i++)
		{
			IWClimateData	dat = DayClimate[i];
			DayClimate[i - 1].Next = dat;
			dat.Prev = DayClimate[i - 1];
		}
		DayClimate[DayClimate.Length - 1].Next = DayClimate[0];
		DayClimate[0].Prev = DayClimate[DayClimate.Length - 1];
		
		_sky = RenderSettings.skybox;
		
		SetTime(StartTime);
	}

	void	Start()
	{
		// Relies on IWEffectManager existing and its first two effect objects carrying a
		// ParticleSystem. The first weather roll comes 45 to 75 seconds after start.
		IWEffectManager.Instance.SetCallback(OnEffectChanged);
		Effects[0] = IWEffectManager.Instance.Effects[0].GetComponent<ParticleSystem>();
		Effects[1] = IWEffectManager.Instance.Effects[1].GetComponent<ParticleSystem>();
		_effectEmissionRate[0] = Effects[0].emission.rateOverTime.constant;
		_effectEmissionRate[1] = Effects[1].emission.rateOverTime.constant;
		if (CanRain)
			_rainTimer = vp_Timer.In(45.0f + UnityEngine.Random.Range(0.0f, 30.0f), PrepareWeather);
		
		_timeTimer = vp_Timer.In(1.0f, OnTime);
	}
	
	void	OnTime()
	{
		// Each tick adds 1/DayLength, so with 1200 a full day takes 1200 ticks unless DaySpeed
		// changes daytime ticks. At 100000 or more the clock stands still but the climate is still
		// applied.
		if (DayLength < 100000.0f)
		{
			float	rate = (float)(1.0f / DayLength);
			if (!Night)
				rate *= DaySpeed;
			_time += rate;
			// A normal pair moves on once the clock passes the target's time; at most one step is
			// taken per tick.
			if (_from.time < _to.time)
			{
				if (_time > _to.time)
				{
					_from = _to;
					_to = _to.Next;
					Debug.Log(_from.ToString() + " - " + _to.ToString());
				}
			}
			else if (_time > 1.0f)
			{
				// A pair whose target time is not later wraps past midnight, so the clock drops by
				// 1 and the pair moves on.
				_time -= 1.0f;
				_from = _to;
				_to = _to.Next;
				Debug.Log(_from.ToString() + " - " + _to.ToString());
			}
			TimeOfDay = _time;
			// The _night flag makes material swaps happen only on a change, not every tick.
			if (Night && !_night)
			{
				_night = true;
				UpdateNightMaterials(true);
			}
			if (!Night && _night)
			{
				_night = false;
				UpdateNightMaterials(false);
			}
		}
		SetClimate(_from, _to);
		_timeTimer = vp_Timer.In(1.0f, OnTime);
	}

	private void	SetClimate(IWClimateData from, IWClimateData to)
	{
		// In a wrapping pair the blend runs to 1.0 rather than to the target's time: with presets
		// at 0.9 and 0.1, a clock of 0.95 gives 0.05 / 0.1 = 0.5.
		float	lerp = 1.0f;
		if (to.time > from.time)
			lerp = (_time - from.time) / (to.time - from.time);
		else
			lerp = (_time - from.time) / (1.0f - from.time);
		Interpolate(from, to, lerp, _current);
		
		IWClimateData	applyData = _current;
		float	trans;
		if (_israining)
		{
			if (_rainTransition > 0.0f)
			{
				// Fade-in progress from 0 to 1 over RainTransitionTime seconds, halved so that
				// full weather is 0.5. For example, 2.5 of 5 seconds gives 0.25 and an emission
				// multiplier of 0.5.
				trans = (Time.time - _rainTransition) / RainTransitionTime;
				if (trans > 1.0f)
				{
					_rainTransition = 0.0f;
					trans = 1.0f;
				}
				trans /= 2.0f;
			}
			else
				trans = 0.5f;
		
			_rateMultiplier = trans * 2.0f;
			
			// The weather blend must not turn the sun, so the day-cycle angle is restored
			// afterward.
			Vector3	ang = _current.SunAngle;
			// First mixes the clear look toward the weather preset by trans. It then eases from
			// the snapshot taken at the change to that mix, so the start matches what was on
			// screen.
			IWClimateData	blend = Interpolate(_current, _activeWeatherData, trans, _tempData);
			Interpolate(_transitionData, blend, trans * 2.0f, _current);
			_current.SunAngle = ang;
			
			if (_issnow)
			{
				ParticleSystem.EmissionModule	em = Effects[0].emission;
				ParticleSystem.MinMaxCurve	cr = em.rateOverTime;
				cr.constant = _rateMultiplier * _effectEmissionRate[0];
				em.rateOverTime = cr;
			}
			else
			{
				ParticleSystem.EmissionModule	em = Effects[1].emission;
				ParticleSystem.MinMaxCurve	cr = em.rateOverTime;
				cr.constant = _rateMultiplier * _effectEmissionRate[1];
				em.rateOverTime = cr;
			}
			// Below a multiplier of 0.1 the particle system is stopped rather than left emitting
			// almost nothing.
			if (_issnow)
			{
				if (_rateMultiplier > 0.1f)
				{
					if (!Effects[0].isPlaying)
					{
						Effects[0].Play();
					}
				}
				else
				{
					if (Effects[0].isPlaying)
					{
						Effects[0].Stop();
					}
				}
			}
			else if (_rateMultiplier > 0.1f)
			{
				if (!Effects[1].isPlaying)
				{
					Effects[1].Play();
				}
			}
			else
			{
				if (Effects[1].isPlaying)
				{
					Effects[1].Stop();
				}
			}
		}
		else if (_rainTransition > 0.0f)
		{
			// Fade-out runs the same scale in reverse, from 0.5 down to 0. Once it reaches 0,
			// _rainTransition is cleared and this branch is no longer entered.
			trans = 1.0f - (Time.time - _rainTransition) / RainTransitionTime;
			if (trans < 0.0f)
			{
				_rainTransition = 0.0f;
				trans = 0.0f;
			}
			trans /= 2.0f;

			_rateMultiplier = trans * 2.0f;
			
			Vector3	ang = _current.SunAngle;
			IWClimateData	blend = Interpolate(_current, _activeWeatherData, trans, _tempData);
			// At the start of the fade-out this gives the snapshot of the weather look; at the end
			// it gives the plain day-cycle result.
			Interpolate(blend, _transitionData, trans * 2.0f, _current);
			_current.SunAngle = ang;
			
			if (_issnow)
			{
				ParticleSystem.EmissionModule	em = Effects[0].emission;
				ParticleSystem.MinMaxCurve	cr = em.rateOverTime;
				cr.constant = _rateMultiplier * _effectEmissionRate[0];
				em.rateOverTime = cr;
			}
			else
			{
				ParticleSystem.EmissionModule	em = Effects[1].emission;
				ParticleSystem.MinMaxCurve	cr = em.rateOverTime;
				cr.constant = _rateMultiplier * _effectEmissionRate[1];
				em.rateOverTime = cr;
			}
			if (_issnow)
			{
				if (_rateMultiplier > 0.1f)
				{
					if (!Effects[0].isPlaying)
					{
						Effects[0].Play();
					}
				}
				else
				{
					if (Effects[0].isPlaying)
					{
						Effects[0].Stop();
					}
				}
			}
			else if (_rateMultiplier > 0.1f)
			{
				if (!Effects[1].isPlaying)
				{
					Effects[1].Play();
				}
			}
			else
			{
				if (Effects[1].isPlaying)
				{
					Effects[1].Stop();
				}
			}
		}
		
		// Adjust the main directional light.
		if (applyData.SunIntensity > 0.05f)
		{
			SunLight.intensity = applyData.SunIntensity;
			SunLight.color = applyData.SunColor;
			SunLight.transform.rotation = Quaternion.Euler(applyData.SunAngle);
			SunLight.enabled = true;
		}
		else
		{
			// At 0.05 intensity or less the light is switched off rather than left nearly dark.
			SunLight.enabled = false;
		}

		RenderSettings.ambientLight = applyData.AmbientColor;
		RenderSettings.fogColor = applyData.FogColor;
		RenderSettings.fogStartDistance = applyData.FogStart;
		RenderSettings.fogEndDistance = applyData.FogEnd;
		// Tints the skybox material found in Awake; OnDestroy and OnApplicationQuit set it back to
		// white.
		if (_sky != null)
			_sky.SetColor("_Color", applyData.SkyColor);
		MainCam.farClipPlane = applyData.CameraFarClip;
	}

	/// <summary>
	/// Fills res, or a new object when res is null, and returns it. The sun angle goes through
	/// quaternions so it takes the shortest rotation; name and time are not set.
	/// </summary>
	IWClimateData	Interpolate(IWClimateData from, IWClimateData to, float t, IWClimateData res = null)
	{
		if (res == null)
			res = new IWClimateData();
		res.AmbientColor = Color.Lerp(from.AmbientColor, to.AmbientColor, t);
		res.FogColor = Color.Lerp(from.FogColor, to.FogColor, t);
		res.FogStart = Mathf.Lerp(from.FogStart, to.FogStart, t);
		res.FogEnd = Mathf.Lerp(from.FogEnd, to.FogEnd, t);
		res.SkyColor = Color.Lerp(from.SkyColor, to.SkyColor, t);
		res.SunIntensity = Mathf.Lerp(from.SunIntensity, to.SunIntensity, t);
		res.SunAngle = Quaternion.Lerp(Quaternion.Euler(from.SunAngle), Quaternion.Euler(to.SunAngle), t).eulerAngles;
		res.SunColor = Color.Lerp(from.SunColor, to.SunColor, t);
		res.CameraFarClip = Mathf.Lerp(from.CameraFarClip, to.CameraFarClip, t);
		return res;
	}

	/// <summary>
	/// Picks the preset nearest to t, with ties going to the earlier one in the array, and makes it
	/// the segment start or end. With presets at 0.25 and 0.5, t = 0.4 picks 0.5, which is later,
	/// so the pair becomes 0.25 to 0.5.
	/// </summary>
	public void	SetTime(float t)
	{
		_time = t;
		
		IWClimateData	closest = null;
		float	close = float.MaxValue;
		for (int i = 0; i < DayClimate.Length; i++)
		{
			IWClimateData	dat = DayClimate[i];
			float	cls = Mathf.Abs(dat.time - t);
			if (close > cls)
			{
				close = cls;
				closest = dat;
			}
		}
		if (t >= closest.time)
		{
			_from = closest;
			_to = closest.Next;
		}
		else
		{
			_to = closest;
			_from = closest.Prev;
		}

		TimeOfDay = _time;
		if (Night && !_night)
		{
			_night = true;
			UpdateNightMaterials(true);
		}
		if (!Night && _night)
		{
			_night = false;
			UpdateNightMaterials(false);
		}
		SetClimate(_from, _to);
	}
	
	/// <summary>
	/// Toggles the weather and snapshots the present look as the fade start. Emission is set from
	/// the current multiplier so there is no jump before the next tick.
	/// </summary>
	public void	SwitchRain()
	{
		_israining = !_israining;
		_rainTransition = Time.time;
		_activeWeatherData = _issnow ? SnowData : RainData;
		_transitionData.Set(_current);
		ParticleSystem.EmissionModule	em = Effects[0].emission;
		ParticleSystem.MinMaxCurve	cr = em.rateOverTime;
		cr.constant = _rateMultiplier * _effectEmissionRate[0];
		em.rateOverTime = cr;
		
		em = Effects[1].emission;
		cr = em.rateOverTime;
		cr.constant = _rateMultiplier * _effectEmissionRate[1];
		em.rateOverTime = cr;
		
		if (_onRainStateChanged != null)
		{
			// The callback gets two booleans: whether it is raining, not snowing, and whether the
			// player is outside.
			_onRainStateChanged(new object[] {
				((_israining == true) && (_issnow == false)),
				_isOutside });
		}
	}

	IWClimateData	_tempData;

	/// <summary>
	/// Rolls the weather change on its own timer; stopping weather is twice as likely as starting
	/// it, so 0.2 becomes 0.4 while raining.
	/// </summary>
	void	PrepareWeather()
	{
		if (!CanRain)
			return;

		bool	startin = false;
		startin = (UnityEngine.Random.Range(0.0f, 1.0f) < (_israining ? RainProbability * 2.0f : RainProbability));
		if (startin)
		{
			if (_israining)
			{
				_israining = false;
			}
			else
			{
				_israining = true;

				if (_issnow)
					_activeWeatherData = SnowData;
				else
					_activeWeatherData = RainData;
			}
			
			if (_onRainStateChanged != null)
			{
				_onRainStateChanged(new object[] { (_israining == true) && (_issnow == false), _isOutside });
			}
			
			ParticleSystem.EmissionModule	em = Effects[0].emission;
			ParticleSystem.MinMaxCurve	cr = em.rateOverTime;
			cr.constant = _rateMultiplier * _effectEmissionRate[0];
			em.rateOverTime = cr;

			em = Effects[1].emission;
			cr = em.rateOverTime;
			cr.constant = _rateMultiplier * _effectEmissionRate[1];
			em.rateOverTime = cr;

			_rainTransition = Time.time;
			_transitionData.Set(_current);
		}
		// After a change the next roll waits 60 to 90 seconds, otherwise 45 to 75.
		_rainTimer = vp_Timer.In((startin ? 60.0f : 45.0f) + UnityEngine.Random.Range(0.0f, 30.0f), PrepareWeather);
	}
	
	/// <summary>
	/// Expects an object array holding an int effect kind and an outdoor flag. Kind 2 selects snow,
	/// and any other kind selects rain.
	/// </summary>
	public void	OnEffectChanged(object arg)
	{
		object[]	pair = arg as object[];
		int	effect = (int)pair[0];
		bool	active = (bool)pair[1];
		_isOutside = active;
		IWEffectManager.Instance.Effects[1]/*RainFX*/.SetActive(_isOutside);
		IWEffectManager.Instance.Effects[0]/*SnowFX*/.SetActive(_isOutside);
		
		bool	snow = (effect == 2);
		if (snow != _issnow)
		{
			// Switching between rain and snow mid-weather restarts the fade from the present look,
			// so the new preset blends in.
			if (_israining)
			{
				_rainTransition = Time.time;
				_transitionData.Set(_current);
			}
			_issnow = snow;
			_activeWeatherData = _issnow ? SnowData : RainData;
			SetSnowWeather(_issnow);
		}
		
		if (_onRainStateChanged != null)
		{
			_onRainStateChanged(new object[] { (_israining == true) && (_issnow == false), _isOutside });
		}
	}

	/// <summary>
	/// Cancels both timers and puts the shared materials and sky tint back to their default state.
	/// </summary>
	void	OnDestroy()
	{
		if (_rainTimer != null)
		{
			_rainTimer.Cancel();
			_rainTimer = null;
		}
		if (_timeTimer != null)
		{
			_timeTimer.Cancel();
			_timeTimer = null;
		}
		if (_night)
			UpdateNightMaterials(false);
		if (_issnow)
			SetSnowWeather(false);

		if (_sky)
			_sky.SetColor("_Color", Color.white);
	}

	void	OnApplicationQuit()
	{
		if (_sky != null)
			_sky.SetColor("_Color", Color.white);
	}
	
	/// <summary>
	/// Target materials are changed in place, so every object that shares them changes together.
	/// </summary>
	void	UpdateNightMaterials(bool night)
	{
		if (NightMatMaps != null && NightMatMaps.Length > 0)
		{
			foreach (MaterialMap map in NightMatMaps)
			{
				Material	targ = map.Target;
				Material	src = night ? map.Active : map.Inactive;
				targ.shader = src.shader;
				targ.CopyPropertiesFromMaterial(src);
			}
		}
	}
	
	void	SetSnowWeather(bool snow)
	{
		if (SnowMatMaps != null && SnowMatMaps.Length > 0)
		{
			foreach (MaterialMap map in SnowMatMaps)
			{
				Material	targ = map.Target;
				Material	src = snow ? map.Active : map.Inactive;
				targ.shader = src.shader;
				targ.CopyPropertiesFromMaterial(src);
			}
		}
	}
	
#region	SavedGameHelpers
	/// <summary>
	/// Restores snow and outdoor state without a fade; only snow materials are applied here.
	/// </summary>
	public	void	SetState(bool snow, bool outside)
	{
		_isOutside = outside;
		_issnow = snow;
		IWEffectManager.Instance.Effects[1]/*RainFX*/.SetActive(_isOutside);
		IWEffectManager.Instance.Effects[0]/*SnowFX*/.SetActive(_isOutside);
		if (_issnow)
			SetSnowWeather(_issnow);
	}
#endregion

	/// <summary>
	/// For each map, replaces Inactive with the override of the first swap whose Base is that map's
	/// Target. Snow materials are then applied again if it is snowing, and night materials are left
	/// until the next change.
	/// </summary>
	public	void	UpdateMaterials(IWMaterialSwap[] Swap)
	{
		if (NightMatMaps != null && NightMatMaps.Length > 0)
		{
			foreach (MaterialMap map in NightMatMaps)
			{
				foreach (IWMaterialSwap swap in Swap)
				{
					if (map.Target == swap.Base)
					{
						map.Inactive = swap.Override;
						break;
					}
				}
			}
		}
		if (SnowMatMaps != null && SnowMatMaps.Length > 0)
		{
			foreach (MaterialMap map in SnowMatMaps)
			{
				foreach (IWMaterialSwap swap in Swap)
				{
					if (map.Target == swap.Base)
					{
						map.Inactive = swap.Override;
						break;
					}
				}
			}
		}
		if (_issnow)
			SetSnowWeather(_issnow);
	}

	/// <summary>
	/// Stops the clock timer only; the weather timer keeps running.
	/// </summary>
	public	void	Pause()
	{
		if (_timeTimer != null)
		{
			_timeTimer.Cancel();
			_timeTimer = null;
		}
	}
	
	/// <summary>
	/// Runs one tick at once, which advances the clock and schedules the next tick.
	/// </summary>
	public	void	Resume()
	{
		if (_timeTimer == null)
		{
			OnTime();
		}
	}
}
