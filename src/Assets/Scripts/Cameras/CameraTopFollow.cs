/*
 * Raises the camera and moves it along local z as the parent drivetrain speeds up, averaging the
 * last ten speed samples. Reset must run first, because LateUpdate does nothing without a
 * drivetrain.
 */
using UnityEngine;

public class CameraTopFollow : MonoBehaviour {
	public float MoveAmount;
	public float ZoomAmount;
	public float MaxSpeed= 10.0f;
	public float FOV= 60.0f;

	Transform _target;
	Drivetrain _drivetrain;
	Vector3 _pos;
	Transform _transf;
	float[] _smooth= new float[10];
	int _idx;

	void Awake() {
		_transf= transform;
	}
	
	public void Reset() {
		_drivetrain= GetComponentInParent<Drivetrain>();
		if (_drivetrain != null) {
			_target= _drivetrain.transform;
			// Captured local position is the zero-speed base that offsets are added to.
			_pos= _transf.localPosition;
		}
		GetComponent<Camera>().fieldOfView= FOV;
	}

	void LateUpdate() {
		if (_drivetrain != null) {
			_idx= (_idx + 1) % _smooth.Length;
			// Lerp clamps velo / MaxSpeed to the range 0 to 1, so a velo of 5 with MaxSpeed 10
			// stores 0.5 in the ring buffer.
			_smooth[_idx]= Mathf.Lerp(0.0f, 1.0f, _drivetrain.velo / MaxSpeed);

			float lerp= 0.0f;
			foreach (float f in _smooth) {
				lerp+= f;
			}
			lerp/= _smooth.Length;

			Vector3 pos= _pos;
			pos.y+= ZoomAmount * lerp;
			pos.z+= MoveAmount * lerp;

			_transf.localPosition= pos;
		}
	}
}
