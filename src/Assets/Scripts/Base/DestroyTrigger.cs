/*
 * Destroys the game object of anything that enters this trigger.
 */
using UnityEngine;

public class DestroyTrigger : MonoBehaviour
{
	public DestroyTrigger ()
	{
	}

	void OnTriggerEnter (Collider other)
	{
		Destroy (other.gameObject);
	}
}
