using UnityEngine;

// Lights the brake lamps' material while the vehicle brakes.
public class BrakeLights : MonoBehaviour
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
		if (_mat != null && _car != null)
			_mat.SetFloat("_Intensity", _car.brakeInput > 0f ? 1f : 0f);
	}
}
