/*
 * Gives one TrafficSet at a time green lights and free waypoints, while every other set shows red
 * and stops its waypoints. OnEnable applies the current set and starts a looping coroutine that
 * waits CycleTime seconds, blinks the active greens, shows yellow, advances _activeIdx with
 * wraparound, shows red and yellow on the new set, then reapplies all sets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class TrafficSet {
	public TrafficLight[] Lights;
	public TrafficWaypoint[] Waypoints;
}

public class TrafficManager : MonoBehaviour {

	public TrafficSet[] Sets;
	public float CycleTime = 10f;
	private int _activeIdx;
	
	void Start () {
	
	}
	
	private void SetActiveSet() {
		if(Sets == null) {
			return;
		}
		if(_activeIdx >= Sets.Length) {
			return;
		}
	
		for(int i = 0; i < Sets.Length; i++) {
			TrafficSet set = Sets[i];
			foreach(TrafficWaypoint tw in set.Waypoints) {
				tw.Stop = (i != _activeIdx);
			}
			foreach(TrafficLight tl in set.Lights) {
				if(i == _activeIdx) {
					tl.SetGreen();
				}
				else {
					tl.SetRed();
				}
			}
		}
	}

	private IEnumerator TrafficCycle() {
		while(true) {
			yield return new WaitForSeconds(CycleTime);

			// Even steps clear green, odd steps restore it, so five steps end dark.
			for(int i = 0; i < 5; i++) {
				BlinkGreen(i % 2 == 0);
				yield return new WaitForSeconds(0.3f);
			}

			SetLights(false, true, false);
			yield return new WaitForSeconds(0.5f);

			_activeIdx++;
			// With three sets, index 2 wraps to 0.
			_activeIdx = _activeIdx % Sets.Length;
			SetLights(true, true, false);
			yield return new WaitForSeconds(0.5f);
			SetActiveSet();
		}
	}

	private void BlinkGreen(bool off) {
		TrafficSet set = Sets[_activeIdx];
		foreach(TrafficLight tl in set.Lights) {
			tl.SetLights(false, false, !off);
		}
	}
	private void SetLights(bool red, bool yellow, bool green) {
		TrafficSet set = Sets[_activeIdx];
		foreach(TrafficLight tl in set.Lights) {
			tl.SetLights(red, yellow, green);
		}
	}

	void OnEnable() {
		SetActiveSet();
		StartCoroutine(TrafficCycle());
	}
}
