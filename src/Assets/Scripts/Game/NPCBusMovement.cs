/*
 * Extends NPCMovement so an NPC can climb onto or jump off a truck under root motion. A Start call
 * raises the animator flag, zeroes Speed and Direction and stores the target; the matching
 * Completed callback then drops root motion, teleports the NPC to that target and begins it.
 */
using UnityEngine;

public class NPCBusMovement : NPCMovement {
    
    private bool _animatorMoving;
    private bool _climbing;
    private bool _jumping;
    private NPCMovementTarget _onTruckTarget;
    private NPCMovementTarget _offTruckTarget;

    /// <summary>
    /// Root motion replaces base movement only while a climb or jump animation is running.
    /// </summary>
    protected override void OnAnimatorMove() {
        if (_animatorMoving) {
            _transf.Translate(_animator.deltaPosition);
            _transf.rotation = _animator.rootRotation;
        } else {
            base.OnAnimatorMove();
        }
    }

    /// <summary>
    /// Returns early unless the last StartClimbAnimation call passed true, so an unrequested
    /// completion event does not move the NPC.
    /// </summary>
    public void OnClimbOnCompleted() {
        if (!_climbing)
            return;
        
        _animatorMoving = false;
        _animator.SetBool("Climb", false);
        
        _finaltarget = false;
        _target = _onTruckTarget;
        _transf.position = _target.transform.position;
        _target.Begin(this);
    }

    public void OnJumpOffCompleted() {
        if (!_jumping)
            return;
        
        _animatorMoving = false;
        _animator.SetBool("JumpOff", false);

        _target = _offTruckTarget;
        _finaltarget = false;
        _transf.position = _target.transform.position;
        _target.Begin(this);
    }

    public void StartClimbAnimation(bool climb, NPCMovementTarget target) {
        _animatorMoving = true;
        _climbing = climb;
        
        _animator.SetFloat("Speed", 0.0f);
        _animator.SetFloat("Direction", 0.0f);
        _animator.SetBool("Climb", climb);

        _onTruckTarget = target;
    }

    public void StartJumpAnimation(bool jump, NPCMovementTarget target) {
        _animatorMoving = true;
        _jumping = jump;

        _animator.SetFloat("Speed", 0.0f);
        _animator.SetFloat("Direction", 0.0f);
        _animator.SetBool("JumpOff", jump);

        _offTruckTarget = target;
    }
}
