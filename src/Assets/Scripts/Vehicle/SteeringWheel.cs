using UnityEngine;

// Turns the cab's steering wheel with the vehicle's steering.
public class SteeringWheel : MonoBehaviour
{
	public CarController carController;
	public float MaxAngle = 450f;

	Quaternion _rest;

	void Awake()
	{
		_rest = transform.localRotation;
	}

	void Update()
	{
		if (carController != null)
			transform.localRotation = _rest * Quaternion.Euler(0f, 0f, -carController.steering * MaxAngle);
	}
}
