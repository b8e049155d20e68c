// Stand-in for Unity's navigation agent, written from the game's calls; not Unity's code. There is no
// navigation mesh: the agent heads straight for its destination at its speed and stops within its
// stopping distance; the caller moves the body.
namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        public float speed = 1.5f, stoppingDistance;
        public Vector3 velocity;

        Vector3? _destination;
        bool _stopped;

        public Vector3 desiredVelocity
        {
            get
            {
                if (_stopped || _destination == null) return Vector3.zero;
                Vector3 d = _destination.Value - transform.position;
                d.y = 0f;
                return d.magnitude <= stoppingDistance ? Vector3.zero : d.normalized * speed;
            }
        }

        public bool SetDestination(Vector3 target)
        {
            _destination = target;
            return true;
        }

        public void ResetPath() { _destination = null; }
        public void Stop() { _stopped = true; }
        public void Resume() { _stopped = false; }
    }
}
