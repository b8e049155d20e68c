/*
 * Each physics step, sets the particle system's gravity, lifetime and emission from the object's
 * squared displacement over deltaTime, averaged with the previous value. Speeds of 5 or more give
 * the limit values.
 */
using UnityEngine;

public class ParticleVeloManager : MonoBehaviour
{
	private Vector3 _pos;

	private Transform _transf;

	private ParticleSystem _ps;

	private float _prevSpd;

	private void Start()
	{
		_transf = transform;
		_ps = GetComponent<ParticleSystem>();
		_pos = _transf.position;
	}

	private void FixedUpdate()
	{
		float spd = (_pos - _transf.position).sqrMagnitude / Time.deltaTime;
		spd += _prevSpd;
		spd /= 2f;
		_prevSpd = spd;
		_pos = _transf.position;
		_ps.gravityModifier = Mathf.Lerp(0.2f, 1.5f, spd / 5f);
		_ps.startLifetime = Mathf.Lerp(3f, 1f, spd / 5f);
		_ps.emissionRate = Mathf.Lerp(100f, 300f, spd / 5f);
	}
}
