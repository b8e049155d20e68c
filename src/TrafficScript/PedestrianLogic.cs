/*
 * Logs the name of each collider entering its trigger.
 */
using UnityEngine;

public class PedestrianLogic : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
	}

	private void OnTriggerEnter(Collider col)
	{
		Debug.Log("PedestrianLogic:" + col.name);
	}
}
