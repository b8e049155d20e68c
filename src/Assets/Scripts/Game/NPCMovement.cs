/*
 * Moves a CharacterController-driven NPC along a chain of NPCMovementTarget waypoints using
 * animator root motion. SetTarget schedules the first target after a random delay of up to 1.25 s
 * and defers further while a waving animation plays. Update then steers toward the current target,
 * asks it for the next one on arrival, and on the last target holds position, turns to the
 * target's rotation and invokes the stored finish callback. OnAnimatorMove applies root motion
 * through SimpleMove only while a target exists; with no target the NPC idles and may wave when
 * the main camera is near. Initialize, run from Start, randomizes materials and headwear, and
 * SetDead switches between ragdoll and animated states.
 */
using UnityEngine;

public class NPCMovement : MonoBehaviour {
    public float Speed = 2f;
    public bool Wave;
    public float IdleWaveDistance = 30.0f;
    public NPCMovementTarget Target;
    public Material[] Skins;
    public Material[] Clothes;
    public Collider HitTrigger;
    
    protected CharacterController _controller;
    protected Animator _animator;
    protected NPCMovementTarget _target;
    private NPCMovementTarget _lasttarget;
    protected Locomotion _loco;
    private vp_Timer _startTimer;
    private vp_Timer _lockTimer;
    private Transform _rightHandIK;
    private Transform _leftHandIK;
    protected Transform _transf;
    private bool _waving;
    private vp_Timer _waveTimer;
    private SSTools.CallbackArg _finishCallback;
    private object _finishArg;
    private bool _setTargetWaited;
    public float TurnSpeed = 180.0f;
    
    protected bool _dead;
    protected bool _finaltarget;
    protected Vector3 _finishpos;

    /// <summary>
    /// Passing true moves the skeleton to the KILLED layer, disables colliders and the animator,
    /// turns on the ragdoll and drops the target so Update only idles. Passing false reverses this
    /// and restores the FIGHTER layer only if the ragdoll was active.
    /// </summary>
    public virtual void SetDead(bool dead) {
        _dead = dead;
        if (_dead) {
            NGUITools.SetLayer(RH.SkeletonRoot, (int)LayerTable.KILLED);
            if (GetComponent<Collider>()) {
                GetComponent<Collider>().enabled = false;  
            }
            HitTrigger.enabled = false;
            RH.Ragdolled = true;
            RH.SkeletonRoot.SetActive(true);
            Animator.enabled = false;

            // Stops the pending stuck-recovery teleport from moving the corpse.
            if (_lockTimer) {
                _lockTimer.Cancel();
                _lockTimer = null;
            }

            _target = null;
        } else {
            RagdollHelper rh = RH;
            if (rh) {
                if (rh.Ragdolled) {
                    rh.Ragdolled = false;
                    NGUITools.SetLayer(rh.SkeletonRoot, (int)LayerTable.FIGHTER);
                }
                GetComponent<Collider>().enabled = true;
            }
            HitTrigger.enabled = true;
            HitTrigger.transform.localPosition = Vector3.zero;
            Animator.enabled = true;
        }
    }

    protected RagdollHelper _rh;
    /// <summary>
    /// Looked up lazily on first use and cached.
    /// </summary>
    public RagdollHelper RH {
        get {
            if (_rh == null) {
                _rh = GetComponent<RagdollHelper>();
            }
            return _rh;
        }
    }
    
    public Transform LeftHandIK {
        get { return _leftHandIK; }
        set { _leftHandIK = value; }
    }
    
    public Transform RightHandIK {
        get { return _rightHandIK; }
        set { _rightHandIK = value; }
    }
    
    public void SetAnimatorVariable(string name, bool value) {
        _animator.SetBool(name, value);
    }
    
    public Animator Animator {
        get {
            if (_animator == null) {
                _animator = GetComponent<Animator>();
            }
            return _animator;
        }
    }

    public Transform Transf {
        get { return _transf; }
    }
    
    protected virtual void Awake() {
        _transf = transform;
    }

