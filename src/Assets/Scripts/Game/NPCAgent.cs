/*
 * Drives a NavMesh pedestrian that wanders between target points. Awake caches components,
 * remembers the child tagged "Skeleton" and picks random skin and clothing materials from the
 * sibling NPCMovement's arrays. StartNavigation or Resume launches NavigateNextDestination, which
 * waits a random delay, claims an available NPCAgentTarget and hands its position to the
 * NavMeshAgent. Update feeds the agent's desired velocity into Locomotion while the target is
 * beyond stopping distance; on arrival it turns to the target's rotation and then starts the next
 * leg. OnAnimatorMove feeds root motion back into the agent, and Suspend/Resume toggle the
 * skeleton, animator and agent together.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.AI;

public class NPCAgent : MonoBehaviour {

    /// <summary>
    /// Either several target transforms, or one parent whose children are the targets (see
    /// GetRandomDestination).
    /// </summary>
    public Transform[] Destinations;
    public float DestinationDelayMin = 1.0f;
    public float DestinationDelayMax = 5.0f;
    /// <summary>
    /// Set when a target is claimed and cleared once the agent has arrived and turned to face it;
    /// null means no leg is under way.
    /// </summary>
    private Transform _currentDestination;
    private NPCAgentTarget _target;

    private Transform _transf;
    private bool _waiting;
    private RagdollHelper _ragdoll;
    private NavMeshAgent _agent;
    private Animator _animator;
    private Locomotion _loco;
    private bool _initialized;
    private GameObject _skeletonRoot;
    private bool _suspended;
    
    private void Awake() {
        _transf = transform;
        _animator = GetComponent<Animator>();
        _loco = new Locomotion(_animator);
        _agent = GetComponent<NavMeshAgent>();
        _ragdoll = GetComponent<RagdollHelper>();

        // Only the first direct child tagged "Skeleton" is kept.
        for(int i = 0; i < _transf.childCount; i++) {
            if (_transf.GetChild(i).tag == "Skeleton") {
                _skeletonRoot = _transf.GetChild(i).gameObject;
                break;
            }
        }

        NPCMovement movement = GetComponent<NPCMovement>();
        SkinnedMeshRenderer renderer = GetComponentInChildren<SkinnedMeshRenderer>();
        Material[] mats = renderer.sharedMaterials;
        // Slot 0 takes the skin and slot 1 the clothing, so the renderer needs at least two
        // material slots and both arrays need entries.
        mats[0] = movement.Skins[Random.Range(0, movement.Skins.Length)];
        mats[1] = movement.Clothes[Random.Range(0, movement.Clothes.Length)];
        renderer.sharedMaterials = mats;
    }
    
    public Animator Animator {
        get { return _animator; }
    }
    
    private void Start() {
    }

    public void Initialize() {
        _initialized = true;
    }
    
    void Update() {
        if (!_initialized)
            Initialize();

        if (_suspended)
            return;

        if (_animator == null)
            return;
        
        // Set by Wait for one second; the NPC idles in place but keeps its path.
        if (_waiting) {
            _loco.Do(0.0f, 0.0f);
            return;
        }

        if (IsMoving()) {
            float speed = _agent.desiredVelocity.magnitude;
            // Rotating the world-space desired velocity into local space makes Atan2(x, z) the
            // signed heading relative to facing: a velocity straight to the right, (1, 0, 0)
            // locally, gives 90 degrees.
            Vector3 v = Quaternion.Inverse(_transf.rotation) * _agent.desiredVelocity;
            float angle = Mathf.Atan2(v.x, v.z) * 180.0f / 3.14159f;
            _loco.Do(speed, angle);
        } else {
            if (_currentDestination != null) {
                _agent.ResetPath();
                // Turns at 20 degrees per second, so a 90-degree mismatch takes about 4.4 s to
                // fall under the 2-degree threshold.
                _transf.rotation = Quaternion.RotateTowards(_transf.rotation, _currentDestination.rotation, Time.deltaTime * 20.0f);
                if (Quaternion.Angle(_transf.rotation, _currentDestination.rotation) < 2.0f) {
                    // Clearing this before starting the coroutine keeps later frames from starting
                    // another one while the delay runs.
                    _currentDestination = null;
                    StartCoroutine(NavigateNextDestination());
                }
            }
            _loco.Do(0.0f, 0.0f);
        }
    }

    private IEnumerator NavigateNextDestination() {
        if (Destinations.Length == 0)
            yield break;

        yield return new WaitForSeconds(Random.Range(DestinationDelayMin, DestinationDelayMax));

        NPCAgentTarget target = GetNextDestination();
        if (target != null) {
            // The previous target is released only once a new one has been found, so the agent
            // holds a claim on at most one target.
            if (_target != null) {
                _target.RemoveAgent(this);
            }
            _target = target;
            _target.AddAgent(this);

            _currentDestination = _target.transform;
            // Suspend disables the agent; Resume reapplies this destination when it re-enables it.
            if (_agent.enabled) {
                _agent.SetDestination(_currentDestination.position);
            }
        } else {
            // When no free target was found, the coroutine restarts itself, so another random
            // delay passes before the next attempt.
            StartCoroutine(NavigateNextDestination());
        }        
    }

    private void OnAnimatorMove() {
        // Skips near-zero frame times so the division below cannot blow up.
        if (Time.deltaTime <= 0.0001f)
            return;

        // Animator root motion sets the agent's velocity, so the agent follows the walk animation.
        _agent.velocity = _animator.deltaPosition / Time.deltaTime;
        transform.rotation = _animator.rootRotation;
    }
    
    private bool IsMoving() {
        // Compares squared distances; the agent counts as moving while the claimed target is
        // farther away than stoppingDistance.
        return _target != null && (_target.transform.position - _transf.position).sqrMagnitude > (_agent.stoppingDistance * _agent.stoppingDistance);
    }

    private NPCAgentTarget GetNextDestination() {
        if (Destinations.Length == 0)
            return null;

        int safe = 0;
        NPCAgentTarget select = GetRandomDestination();

        if (select == null)
            return null;

        // Gives up after 100 extra random picks.
        while (!select.IsAvailable() && safe < 100) {
            select = GetRandomDestination();
            safe++;
        }
        if (select.IsAvailable()) {
            return select;
        } 
        return null;
    }

    private NPCAgentTarget GetRandomDestination() {
        // A single destination with two or more children is treated as a group, and one child is
        // picked; with zero or one child the transform itself is the target.
        if (Destinations.Length == 1 && Destinations[0].childCount > 1) {
            return Destinations[0].GetChild(Random.Range(0, Destinations[0].childCount)).GetComponent<NPCAgentTarget>();
        }
        return Destinations[Random.Range(0, Destinations.Length)].GetComponent<NPCAgentTarget>();
    }
    
    public bool IsWaiting() {
        return _waiting;
    }

    public void Wait() {
        // Calls made during a wait do not extend it; the wait ends one second after the first
        // call.
        if (_waiting)
            return;
        _waiting = true;
        StartCoroutine(DoWait());
    }

    public void StartNavigation() {
        StartCoroutine(NavigateNextDestination());
    }

    private IEnumerator DoWait() {
        yield return new WaitForSeconds(1);
        _waiting = false;
    }      

    public NPCAgentTarget Target {
        get {
            return _target;
        }
    }

    public void Suspend () {
        _suspended = true;
        // Hides the skeleton, stops animation and pathing, and disables this component so Update
        // stops running.
        _skeletonRoot.SetActive(false);
        _animator.enabled = false;
        if (_agent.enabled) {
            _agent.Stop();
            _agent.enabled = false;
        }
        this.enabled = false;
    }

    public void Resume() {
        _skeletonRoot.SetActive(true);
        // A ragdolled NPC gets its skeleton back but stays suspended.
        if (_ragdoll.Ragdolled)
            return;
        _suspended = false;
        _animator.enabled = true;
        _agent.enabled = true;
        this.enabled = true;
        _agent.Resume();
        // Without a pending target a new leg is chosen; otherwise the interrupted path is
        // requested again.
        if (_currentDestination == null) {
            StartCoroutine(NavigateNextDestination());
        } else {
            _agent.SetDestination(_currentDestination.position);
        }
    }
}
