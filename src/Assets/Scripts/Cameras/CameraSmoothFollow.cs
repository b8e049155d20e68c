/*
 * Keeps a chase camera behind and above a moving target, letting a touch drag orbit it sideways
 * and pulling it in when geometry blocks the view. Each LateUpdate estimates the target's flat
 * velocity from its last position, turns that heading into a wanted yaw, and damps yaw and height
 * toward it. Touch orbiting can override the yaw for a while. A ray from the target to the ideal
 * camera spot sets the wanted distance and height that later frames ease toward. Reset snaps all
 * of this at once by briefly raising the damping values and running one LateUpdate.
 */
using UnityEngine;

public class CameraSmoothFollow : MonoBehaviour {
	public Transform Target;
	public float Distance= 10.0f;
	public float Height= 5.0f;
	public float TargetHeightRatio= 0.5f;
	public float HeightDamping= 2.0f;
	public float RotationDamping= 3.0f;
	public bool FollowVelocity= true;
	public float VelocityDamping= 5.0f;
	public LayerMask CollisionLayers;
	public bool Orbit= true;
	public bool AutoRotateBack= true;
	public float FOV= 45.0f;

	float _wantedRotationAngle;
	float _mouseX;
	float _mouseY;
	float _orbitTime;

	Vector3 _lastPos= Vector3.zero;
	Vector3 _currentVelocity= Vector3.zero;
	Transform _transf;

	int _orbitFingerId= -1;
	bool _orbitActive;
	bool _lockWhenOrbited;
	bool _orbited;

	float _sensitivity= 768.0f;
	Vector2 _lastTouchPos;

	float _dist;
	float _wantedDistance;
	float _wantedHeight;

	public bool LockWhenOrbited {
		// Clearing _orbited means a lock only takes effect after a new orbit gesture.
		set { _orbited= false;
			_lockWhenOrbited= value;
		}
	}

	void Start() {
		_transf= transform;
		_sensitivity= ((Screen.width / 5) * 4) - (Screen.width / 5);
	}

	public void Reset() {
		if (Target) {
			_lastPos= Target.position;
			_wantedRotationAngle= Target.eulerAngles.y;
			_currentVelocity= Target.forward * 2.0f;
			_dist= Distance;
			_wantedHeight= Target.position.y + Height;
			_wantedDistance= Distance;

			// force
			float org_HeightD= HeightDamping;
			float org_RotationD= RotationDamping;
			float org_VelocityD= VelocityDamping;

			// With damping 1000, each Lerp factor clamps to 1, so this LateUpdate lands on the
			// wanted pose at once. It does nothing if deltaTime is zero.
			HeightDamping= 1000.0f;
			RotationDamping= 1000.0f;
			VelocityDamping= 1000.0f;
			LateUpdate();

			HeightDamping= org_HeightD;
			RotationDamping= org_RotationD;
			VelocityDamping= org_VelocityD;
		}
	}