    /// <summary>
    /// The callback and argument stay stored after this call, so a later single-argument SetTarget
    /// still triggers them when its final target is finished.
    /// </summary>
    public void SetTarget(NPCMovementTarget target, SSTools.CallbackArg finishCallback, object arg) {
        _finishCallback = finishCallback;
        _finishArg = arg;
        SetTarget(target);
    }
    
    public void SetTarget(NPCMovementTarget target) {
        // Resets the retry flag so a fresh request goes straight to _SetTarget unless waving is
        // detected.
        _setTargetWaited = false;
        _finaltarget = false;
        // Cancels any start still pending, so only the latest request takes effect.
        if (_startTimer) {
            _startTimer.Cancel();
            _startTimer = null;
        }
        
        if (target != null) {
            _startTimer = vp_Timer.In(Random.Range(0.0f, 1.25f), DoSetTarget, target, 1, 0.0f);
        } else {
            // A null target clears the current one immediately, with no delay.
            _target = target;
        }
    }
    
    protected void DoSetTarget(object arg) {
        // On an inactive object the scheduled target is dropped, not retried.
        if (!gameObject.activeSelf)
            return;
    
        NPCMovementTarget target = arg as NPCMovementTarget;
        
        AnimatorStateInfo info = _animator.GetCurrentAnimatorStateInfo(0);
        AnimatorTransitionInfo transInfo = _animator.GetAnimatorTransitionInfo(0);
        AnimatorStateInfo nextinfo = _animator.GetNextAnimatorStateInfo(0);
        // Checks layer 0's current state, next state and both waving transitions; while any of
        // them matches, the request is retried every 0.1 s.
        if (!info.IsName("Waving") 
            && !nextinfo.IsName("Waving")
            && !transInfo.IsName("FromWavingToIdle")
            && !transInfo.IsName("FromIdleToWaving")) {
            // After at least one retry, the start waits another 0.1 s once waving has ended, so
            // the target begins up to about 0.2 s after the wave finishes.
            if (_setTargetWaited)
                _startTimer = vp_Timer.In(0.1f, _SetTarget, target);
            else
                _SetTarget(target);
        } else {
            _setTargetWaited = true;
            _startTimer = vp_Timer.In(0.1f, DoSetTarget, target);
        }
        
    }
    
    protected void _SetTarget(object args) {
        // Begin is told about this mover, and the target is recorded as LastTarget.
        _target = args as NPCMovementTarget;
        _target.Begin(this);
        _lasttarget = _target;
    }

    public NPCMovementTarget LastTarget {
        get {
            return _lasttarget;
        }
        set {
            _lasttarget = value;
        }
    }

    private void Start() {
        Initialize();
    }

    void OnDestroy() {
        if (_startTimer) {
            _startTimer.Cancel();
            _startTimer = null;
        }
        if (_lockTimer) {
            _lockTimer.Cancel();
            _lockTimer = null;
        }
        if (_waveTimer) {
            _waveTimer.Cancel();
            _waveTimer = null;
        }
    }

