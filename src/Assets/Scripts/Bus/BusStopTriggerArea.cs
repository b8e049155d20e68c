/*
 * Manages the passengers waiting at one bus stop. Initialize places them on free waiting spots,
 * reusing recycled NPCs before instantiating prefabs. Enter picks a random subset for a boarding
 * bus. RemovePassenger and AddPassenger keep the list and each NPC's Tag back-reference in step.
 * Knocked-over passengers are tracked separately and put back on spots when the stop is disabled.
 * Update hides every passenger while the main camera is more than 60 units away.
 */
using System.Collections.Generic;
using UnityEngine;

public class BusStopTriggerArea : MonoBehaviour {
	public NPCMovement[] Avatars;
	public NPCMovementTarget[] WaitingSpots;
	public GameObject StopEffect;

	List<NPCMovement> _passengers;
	List<NPCMovement> _knockedPassengers;
	Transform _transf;
	float _visTime;
	/// <summary>
	/// True until Initialize fills the stop, and set true again on disable.
	/// </summary>
	bool _reset;
	bool _visible= true;
	/// <summary>
	/// Passengers recycled on disable, which Initialize reuses before instantiating new ones.
	/// </summary>
	BetterList<NPCMovement> _passengerCache= new BetterList<NPCMovement>();

	public List<NPCMovement> Passengers {
		get { return _passengers; }
	}

	public bool Reset {
		get { return _reset; }
	}
	
	void Awake() {
		_knockedPassengers= new List<NPCMovement>();
		_passengers= new List<NPCMovement>();
		_transf= transform;
		_reset= true;
		StopEffect.SetActive(false);
	}

	void Update() {
		// Checked every fifth frame against the squared distance. _visTime holds each visibility
		// switch for half a second so it cannot flip straight back.
		if (Time.frameCount % 5 == 0) {
			if (Camera.main != null && Time.time > _visTime) {
				float dist= (Camera.main.transform.position - _transf.position).sqrMagnitude;
				if (_visible && dist > 60.0f * 60.0f) {
					_visTime= Time.time + 0.5f;
					_visible= false;
					foreach (NPCMovement nm in _passengers) {
						nm.gameObject.SetActive(false);
					}
					foreach (NPCMovement nm in _knockedPassengers) {
						nm.gameObject.SetActive(false);
					}
				}
				if (!_visible && dist < 60.0f * 60.0f) {
					_visTime= Time.time + 0.5f;
					_visible= true;
					foreach (NPCMovement nm in _passengers) {
						nm.gameObject.SetActive(true);
					}
					foreach (NPCMovement nm in _knockedPassengers) {
						nm.gameObject.SetActive(true);
					}
				}
			}
		}
	}

	public void Initialize(GameObject[] passengers) {
		// Up to four passengers are placed: the first always, and each of the others with a 60%
		// chance.
		for (int cc= 0; cc < 4; cc++) {
			if (cc == 0 || Random.value <= 0.6f) {
				NPCMovementTarget target= GetFreeWaitTarget();
				if (target) {
					if (_passengerCache.Count > 0) {
						NPCMovement nm= _passengerCache.Pop();
						nm.LastTarget= target;
						nm.transform.position= target.transform.position;
						nm.transform.rotation= target.transform.rotation;
						nm.gameObject.SetActive(true);
						_passengers.Add(nm);
					}
					else {
						int index= Random.Range(0, passengers.Length);
						GameObject go= Instantiate(passengers[index], target.transform.position, 
							target.transform.rotation);
						go.transform.parent= transform;
						NPCMovement nm= go.GetComponent<NPCMovement>();
						nm.LastTarget= target;
						_passengers.Add(nm);
						nm.GetComponent<Tag>().ObjectValue= this;
					}
				}
			}
		}
		_reset= false;
	}

	/// <summary>
	/// Refills the caller's list instead of allocating one. The first passenger is always chosen
	/// and each other passenger with an 80% chance, stopping once availableRoom reaches zero.
	/// Chosen NPCs stay in Passengers until RemovePassenger is called.
	/// </summary>
	public List<NPCMovement> Enter(List<NPCMovement> lst, int availableRoom) {
		lst.Clear();
		for (int cc= 0; cc < Passengers.Count; cc++) {
			NPCMovement npc= Passengers[cc];
			if (availableRoom == 0) {
				return lst;
			}
			if (cc == 0 || Random.value <= 0.8f) {
				lst.Add(npc);
				availableRoom--;
			}
		}
		return lst;
	}

	public void RemovePassenger(NPCMovement npc) {
		npc.GetComponent<Tag>().ObjectValue= null;
		_passengers.Remove(npc);
	}

	/// <summary>
	/// Duplicates are ignored; a new passenger is reparented under this stop.
	/// </summary>
	public void AddPassenger(NPCMovement npc) {
		if (!_passengers.Contains(npc)) {
			npc.GetComponent<Tag>().ObjectValue= this;
			_passengers.Add(npc);
			npc.transform.parent= transform;	// set me as parent
		}
	}

	public void AddKnockedPassenger(NPCMovement npc) {
		if (!_knockedPassengers.Contains(npc)) {
			_knockedPassengers.Add(npc);
		}
	}

	/// <summary>
	/// Ragdoll is switched off, the collider enabled and the skeleton moved to layer 10 for each
	/// knocked passenger, which is then placed on a spot. Stops at the first null spot, and does
	/// not re-add the NPC to _passengers.
	/// </summary>
	public void ResetKnockedPassengers() {
		foreach (NPCMovement npc in _knockedPassengers) {
			NPCMovementTarget target= GetFreeWaitTarget();
			if (target == null) {
				break;
			}
			npc.GetComponent<Tag>().ObjectValue= this;
			RagdollHelper rh= npc.GetComponent<RagdollHelper>();
			rh.Ragdolled= false;
			npc.GetComponent<Collider>().enabled= true;
			NGUITools.SetLayer(rh.SkeletonRoot, 10);	// Characters
			npc.transform.position= target.transform.position;
			npc.transform.rotation= target.transform.rotation;
		}
	}

	/// <summary>
	/// Spots not held as LastTarget by a current passenger. When all are taken, it falls back to
	/// any random spot, which may already be occupied.
	/// </summary>
	public NPCMovementTarget GetFreeWaitTarget() {
		List<NPCMovementTarget> lst= new List<NPCMovementTarget>(WaitingSpots);
		foreach (NPCMovement nm in _passengers) {
			lst.Remove(nm.LastTarget);
		}
		if (lst.Count == 0) {
			lst.Add(WaitingSpots[Random.Range(0, WaitingSpots.Length)]);
		}
		return lst[Random.Range(0, lst.Count)];
	}

	/// <summary>
	/// Passengers are cached and cleared before ResetKnockedPassengers, so knocked ones see every
	/// spot as free. Knocked passengers are not cached.
	/// </summary>
	void OnDisable() {
		_reset= true;
		StopEffect.SetActive(false);
		foreach (NPCMovement npc in _passengers) {
			_passengerCache.Add(npc);
		}
		_passengers.Clear();
		ResetKnockedPassengers();
		_knockedPassengers.Clear();
	}
}
