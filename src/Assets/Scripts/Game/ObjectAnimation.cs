/*
 * Flipbook animation that activates one child object at a time, advancing every FrameTime seconds.
 */
using UnityEngine;
using System.Collections.Generic;

public class ObjectAnimation : MonoBehaviour {

    public float FrameTime = 0.1f;
    private int _idx;
    
    private float _next;
    
    private List<GameObject> _objs = new List<GameObject>();

    private void Update() {
        // A zero _next means stopped, which Stop sets.
        if (_next > 0 && _next < Time.time) {
            _objs[_idx].SetActive(false);
            _idx++;
            _idx = _idx % _objs.Count;
            _objs[_idx].SetActive(true);
            _next = Time.time + FrameTime;
        }
    }
    
    public void Play() {
        // Playing while already active is ignored, so the frame timer is not restarted.
        if (gameObject.activeSelf)
            return;
        _next = Time.time + FrameTime;
        // Children are gathered once on first play; later plays resume from the frame left active
        // when stopped.
        if (_objs.Count == 0) {
            for (int i = 0; i < transform.childCount; i++) {
                _objs.Add(transform.GetChild(i).gameObject);
                _objs[i].SetActive(false);
            }
        }
        _objs[_idx].SetActive(true);
        gameObject.SetActive(true);
    }

    public void Stop() {
        gameObject.SetActive(false);
        _next = 0.0f;
    }
}