	void LateUpdate() {
		if (!Target) {
			return;
		}
		if (Time.deltaTime == 0.0f) {
			return;
		}

		Vector3 velocity= (Target.position - _lastPos) / Time.deltaTime;
		velocity.y= 0.0f;

		// Slow or stationary motion, below about 0.84 units per second, leaves the heading
		// unchanged so jitter cannot spin the camera.
		if (velocity.sqrMagnitude > 0.7f) {
			_currentVelocity= Vector3.Lerp(_currentVelocity, velocity, VelocityDamping * Time.deltaTime);
			_wantedRotationAngle= Mathf.Atan2(_currentVelocity.x, _currentVelocity.z) * Mathf.Rad2Deg;
		}
		_lastPos= Target.position;


		if (!FollowVelocity) {
			//Get the temporary rotation angle which is relevant only for the following calculations
			_wantedRotationAngle= Target.eulerAngles.y;
		}
		//Calculate new distance to the target
		_dist= Mathf.MoveTowards(_dist, _wantedDistance, Time.deltaTime * HeightDamping * 3.0f);

		//Calculate the target height 
		float wantedHeight= _wantedHeight;
		//Calculate the actual rotation angle
		float currentRotationAngle= _transf.eulerAngles.y;
		//Save the actual height
		float currentHeight= _transf.position.y;


		//Calculate smooth rotation angle value between the actual angle and the wanted one
		currentRotationAngle= Mathf.LerpAngle(currentRotationAngle, _wantedRotationAngle, RotationDamping * Time.deltaTime);

		//Calculate new smooth height value between the actual height and the wanted one
		currentHeight= Mathf.Lerp(currentHeight, wantedHeight, HeightDamping * Time.deltaTime);


		//Calculate a vector with the length and rotation of the new calculated distance (without heigth)
		Quaternion rotChange= Quaternion.Euler(0.0f, currentRotationAngle, 0.0f);

		Vector3 labelTarget= Target.position;
		Quaternion labelRot= rotChange;


		if (Orbit) {
			if (Input.touchCount > 0) {
				foreach (Touch touch in Input.touches) {
					if (touch.phase == TouchPhase.Began) {
						if (touch.position.x > Screen.width / 5 && touch.position.x < (Screen.width / 5) * 4) {
							// An orbit touch must begin in the middle three fifths horizontally
							// and between 40% and 80% of the height. The orbit yaw starts from the
							// camera's current yaw so there is no jump.
							if (touch.position.y > Mathf.RoundToInt(Screen.height * 0.4f) && touch.position.y < (Screen.height / 5) * 4 && _orbitFingerId == -1) {
								_mouseX= _transf.eulerAngles.y;
								_mouseY= _transf.eulerAngles.x;
								_orbitActive= true;
								_orbitFingerId= touch.fingerId;
								_orbitTime= Time.time;
								_lastTouchPos= touch.position;
								_orbited= true;
								break;
							}
						}
					}
					else if (touch.phase == TouchPhase.Moved) {
						if (touch.fingerId == _orbitFingerId) {
							_orbitTime= Time.time;

							// Only horizontal drag is used; the pitch read into _mouseY does not
							// affect the camera.
							float rotH= (touch.position.x - _lastTouchPos.x) * 180.0f / _sensitivity;

							_lastTouchPos= touch.position;

							_mouseX+= rotH;
						}
					}
					else if ((touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) && touch.fingerId == _orbitFingerId) {
						_orbitActive= false;
						_orbitFingerId= -1;
					}
				}
			}
		

			// Orbit yaw holds while the finger is down, for 1.5 seconds after the last drag,
			// always when AutoRotateBack is off, or after any orbit when locked.
			if (_orbitActive || (Time.time - _orbitTime < 1.5f) || !AutoRotateBack || (_lockWhenOrbited && _orbited)) {
				currentRotationAngle= _transf.eulerAngles.y;
				currentRotationAngle= Mathf.LerpAngle(currentRotationAngle, _mouseX, Time.deltaTime * 4.0f);

				labelRot= Quaternion.Euler(0.0f, currentRotationAngle, 0.0f);
			}
			else {
				_mouseX= 0.0f;
			}
		}

		Vector3 pos= labelTarget;
		// pos is the undamped ideal spot at full Distance and Height, used only for the obstacle
		// ray; the camera itself goes to labelTarget at the eased distance and height.
		pos-= labelRot * Vector3.forward * Distance;

		labelTarget-= labelRot * Vector3.forward * _dist;

		float actualDist= (Target.position - labelTarget).magnitude;

		pos.y= Target.position.y + Height;
		labelTarget.y= currentHeight;

		float newDist= (Target.position - labelTarget).magnitude;

		//move closer, check obstacles first
		RaycastHit hit;
		if (Physics.Raycast(Target.position, pos - Target.position, out hit, (pos - Target.position).magnitude, CollisionLayers)) {
			if (!hit.collider.isTrigger) {	// special collider not blocking the camera
				Debug.DrawLine(Target.position, hit.point, Color.red);
				float dist= (Target.position - _transf.position).magnitude;
				// Obstacle results set the wanted values, which later frames ease toward.
				// Horizontal distance follows from the hit by Pythagoras: a hit 5 away and 3
				// higher than the target gives 4.
				_wantedHeight= hit.point.y;
				float heightdiff= hit.point.y - Target.position.y;
				_wantedDistance= Mathf.Sqrt((hit.distance * hit.distance) - (heightdiff * heightdiff));
			}
		}
		else {
			_wantedDistance= Distance;
			_wantedHeight= Target.position.y + Height;
		}

		Vector3 looktarget= Target.position + Vector3.up * Height * TargetHeightRatio;
		// When the camera sits below the normal aim point, the aim point is set just under the
		// camera so the view tilts slightly down instead of up.
		if (labelTarget.y < looktarget.y) {
			looktarget.y= labelTarget.y - 0.2f;
		}

		_transf.position= labelTarget;
		_transf.LookAt(looktarget);
	}

	/// <summary>
	/// The field of view is applied on every enable.
	/// </summary>
	void OnEnable() {
		GetComponent<Camera>().fieldOfView= FOV;
	}
}
