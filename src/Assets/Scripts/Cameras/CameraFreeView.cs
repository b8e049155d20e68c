/*
 * Drives a first-person look camera for a car that the player can turn by gamepad or by dragging
 * in the centre of the screen, and that drifts back to a rest pose. Awake stores the starting
 * angles as the default pose, and OnEnable calls Reset, which snaps to the assigned target's local
 * pose; Target must be set before the component is enabled. Each LateUpdate first picks a rest yaw
 * that leans into sustained steering, then gathers input into m_rotH and m_rotV. While looking has
 * happened within two seconds, or AutoRotateBack is off, the camera damps toward the clamped look
 * angles; otherwise it damps toward the rest pose.
 */
using UnityEngine;

public class CameraFreeView : MonoBehaviour {
	public float sensitivityH= 5.0f;
	public float sensitivityV= 5.0f;

	public float dampingH= 4.0f;
	public float dampingV= 4.0f;

	public float moveSpeed= 2.0f;
	public float moveDamping= 5.0f;

	public float minV= -30.0f;
	public float maxV= 50.0f;
	public float minH= -180.0f;
	public float maxH= 180.0f;
	public float FOV= 60.0f;
	public float LookTurnDegrees= 10.0f;
	public bool AutoRotateBack;

	Vector3 m_Pos= Vector3.zero;

	float m_rotH;
	float m_rotV;

	float _LookTime;
	Transform _transf;
	Transform _target;
	CarController _controller;
	float _restRotationX;
	float _restRotationY;
	float _defaultRotationX;
	float _defaultRotationY;
	float _lookStartTime;

	int _fingerId= -1;
	Vector2 _lastTouchPos;
	float _sensitivity= 768.0f;

	public Transform Target {
		set { _target= value; }
	}

	public CarController Controller {
		set { _controller= value; }
	}

	void Awake() {
		SetLocalEulerAngles(transform.localEulerAngles);
		_transf= transform;
		// Integer division gives three fifths of the screen width, e.g. 1920 becomes 384 * 4 - 384
		// = 1152; a drag across that many pixels turns the view 180 degrees.
		_sensitivity= ((Screen.width / 5) * 4) - (Screen.width / 5);

	}

	void OnEnable() {
		Reset();
	}

	/// <summary>
	/// The given angles become both the current look angles and the default rest pose, so later
	/// drift-back returns here.
	/// </summary>
	void SetLocalEulerAngles(Vector3 Angles) {
		m_rotH= Angles.y;
		m_rotV= Angles.x;
		_defaultRotationX= Angles.x;
		_defaultRotationY= Angles.y;
	}

	public void Reset() {
		SetLocalEulerAngles(_target.localEulerAngles);
		_transf.localPosition= _target.localPosition;
		_transf.localEulerAngles= _target.localEulerAngles;
		GetComponent<Camera>().fieldOfView= FOV;
	}

	void LateUpdate() {
		if (Mathf.Abs(_controller.steerInput) > 0.1f) {
			// The lean only applies once steering has been held past the start time set below, so
			// brief taps do not swing the view. With LookTurnDegrees 10 and steerInput -0.5, the
			// rest yaw becomes -5.
			if (_lookStartTime > 0.0f && _lookStartTime < Time.time) {
				_restRotationY= Mathf.LerpAngle(0.0f, LookTurnDegrees, Mathf.Abs(_controller.steerInput));
				if (_controller.steerInput < 0.0f) {
					_restRotationY= -_restRotationY;
				}
			}
			else if (_lookStartTime == 0.0f) {
				// Arms a 0.2 second delay on the first frame of steering; zero means not armed.
				_lookStartTime= Time.time + 0.2f;
			}
		}
		else {
			_restRotationY= _defaultRotationY;
			_lookStartTime= 0.0f;
		}
		_restRotationX= _defaultRotationX;

		BusGameManager gm= GameManager.Instance() as BusGameManager;
		if (gm.IsGamepad()) {
			float horizontal= Input.GetAxis("Mouse X") * sensitivityH;
			float vertical= Input.GetAxis("Mouse Y") * sensitivityV;

			if (horizontal != 0.0f || vertical != 0.0f) {
				_LookTime= Time.time;
				m_rotH-= horizontal;
				m_rotV-= vertical;
			}
		}

		if (Input.touchCount > 0) {
			foreach (Touch touch in Input.touches) {
				if (touch.phase == TouchPhase.Began) {
					// A new look touch must start in the central half of the screen on both axes,
					// and only when no finger is already claimed.
					if (touch.position.x > Screen.width / 4 && touch.position.x < (Screen.width / 4) * 3) {
						if (touch.position.y > Screen.height / 4 && touch.position.y < (Screen.height / 4) * 3 && _fingerId == -1) {
							_fingerId= touch.fingerId;
							_LookTime= Time.time;
							_lastTouchPos= touch.position;
							break;
						}
					}
				}
				else if (touch.phase == TouchPhase.Moved) {
					if (touch.fingerId == _fingerId) {
						_LookTime= Time.time;

						float rotH= (touch.position.x - _lastTouchPos.x) * 180.0f / _sensitivity;
						float rotV= (touch.position.y - _lastTouchPos.y) * 180.0f / _sensitivity;

						m_rotH+= rotH;
						// Screen y grows upward while a positive x angle pitches down, hence the
						// subtraction.
						m_rotV-= rotV;
						_lastTouchPos= touch.position;
					}
				}
				else if ((touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) && touch.fingerId == _fingerId) {
					_fingerId= -1;
				}
			}
		}

		if (Time.time - _LookTime < 2.0f || !AutoRotateBack) {
			m_rotH= ClampAngle(m_rotH, minH, maxH);
			m_rotV= ClampAngle(m_rotV, minV, maxV);

			_transf.localEulerAngles= new Vector3(
				Mathf.LerpAngle(_transf.localEulerAngles.x, m_rotV, dampingV * Time.deltaTime),
				Mathf.LerpAngle(_transf.localEulerAngles.y, m_rotH, dampingH * Time.deltaTime),
				_transf.localEulerAngles.z);
		}
		else {
			_transf.localEulerAngles= new Vector3(
				Mathf.LerpAngle(_transf.localEulerAngles.x, _restRotationX, dampingV * Time.deltaTime),
				Mathf.LerpAngle(_transf.localEulerAngles.y, _restRotationY, dampingH * Time.deltaTime),
				_transf.localEulerAngles.z);
		
			// Copying the damped pose back means the next look input starts from where the camera
			// now points, not from stale angles.
			m_rotH= _transf.localEulerAngles.y;
			m_rotV= _transf.localEulerAngles.x;
		}
	}

	/// <summary>
	/// Wraps a into the window starting at min and returns it, or the nearer bound if it falls
	/// outside. For min -30, max 50, a 100 returns 50; a 200 measures 190 from the midpoint 10 and
	/// returns -30.
	/// </summary>
	private float ClampAngle(float a, float min, float max) {
		// Widens a wrapped window such as 170 to -170 into 170 to 190.
		while (max < min) {
			max+= 360.0f;
		}
		while (a > max) {
			a-= 360;
		}
		while (a < min) {
			a+= 360;
		}

		if (a > max) {
			if (a - (max + min) * 0.5f < 180.0f) {
				return max;
			}
			else {
				return min;
			}
		}
		else {
			return a;
		}
	}
}
