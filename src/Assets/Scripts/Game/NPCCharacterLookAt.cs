/*
 * Drives the Animator's look-at IK so the character turns its head toward a point. With
 * LookAtTarget set, the weight eases in at two units per second while the target is within
 * LookAtDistance and eases out beyond it. Otherwise, given another look-at point, the weight first
 * fades to zero on the previous point and then rises on the new one.
 */
using UnityEngine;

public class NPCCharacterLookAt : MonoBehaviour {
    public Transform LookAtTarget;
    public float LookAtDistance = 20f;
    
    private Transform _transf;
    private Animator _animator;
    private float _lookAtWeight;
    private Transform _otherLookAtPosition;
    private Transform _prevLookAtPosition;
    private bool _lookTransition;
    
    void Start() {
        _transf = transform;
        _animator = GetComponent<Animator>();
    }

    void OnAnimatorIK(int layerIndex) {
        if (LookAtTarget) {
            // Squared lengths avoid a square root; with LookAtDistance 20 the target counts as
            // near up to a squared distance of 400.
            if (LookAtDistance * LookAtDistance >= (_transf.position - LookAtTarget.position).sqrMagnitude) {
                _lookAtWeight = Mathf.MoveTowards(_lookAtWeight, 1.0f, Time.deltaTime * 2.0f);
                _animator.SetLookAtPosition(LookAtTarget.position);
                // Body is weighted half, head fully, eyes not at all, with a clamp of 0.5.
                _animator.SetLookAtWeight(_lookAtWeight, 0.5f, 1.0f, 0.0f, 0.5f);
            }
            else {
                _lookAtWeight = Mathf.MoveTowards(_lookAtWeight, 0.0f, Time.deltaTime * 2.0f);
                // The position is still set so the head eases away from the target instead of
                // snapping.
                _animator.SetLookAtPosition(LookAtTarget.position);
                _animator.SetLookAtWeight(_lookAtWeight, 0.5f, 1.0f, 0.0f, 0.5f);
            }
        }
        else if (_otherLookAtPosition != null) {
            if (_lookTransition) {
                if (_prevLookAtPosition != null) {
                    _animator.SetLookAtPosition(_prevLookAtPosition.position);
                    _lookAtWeight = Mathf.MoveTowards(_lookAtWeight, 0.0f, Time.deltaTime * 2.0f);
                    _animator.SetLookAtWeight(_lookAtWeight, 0.5f, 1.0f, 0.0f, 0.5f);
                    // MoveTowards lands exactly on zero, after which the next frame starts fading
                    // in toward the new point.
                    if (_lookAtWeight == 0.0f)
                        _lookTransition = false;

                }
                else
                    _lookTransition = false;
            }
            else {
                _animator.SetLookAtPosition(_otherLookAtPosition.position);
                _lookAtWeight = Mathf.MoveTowards(_lookAtWeight, 1.0f, Time.deltaTime * 2.0f);
                _animator.SetLookAtWeight(_lookAtWeight, 0.5f, 1.0f, 0.0f, 0.5f);
            }
        }
    }
}
