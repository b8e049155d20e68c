/*
 * Switches between menu sheets behind a full-screen fade overlay. Activating a new sheet plays the
 * overlay in reverse; when that finishes, the old sheet is deactivated, the new one activated, and
 * the overlay plays forward a frame later. The first sheet skips the reverse step. While a fade
 * callback is still registered, requests are refused; AutoActivateSheet keeps a refused sheet and
 * retries it after the next fade-in completes.
 */
using System.Collections;
using UnityEngine;


public class MenuSheetManager : MonoBehaviour {
	public TweenAlpha Overlay;
	public SSNotification Notification;

	private MenuSheet _active;
	private MenuSheet _prev;
	private MenuSheet _autoactivate;

	public MenuSheet ActiveSheet {
		get { return _active; }
	}

	private EventDelegate _fadeInEventDelegate;
	private EventDelegate _fadeOutEventDelegate;

	void Start() {
		Overlay.gameObject.SetActive(true);

		_fadeInEventDelegate = new EventDelegate(OnFadeInCompleted);
		_fadeOutEventDelegate = new EventDelegate(OnFadeOutCompleted);
	}
	
	void Update() {

	}

	private void OnFadeOutCompleted() {
		if (_prev) {
			_prev.DeactivateSheet();
		}
		if (_active) {
			_active.ActivateSheet();
			_active.OnFadeInStarted();
		}
		Overlay.RemoveOnFinished(_fadeOutEventDelegate);
		Overlay.SetOnFinished(_fadeInEventDelegate);
		StartCoroutine(StartFadeIn());
	}

	private IEnumerator StartFadeIn() {
		yield return new WaitForEndOfFrame();
		Overlay.PlayForward();
	}

	private void OnFadeInCompleted() {
		Overlay.RemoveOnFinished(_fadeInEventDelegate);
		if (_active) {
			_active.OnFadeInCompleted();
			// The pending sheet is cleared only when the retry is accepted; otherwise it waits for
			// a later fade-in.
			if (_autoactivate != null && ActivateSheet(_autoactivate)) {
				_autoactivate = null;
			}
		}
	}

	public bool ActivateSheet(MenuSheet sheet) {
		if (_active == sheet) {
			return true;
		}
		if (Overlay.onFinished.Count > 0) {
			// Notification events can cause the choose reward
			// sheet to pop up in the middle of fade animation.
			// Add event must ensure we wait until the fade
			// is finished.
			return false;
		}
		Overlay.onFinished.Clear();
		_prev = _active;
		_active = sheet;
		if (_prev) {
			Overlay.SetOnFinished(_fadeOutEventDelegate);
			_prev.OnFadeOutStarted();
			Overlay.PlayReverse();
		}
		else {
			sheet.ActivateSheet();
			sheet.OnFadeInStarted();
			Overlay.SetOnFinished(_fadeInEventDelegate);
			// With no previous sheet there is nothing to fade out, so the overlay starts from 1
			// and plays forward at once.
			Overlay.value = 1f;
			Overlay.PlayForward();
		}
		return true;
	}

	public void AutoActivateSheet(MenuSheet sheet) {
		if (!ActivateSheet(sheet)) {
			_autoactivate = sheet;
		}
	}
}
