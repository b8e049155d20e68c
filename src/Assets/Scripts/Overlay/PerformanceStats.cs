/*
 * Measures frame rate once per second of level time and keeps the latest, lowest and highest
 * samples. It writes them with PTSGlobals.VERSION to StatsLabel, which is shown or hidden along
 * with this component.
 */
using System;
using UnityEngine;

public class PerformanceStats : MonoBehaviour
{
	public bool ShowStats;

	public UILabel StatsLabel;

	private float _fps;

	private float _highfps;

	private float _lowfps = 10000f;

	private float _startTime;

	private int _startFrames;

	private int _lastFrameCount;

	private float _lastSecond;

	public float FPS
	{
		get
		{
			return _fps;
		}
	}

	public float Lowfps
	{
		get
		{
			return _lowfps;
		}
	}

	public float Highfps
	{
		get
		{
			return _highfps;
		}
	}

	public float Averagefps
	{
		get
		{
			// Frames per second since Start, using real time, which game time scaling does not
			// affect.
			return (float)(Time.frameCount - _startFrames) / (Time.realtimeSinceStartup - _startTime);
		}
	}

	public float Duration
	{
		get
		{
			return Time.realtimeSinceStartup - _startTime;
		}
	}

	private void Start()
	{
		// The first measurement comes five seconds after Start. For example, Start at 0 sets this
		// to 4, so Update first acts at 5.
		_lastSecond = Time.timeSinceLevelLoad + 4f;
		_startTime = Time.realtimeSinceStartup;
		_startFrames = Time.frameCount;
	}

	private void OnEnable()
	{
		if (StatsLabel != null)
		{
			StatsLabel.gameObject.SetActive(true);
		}
	}

	private void OnDisable()
	{
		if (StatsLabel != null)
		{
			StatsLabel.gameObject.SetActive(false);
		}
	}

	private void Update()
	{
		if (Time.timeSinceLevelLoad - _lastSecond >= 1f)
		{
			_fps = (float)Math.Round((float)(Time.frameCount - _lastFrameCount) / (Time.timeSinceLevelLoad - _lastSecond), 1);
			// The first pass only records a baseline frame count, since there is no earlier count
			// to compare with. Real samples begin one second later.
			if (_lastFrameCount == 0)
			{
				_fps = 0f;
				_lastFrameCount = Time.frameCount;
				_lastSecond = Time.timeSinceLevelLoad;
				return;
			}
			_lastFrameCount = Time.frameCount;
			_lastSecond = Time.timeSinceLevelLoad;
			if (_fps > _highfps)
			{
				_highfps = _fps;
			}
			if (_fps < _lowfps)
			{
				_lowfps = _fps;
			}
			if (ShowStats)
			{
				StatsLabel.text = "PTS " + PTSGlobals.VERSION + "\nFPS " + _fps + " | " + _lowfps + " | " + _highfps;
			}
			else
			{
				StatsLabel.text = "PTS " + PTSGlobals.VERSION;
			}
		}
	}
}