    protected virtual void Update() {
        if (_target != null) {
            Vector3 v = _target.transform.position;
            // Uses only the horizontal offset, so height differences never block arrival.
            v.y = _transf.position.y;
            Vector3 d = v - _transf.position;
            
            // Arrival means coming within MinDistance of the target; e.g. MinDistance 0.5 is
            // tested as a squared distance below 0.25.
            if (d.sqrMagnitude < _target.MinDistance * _target.MinDistance) {
                if (_target.ChangeParent && _transf.parent != _target.Parent) {
                    _transf.parent = _target.Parent;
                }
                // A waypoint that names a successor is finished and replaced at once, so the walk
                // continues without stopping.
                NPCMovementTarget newTarget = _target.GetNextTarget(this);               
                if (newTarget != null) {
                    _target.Finish(this);
                    _target = newTarget;
                    _target.Begin(this);
                    _lasttarget = _target;
                } else {
                    // On the first frame at the final target the position is recorded; for a
                    // BusFinalTarget the controller is disabled, which also makes CanAnimatorMove
                    // stop root motion.
                    if (!_finaltarget) {
                        if (_target is BusFinalTarget) {
                            _controller.enabled = false;
                        }
                        _finaltarget = true;
                        _finishpos = _transf.position;
                    }

                    _loco.Do(0.0f, 0.0f);
                    // Pinning the NPC to the recorded position each frame cancels any drift from
                    // root motion.
                    _transf.position = _finishpos;
                    if (_target.SnapFinalTarget) {
                        // Slides toward the target at 2 units per second; positionReached becomes
                        // true within 0.1 units (squared distance 0.01).
                        _transf.position = Vector3.MoveTowards(_transf.position, _target.transform.position, Time.deltaTime * 2.0f);
                        _finishpos = _transf.position;
                    }
                    bool positionReached = !_target.SnapFinalTarget || (_transf.position - _target.transform.position).sqrMagnitude < 0.01f;
                    _transf.rotation = Quaternion.RotateTowards(_transf.rotation, _target.transform.rotation, Time.deltaTime * TurnSpeed);
                    // Once the NPC faces the target within 2 degrees and is in place, the target
                    // is finished and cleared, so the callback fires only once.
                    if (Quaternion.Angle(_transf.rotation, _target.transform.rotation) < 2.0f && positionReached) {
                        _target.Finish(this);
                        _target = null;
                        if (_finishCallback != null) {
                            _finishCallback(_finishArg);
                        }
                    }
                }
            } else {
                // Signed angle to the target in local space: a target directly to the left gives
                // -90.
                Vector3 localDir = Quaternion.Inverse(_transf.rotation) * d;
                float deltaangle = Mathf.Atan2(localDir.x, localDir.z) * 180.0f / 3.14159f;
                // Angles within 5 degrees are ignored. Otherwise the turn per frame is capped at
                // TurnSpeed * deltaTime, e.g. 3 degrees at 180 deg/s and 60 fps; a smaller
                // remaining angle is used as is, keeping its sign.
                if (Mathf.Abs(deltaangle) > 5.0f) {
                    float addangle = Time.deltaTime * TurnSpeed;
                    if (Mathf.Abs(deltaangle) < addangle) {
                        addangle = deltaangle;
                    } else {
                        if (deltaangle < 0.0f)
                            addangle = -addangle;
                    }

                    _transf.Rotate(Vector3.up, addangle);
                }
                // Locomotion receives the angle measured before this frame's turn.
                _loco.Do(Speed, deltaangle);

                // If the controller moves slower than 0.2 units/s for 0.25 s, the NPC is
                // teleported onto the target; the timer is cancelled as soon as it moves faster
                // again.
                if (_controller.velocity.magnitude < 0.2f) {
                    if (!_lockTimer) {
                        _lockTimer = vp_Timer.In(0.25f, ()=> {
                            if(_target != null)
                                _transf.position = _target.transform.position;
                            _lockTimer = null;
                        });
                    }
                } else if (_lockTimer) {
                    _lockTimer.Cancel();
                    _lockTimer = null;
                }
            }
        } else {
            if (_loco != null)
                _loco.Do(0.0f, 0.0f);
            
            // Waving needs the Wave flag, no wave or wave timer in progress, and a main camera
            // within IdleWaveDistance (compared squared).
            if (Wave && !_waving && !_waveTimer && Camera.main) {
                if (((Camera.main.transform.position - _transf.position).sqrMagnitude <= IdleWaveDistance * IdleWaveDistance)) {
                    // After a random 0.5 to 2 s the Wave parameter is raised for 0.25 s, but only
                    // if no target was set in the meantime.
                    _waveTimer = vp_Timer.In(Random.Range(0.5f, 2.0f), () => {
                        if (_target == null) {
                            _waving = true;
                            _animator.SetBool("Wave", true);
                            _waveTimer = vp_Timer.In(0.25f, () => {
                                _waving = false;
                                _animator.SetBool("Wave", false);
                            });
                        }
                    });
                }
            }
        }
    }

    /// <summary>
    /// Clearing Wave as well stops any further idle waves, and the crossfade returns the animator
    /// to Idle at once.
    /// </summary>
    public void StopWave() {
        if (_waveTimer) {
            _waveTimer.Cancel();
            _waveTimer = null;
        }
        _waving = false;
        Wave = false;
        _animator.SetBool("Wave", false);
        _animator.CrossFade("Idle", 0.1f, 0);
    }

