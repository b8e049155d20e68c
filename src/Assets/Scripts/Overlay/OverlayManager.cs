/*
 * Singleton that runs a full-screen TweenAlpha overlay for screen transitions. DoFadeOut plays the
 * tween in reverse and runs the caller's callback when it ends. DoCycle does the same, then plays
 * forward, runs the completion callback and deactivates the overlay. Only one finished-handler is
 * attached at a time, and each start method does nothing while one is attached, so overlapping
 * requests are dropped rather than queued.
 */
using System;
using System.Collections;
using static SSTools;
using UnityEngine;

public class OverlayManager : MonoBehaviour
{
	public TweenAlpha Overlay;

	private EventDelegate _fadeInEventDelegate;

	private EventDelegate _fadeOutEventDelegate;

	private bool _cycle = true;

	private SSTools.Callback _callback;

	private SSTools.Callback _completed;

	private static OverlayManager _instance;

	public static OverlayManager Instance
	{
		get
		{
			return _instance;
		}
	}

	private void Awake()
	{
		_instance = this;
	}

	private void OnDestroy()
	{
		_instance = null;
	}

	private void Start()
	{
		// Kept as fields so that RemoveOnFinished gets the same instances that SetOnFinished
		// attached.
		_fadeInEventDelegate = new EventDelegate(OnFadeInCompleted);
		_fadeOutEventDelegate = new EventDelegate(OnFadeOutCompleted);
	}

	private void OnFadeOutCompleted()
	{
		if (_callback != null)
		{
			_callback();
		}
		_callback = null;
		Overlay.RemoveOnFinished(_fadeOutEventDelegate);
		// DoFadeOut clears _cycle, so the overlay stays shown after its callback; DoCycle goes on
		// to play forward.
		if (_cycle)
		{
			Overlay.SetOnFinished(_fadeInEventDelegate);
			StartCoroutine(StartFadeIn());
		}
	}

	private IEnumerator StartFadeIn()
	{
		// Plays forward at the end of the frame, outside the tween's finished notification that
		// started this coroutine.
		yield return new WaitForEndOfFrame();
		Overlay.PlayForward();
	}

	private void OnFadeInCompleted()
	{
		if (_completed != null)
		{
			_completed();
		}
		Overlay.RemoveOnFinished(_fadeInEventDelegate);
		Overlay.gameObject.SetActive(false);
	}

	public void DoCycle(SSTools.Callback c, SSTools.Callback compl = null)
	{
		// An attached finished-handler means a transition is running, so this request is ignored.
		if (Overlay.onFinished.Count <= 0)
		{
			_cycle = true;
			_callback = c;
			_completed = compl;
			Overlay.value = 0f;
			Overlay.enabled = true;
			Overlay.gameObject.SetActive(true);
			Overlay.SetOnFinished(_fadeOutEventDelegate);
			Overlay.PlayReverse();
		}
	}

	public void DoFadeIn(SSTools.Callback compl = null)
	{
		if (Overlay.onFinished.Count <= 0)
		{
			_callback = null;
			_completed = compl;
			Overlay.gameObject.SetActive(true);
			Overlay.enabled = true;
			Overlay.value = 1f;
			Overlay.SetOnFinished(_fadeInEventDelegate);
			Overlay.PlayForward();
		}
	}

	public void DoFadeOut(SSTools.Callback c)
	{
		if (Overlay.onFinished.Count <= 0)
		{
			_cycle = false;
			_callback = c;
			Overlay.value = 0f;
			Overlay.enabled = true;
			Overlay.gameObject.SetActive(true);
			Overlay.SetOnFinished(_fadeOutEventDelegate);
			Overlay.PlayReverse();
		}
	}

	public void SetBlack()
	{
		Overlay.gameObject.SetActive(true);
		Overlay.value = 1f;
	}

	public bool IsPlaying()
	{
		// True whenever the overlay object is active, including after SetBlack or after a
		// DoFadeOut with no fade-in following it.
		return Overlay.gameObject.activeSelf;
	}

	public void SetText(string text)
	{
		UILabel lbl = Overlay.GetComponentInChildren<UILabel>(true);
		if (lbl)
		{
			lbl.text = text;
		}
	}
}
