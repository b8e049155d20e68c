using UnityEngine;

// Turns a character into a ragdoll and back: its animator stops, the skeleton's bodies go loose and take the hit.
public class RagdollHelper : MonoBehaviour
{
	public GameObject SkeletonRoot;

	bool _ragdolled;

	public bool Ragdolled
	{
		get { return _ragdolled; }
		set
		{
			_ragdolled = value;
			Animator animator = GetComponent<Animator>();
			if (animator != null)
				animator.enabled = !value;
			setKinematic(!value);
		}
	}

	public void setKinematic(bool kinematic)
	{
		foreach (Rigidbody body in Bodies())
			body.isKinematic = kinematic;
	}

	public void UpdateColliders()
	{
		foreach (Collider c in SkeletonRoot.GetComponentsInChildren<Collider>(true))
			c.enabled = _ragdolled;
	}

	public void AddForce(Vector3 force, string part)
	{
		Transform bone = SSTools.FindChildTransform(part, SkeletonRoot.transform, true);
		Rigidbody body = bone != null ? bone.GetComponent<Rigidbody>() : null;
		if (body != null)
			body.velocity += force / body.mass;
	}

	Rigidbody[] Bodies()
	{
		return SkeletonRoot != null ? SkeletonRoot.GetComponentsInChildren<Rigidbody>(true) : new Rigidbody[0];
	}
}