    /// <summary>
    /// Components and Locomotion are created only if missing, so repeated calls reuse them, though
    /// the target, materials and headwear are applied again.
    /// </summary>
    public void Initialize() {
        if (_controller == null) {
            _controller = GetComponent<CharacterController>();
        }
        if (_loco == null) {
            _loco = new Locomotion(Animator);
        }

        if (Target) {
            _target = Target;
            _target.Begin(this);
            _lasttarget = _target;
        }

        SkinnedMeshRenderer r = GetComponentInChildren<SkinnedMeshRenderer>();
         
        Material[] mats = r.sharedMaterials;
        // In low memory mode the shared materials are left unchanged.
        bool IsLowMemory = PTSGlobals.IsLowMemory();
        if (IsLowMemory == false) {
            if (Skins != null && Skins.Length > 0)
                mats[0] = Skins[Random.Range(0, Skins.Length)];
            if (Clothes != null && Clothes.Length > 0)
                mats[1] = Clothes[Random.Range(0, Clothes.Length)];
            r.sharedMaterials = mats;
        }
        
        // With the HAT special active, half of the NPCs show their "Hat" child. The others hide
        // every child of "Head" and enable one random child from index 1 up, e.g. index 1 to 3
        // when there are four.
        if ((PTSGlobals.Special & (int)PTSGlobals.Specials.HAT) != 0
            && Random.Range(0, 2) == 0) {
            
            Transform hat = SSTools.FindChildTransform("Hat", _transf, true);
            if (hat != null) {
                hat.gameObject.SetActive(true);
            }
        } else {
            Transform head = SSTools.FindChildTransform("Head", _transf, true);

            for(int i = 0; head != null && i < head.childCount; i++) {
                head.GetChild(i).gameObject.SetActive(false);
            }
            
            if (head != null && head.childCount > 1) {
                int r2 = Random.Range(1, head.childCount);
                Transform head2 = head.GetChild(r2);
                if (head2) {
                    head2.gameObject.SetActive(true);
                    Renderer r1 = head2.GetComponent<Renderer>();
                    // Headwear without a material takes material slot 1, the clothing.
                    if (r1.sharedMaterial == null)
                        r1.sharedMaterial = mats[1];
                }
            }
        }
        _finaltarget = false;
        _animator.speed = 1.0f;
        // A random start time keeps NPCs from animating in step with each other.
        _animator.ForceStateNormalizedTime(Random.Range(0.0f, 2.0f));
    }

    protected virtual void OnAnimatorMove() {
        // Root motion is applied only while a target exists and the controller is enabled;
        // otherwise the NPC stays put.
        if (!CanAnimatorMove())
            return;
        
        if(Time.deltaTime == 0)
            return;
        
        // SimpleMove takes a velocity, so the root delta is divided by frame time; the zero check
        // above avoids division by zero.
        _controller.SimpleMove(_animator.deltaPosition / Time.deltaTime);
        _transf.rotation = _animator.rootRotation;
    }

    public virtual bool CanAnimatorMove() {
        if (_controller == null)
            return false;
        if (!_controller.enabled) {
            return false;
        }
        if (_target == null) {
            return false;
        }
        return true;
    }
    
    void OnAnimatorIK(int layerIndex) {
        // Each hand with an IK transform set is pinned to it at full position and rotation weight.
        if (_rightHandIK != null) {
            _animator.SetIKPosition(AvatarIKGoal.RightHand, _rightHandIK.position);
            _animator.SetIKPositionWeight(AvatarIKGoal.RightHand, 1.0f);
            _animator.SetIKRotation(AvatarIKGoal.RightHand, _rightHandIK.rotation);
            _animator.SetIKRotationWeight(AvatarIKGoal.RightHand, 1.0f);
        }

        if (_leftHandIK != null) {
            _animator.SetIKPosition(AvatarIKGoal.LeftHand, _leftHandIK.position);
            _animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, 1.0f);
            _animator.SetIKRotation(AvatarIKGoal.LeftHand, _leftHandIK.rotation);
            _animator.SetIKRotationWeight(AvatarIKGoal.LeftHand, 1.0f);
        }
    }
}
