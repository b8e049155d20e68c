/*
 * Shows messages one at a time from a queue, coloured by type: 0 success, 1 warning, anything else
 * error. ShowMessage takes the next message, fades it in and starts a 5-second timer that calls
 * HideMessage. HideMessage fades it out and, when the fade ends, shows the next queued message or
 * deactivates the object.
 */
using UnityEngine;
using System;

public class SSNotification : MonoBehaviour
{
	private class SFMessage
	{
		private string _text;
		private int _type;
		public SFMessage(string text, int type)
		{
			_text = text;
			_type = type;
		}
		public string Text
		{
			get { return _text; }
		}
		public int Type
		{
			get { return _type; }
		}
	}

	public Color SuccessLabel, SuccessBack, WarningLabel, WarningBack, ErrorLabel, ErrorBack;
	public UILabel _label;
	private UISprite _back;
	private BetterList<SFMessage> _messages = new BetterList<SFMessage>();
	private vp_Timer _timer;
	private TweenAlpha _twalpha;

	void Awake()
	{
		_back = GetComponent<UISprite>();
		_twalpha = GetComponent<TweenAlpha>();
	}

	private bool ShowMessage()
	{
		if (_timer)
			return true;
		if (_messages.size == 0)
			return false;
		_timer = vp_Timer.In(5.0f, delegate() {
			HideMessage();
		}, 1, 0.0f);

		SFMessage m = _messages[0];
		_messages.RemoveAt(0);
		gameObject.SetActive(true);
		_label.text = m.Text;
		_label.color = m.Type == 0 ? SuccessLabel : (m.Type == 1 ? WarningLabel : ErrorLabel);
		_back.color = m.Type == 0 ? SuccessBack : (m.Type == 1 ? WarningBack : ErrorBack);
		// Drops the callback left by the last fade-out so this fade-in does not trigger it.
		_twalpha.onFinished.Clear();
		_twalpha.PlayForward();
		return true;
	}

	private void HideMessage()
	{
		_twalpha.onFinished.Add(new EventDelegate(delegate() {
			if (!ShowMessage())
				gameObject.SetActive(false);
		}));
		_twalpha.PlayReverse();
	}

	/// <summary>
	/// A visible message fades out, and the queue is emptied in every case, so that fade-out's
	/// callback finds nothing and deactivates the object.
	/// </summary>
	public void CancelActiveMessage(bool clearQueue = true)
	{
		if (_timer)
		{
			_timer.Cancel();
			_timer = null;
			HideMessage();
		}
		_messages.Clear();
	}

	public void Add(string text, bool queue = false)
	{
		// Without queue, anything shown or waiting is dropped first; the text is always shown as a
		// success.
		if (!queue)
			CancelActiveMessage(true);
		ShowSuccess(text);
	}

	public void ShowSuccess(string text)
	{
		_messages.Add(new SFMessage(text, 0));
		ShowMessage();
	}

	public void ShowWarning(string text)
	{
		_messages.Add(new SFMessage(text, 1));
		ShowMessage();
	}

	public void ShowError(string text)
	{
		_messages.Add(new SFMessage(text, 2));
		ShowMessage();
	}
}
