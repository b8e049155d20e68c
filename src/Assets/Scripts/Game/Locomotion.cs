using UnityEngine;

// Drives a character's Animator from its walk: the speed and the turn it makes.
public class Locomotion
{
	readonly Animator _animator;

	public Locomotion(Animator animator)
	{
		_animator = animator;
	}

	public void Do(float speed, float direction)
	{
		_animator.SetFloat("Speed", speed);
		_animator.SetFloat("Direction", direction);
	}
}
