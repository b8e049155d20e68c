/*
 * Keeps the most recently awakened instance as the global Instance. ActivateEffect hands
 * [effectNumber, active] to a registered callback, or otherwise toggles Effects[effectNumber]
 * directly.
 */
using UnityEngine;

public class IWEffectManager : MonoBehaviour
{
	public	GameObject[]	Effects;
	private	static	IWEffectManager	_instance;
	public	SSTools.CallbackArg	_callback;

	public	static	IWEffectManager	Instance
	{
		get
		{
			return _instance;
		}
	}

	void	Awake()
	{
		_instance = this;
	}
	
	public	void	SetCallback(SSTools.CallbackArg c)
	{
		_callback = c;
	}

	public	void	ActivateEffect(int effectNumber, bool active)
	{
		if (_callback != null)
			_callback(new object[] { effectNumber, active });
		else
		{
			// Effect numbers at or past Effects.Length are ignored.
			if (effectNumber < Effects.Length)
				Effects[effectNumber].SetActive(active);
		}
	}
}
