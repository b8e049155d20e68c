/*
 * Base input component that finds the car game manager and its camera at Start, locks the cursor
 * while enabled and sums the distance its transform moves.
 */
using UnityEngine;

public class InputManager : MonoBehaviour
{
	public int DefaultCamera = 1;
	public CarCameras MainCamera;

	protected CarControlStub _car;
	protected CarGameManager _gm;
	float _steerValue = 0;
	protected float _forwardValue = 0;
	protected float _reverseValue = 0;
	protected int _chatUserID;
	private float _totalDistance = 0;
	private Vector3 _lastPosition;
	private float _nextResetTime = 0;
	private int _resetCount = 0;

	public int ChatUserID { 
		get { return _chatUserID; }
		set { _chatUserID = value; }
	}

	protected virtual void Start ()
	{
		// GameManager.Instance must already be set and carry a CarGameManager component, otherwise
		// this throws.
		_gm = GameManager.Instance ().GetComponent<CarGameManager> ();
		MainCamera = _gm.MainCamera.GetComponent<CarCameras> ();
		_car = new CarControlStub ();
		_lastPosition = transform.position;
	}

	protected virtual void OnDisable ()
	{

		// The cursor is unlocked on disable and locked again on enable.
		Screen.lockCursor = false;
	}

	protected virtual void OnEnable ()
	{

		Screen.lockCursor = true;
	}

	protected virtual void Update ()
	{
		// Adds the distance moved since the last frame; the starting position is recorded in
		// Start.
		_totalDistance += (transform.position - _lastPosition).magnitude;
		_lastPosition = transform.position;
	}
}
