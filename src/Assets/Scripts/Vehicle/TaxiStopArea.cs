/*
 * Runs a taxi stop that, in pickup mode, spawns or reuses a passenger at the spawn point and shows
 * a marker effect. Initialize arms the stop and enables its trigger. Reset parks the passenger
 * inactive under this object and disables the trigger. A BusTrigger entering or leaving toggles
 * the marker and posts a notification.
 */
using UnityEngine;

public class TaxiStopArea : MonoBehaviour
{
	public GameObject[] Passengers;
	public Transform SpawnPoint;
	public GameObject Effect;
    public LayerMask Ground;

	private GameObject _passenger;
	private bool _pickup;
	private bool _initialized;

	public GameObject Passenger { get { return _passenger; } }

	// Use this for initialization
	void Start ()
	{
		Effect.SetActive(false);
	}

	public void Initialize(bool pickup)
	{
		if(_initialized)
			return;

		_pickup = pickup;
		Effect.SetActive(true);

        if(pickup)
        {
			// Random.Range with ints excludes the upper bound, so any prefab index can be picked.
			if (_passenger == null)
                _passenger = Instantiate(Passengers[UnityEngine.Random.Range(0, Passengers.Length)], Vector3.zero, Quaternion.identity);
            else
            {
                RagdollHelper rhelper = _passenger.GetComponent<RagdollHelper>();
                if(rhelper.Ragdolled)
                {
                    rhelper.Ragdolled = false;
                }
            }

            _passenger.SetActive(true);
			_passenger.GetComponent<NPCTaxiMovement>().Initialize();
			_passenger.transform.parent = transform;

            // Takes a point one unit along SpawnPoint's own up axis and then restores SpawnPoint,
            // so the ray below starts above the ground.
            Vector3 originalpos = SpawnPoint.position;
            SpawnPoint.Translate(Vector3.up);
            Vector3 uppos = SpawnPoint.position;
            SpawnPoint.position = originalpos;

            RaycastHit hit;
            // Casts 2 units down against the Ground layers; a hit places the passenger 0.05 units
            // above the surface, otherwise it falls back to the spawn point's local position.
            if (Physics.Raycast(uppos, -Vector3.up, out hit, 2f, Ground.value))
            {
                _passenger.transform.position = hit.point;
                _passenger.transform.Translate(Vector3.up*0.05f);
            }
            else
            {
                _passenger.transform.localPosition = SpawnPoint.localPosition;
            }
			_passenger.transform.rotation = SpawnPoint.rotation;
        }

		// Enabling the collider lets the bus trigger callbacks below fire; Reset disables it
		// again.
		GetComponent<Collider>().enabled = true;
	}

	public void Reset()
	{
		_initialized = false;
		Effect.SetActive(false);
		if (_passenger != null)
		{
			_passenger.transform.parent = transform;
			RagdollHelper rh = _passenger.GetComponent<RagdollHelper>();
			NGUITools.SetLayer(rh.SkeletonRoot, 10);
            if(_passenger.GetComponent<Collider>())
                _passenger.GetComponent<Collider>().enabled = true;
			if (rh.Ragdolled)
			{
				rh.Ragdolled = false;
			}

			// Deactivated only after un-ragdolling, so it is not ragdolled when Initialize
			// reactivates it.
			_passenger.SetActive(false);

			NPCTaxiMovement npcm = _passenger.GetComponent<NPCTaxiMovement>();
			if (npcm)
			{
				npcm.SetTarget(null);
			}
		}
		GetComponent<Collider>().enabled = false;
	}

	void OnTriggerEnter(Collider other)
	{
		BusTrigger bt = other.GetComponent<BusTrigger>();
		if (bt != null)
		{
			Effect.SetActive(false);
			if (_passenger && _passenger.activeSelf)
				_passenger.GetComponent<NPCMovement>().StopWave();

            (GameManager.Instance() as BusGameManager).Notification.Add ("Destination reached, open door!", true);
		}
	}

	void OnTriggerExit(Collider other)
	{
		BusTrigger bt = other.GetComponent<BusTrigger>();
		if (bt != null)
		{
			// In pickup mode the marker returns only while the passenger is still parented to this
			// stop; in drop-off mode it always returns.
			if(_pickup)
			{
				if(_passenger != null && _passenger.transform.parent == transform)
				{
					Effect.SetActive(true);
				}
			}
			else
			{
				Effect.SetActive(true);
			}
		}
	}

	void OnDisable()
	{
		_initialized = false;
		Effect.SetActive(false);
	}
}
