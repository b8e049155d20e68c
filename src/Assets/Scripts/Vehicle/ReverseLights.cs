using UnityEngine;

// Lights the reversing lamps' material while the reverse gear is in.
public class ReverseLights : MonoBehaviour
{
	Material _mat;
	CarController _car;

	public void Initialize(Material mat)
	{
		_mat = mat;
		_car = GetComponent<CarController>();
	}

	void Update()
	{
		if (_mat != null && _car != null && _car.drivetrain != null)
			_mat.SetFloat("_Intensity", _car.drivetrain.gear == _car.drivetrain.firstReverse ? 1f : 0f);
	}
}
