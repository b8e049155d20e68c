/*
 * Records the world position and rotation of the listed transforms, and their descendants when
 * Recursive is set, at each physics step while recording. It later replays any point of the
 * recording by interpolating between samples. Record clears earlier samples and enables the
 * component, and Stop ends recording and stores the end time. ShowTime maps a fraction of the
 * recording to sample indices.
 */
using UnityEngine;
using System.Collections.Generic;

public class SceneRecorder : MonoBehaviour
{
	private class RecordSample
	{
		public Vector3 pos;
		public Quaternion rot;
		public float time;
		public RecordSample(Vector3 p, Quaternion r, float t)
		{
			pos = p;
			rot = r;
			time = t;
		}
	}
	
	private bool _record;
	private float _startTime;
	private float _endTime;
	private float _offset;
	
	public Transform[] Objects;
	public bool Recursive = true;
	
	private Dictionary<Transform, List<RecordSample>> _samples;
	
	public float EndTime
	{
		get { return _endTime; }
	}
	
	private Dictionary<Transform, List<RecordSample>> Samples
	{
		get
		{
			if (_samples == null)
			{
				_samples = new Dictionary<Transform, List<RecordSample>>();
				foreach (Transform t in Objects)
					Collect(t);
			}
			return _samples;
		}
	}
	
	public float StartTime
	{
		get { return _startTime; }
	}
	
	/// <summary>
	/// A transform reached twice, e.g. listed and also a descendant of another listed one, makes
	/// Dictionary.Add throw.
	/// </summary>
	private void Collect(Transform t)
	{
		_samples.Add(t, new List<RecordSample>());
		if (Recursive)
			for (int i = 0; i < t.childCount; ++i)
				Collect(t.GetChild(i));
	}
	
	private void FixedUpdate()
	{
		if (_record)
		{
			foreach (Transform t in Samples.Keys)
			{
				List<RecordSample> list = Samples[t];
				list.Add(new RecordSample(t.position, t.rotation, Time.time));
			}
		}
	}
	
	public void Record(float offset = 0.0f)
	{
		_record = true;
		_startTime = Time.time - 0.02f + offset;
		foreach (Transform t in Samples.Keys)
		{
			List<RecordSample> list = Samples[t];
			list.Clear();
		}
		if (offset != 0.0f)
		{
			FixedUpdate();
			// Fills with copies of the first sample, its time moved by the offset, e.g. offset 0.1
			// with a 0.02 s step gives 5 samples before the closing one.
			int iterations = Mathf.RoundToInt(Mathf.Abs(offset / Time.fixedDeltaTime));
			foreach (Transform t in Samples.Keys)
			{
				List<RecordSample> list = Samples[t];
				RecordSample last = list[list.Count - 1];
				last.time -= 0.02f - offset;
				for (int i = list.Count; i < iterations; ++i)
					list.Add(new RecordSample(last.pos, last.rot, last.time));
			}
		}
		FixedUpdate();
		foreach (Transform t in Samples.Keys)
		{
			List<RecordSample> list = Samples[t];
			list[list.Count - 1].time -= 0.02f;
		}
		enabled = true;
	}
	
	public void Stop()
	{
		_record = false;
		_endTime = Time.time;
		enabled = false;
	}
	
	public void ShowTime(float time)
	{
		if (Samples.Count == 0)
			return;
		float t = _startTime + (_endTime - _startTime) * time;
		// Indices come from this object's own list, which must be recorded, and are used for all
		// lists since they grow together; e.g. 50 samples at time 0.5 give lo 24 and hi 25.
		List<RecordSample> list = Samples[transform];
		int lo = (int)(list.Count * time);
		lo--;
		if (lo < 0) lo = 0;
		int hi = lo;
		if (hi < list.Count - 1)
			hi = lo + 1;
		float x = list[hi].time - list[lo].time;
		float lt = 0.0f;
		// Lerp and Slerp clamp lt to the range 0 to 1.
		if( x > 0 )
			lt = (t - list[lo].time) / x;
		Interpolate(lo, hi, lt);
	}
	
	private void Interpolate(int idx1, int idx2, float t)
	{
		foreach (Transform n in Samples.Keys)
		{
			List<RecordSample> list = Samples[n];
			n.rotation = Quaternion.Slerp(list[idx1].rot, list[idx2].rot, t);
			n.position = Vector3.Lerp(list[idx1].pos, list[idx2].pos, t);
		}
	}
}
