/*
 * Lets an NPC sit into or stand from a car under root motion. StartSitCarAnimation sets the SitCar
 * flag and pauses base movement; the matching completion callback releases control, and a finished
 * sit also sets Safe.
 */
using UnityEngine;

public class NPCTaxiMovement : NPCMovement {
    
    public Transform LookTarget;
    
    private bool _animatorMoving;
    private bool _standing;
    private bool _safe;

    public bool Safe {
        get { return _safe; }
        set { _safe = value; }
    }

    protected override void OnAnimatorMove() {
        if (_animatorMoving) {
            _transf.Translate(_animator.deltaPosition);
            _transf.rotation = _animator.rootRotation;
        }
        else base.OnAnimatorMove();
    }

    public void OnCarSitCompleted() {
        // A sit completion is ignored if the last call asked to stand.
        if (_standing)
            return;
        
        _animatorMoving = false;
        _safe = true;
    }

    public void OnCarStandCompleted() {
        if (!_standing)
            return;
        
        _animatorMoving = false;
    }

    public void StartSitCarAnimation(bool sit) {
        _animatorMoving = true;
        _standing = !sit;
        
        _animator.SetFloat("Speed", 0.0f);
        _animator.SetFloat("Direction", 0.0f);
        _animator.SetBool("SitCar", sit);
    }
    
    protected override void Update() {
        // Base movement is skipped while the animation moves the NPC.
        if (_animatorMoving) return;
        base.Update();
    }
}
