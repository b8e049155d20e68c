/*
 * Abstract base for the on-screen driving controls. Subclasses supply throttle, brake, steering
 * and handbrake through GetInput, while this class wires the door, indicator, horn, engine and
 * gearbox buttons to callbacks set by BindCallbacks and GearboxAction. Presses go out through
 * those callbacks as requests, and the resulting state comes back through SetGear, SetDoorsState,
 * SetDirLights and the Show methods, which only toggle or recolor widgets. SetGearbox has to run
 * first, because SetGear and the Update warnings need the Drivetrain it stores. On the numbered
 * gear panel, a five-slot window of gear buttons scrolls two gears at a time, tracked by
 * _uigearstart.
 */
using System.Collections;
using static SSTools;
using UnityEngine;

public abstract class PlayerInput : MonoBehaviour
{
	public GameObject[] Doors;

	public GameObject DirLeft;

	public GameObject DirRight;

	public GameObject Horn;

	public GameObject[] Gearboxes;

	public GameObject[] Gears;

	public GameObject SemiautoDrive;

	public GameObject SemiautoReverse;

	public GameObject EngineStartStop;

	protected SSTools.CallbackArg _doorsAction;

	protected SSTools.Callback _DirLeftAction;

	protected SSTools.Callback _DirRightAction;

	protected SSTools.CallbackArg _HornAction;

	protected SSTools.CallbackArg _EngineStartStopAction;

	protected SSTools.CallbackArg _GearboxAction;

	protected LocalPlayer _local;

	/// <summary>
	/// Holds an absolute drivetrain gear index, so the first forward gear is drivetrain.first and
	/// not zero. It stays -1 until SetGear records a gear.
	/// </summary>
	private int _gear = -1;

	/// <summary>
	/// -1 means idle, a positive value is a pending Time.time deadline, and 0 means
	/// ShowClutchWarning is running. While it is 0, Update cannot start another flash.
	/// </summary>
	private float _clutchWarningTime = -1f;

	/// <summary>
	/// -1 means idle; otherwise it holds the time after which Update blinks the start button.
	/// </summary>
	private float _engineStartTime = -1f;

	/// <summary>
	/// Zero-based forward gear shown in the first numbered slot. It moves in steps of two.
	/// </summary>
	private int _uigearstart;

	/// <summary>
	/// Number of positive entries in drive.gearRatios, counted by SetGearbox.
	/// </summary>
	private int _maxgears;

	private Drivetrain _drivetrain;

	/// <summary>
	/// Slot 0 holds the state of a single-door vehicle; slots from 1 up match the Doors buttons.
	/// </summary>
	private bool[] _doorState = new bool[5];

	private int _doorCount;

	public int Gear
	{
		get
		{
			return _gear;
		}
	}

	public abstract void GetInput(out float throttleInput, out float brakeInput, out float steerInput, out float handbrakeInput);

	public SSTools.CallbackArg GearboxAction
	{
		get
		{
			return _GearboxAction;
		}
		set
		{
			_GearboxAction = value;
		}
	}

	protected virtual void Start()
	{
		if (Horn != null)
		{
			UIEventListener.Get(Horn).onPress += OnHornPress;
		}
		if (EngineStartStop != null)
		{
			UIEventListener.Get(EngineStartStop).onPress += OnEngineStartStopPress;
		}
		_local = LocalPlayer.Instance();
	}

	protected virtual void Update()
	{
		// The warning needs a gear above the first forward gear with burnClutch held for one
		// second. For example, at Time.time 10 the deadline becomes 11, and the flash starts on
		// the first frame after that.
		if (_drivetrain != null && _gear > _drivetrain.first && _drivetrain.burnClutch)
		{
			if (_clutchWarningTime == -1f)
			{
				_clutchWarningTime = Time.time + 1f;
			}
			else if (_clutchWarningTime > 0f && _clutchWarningTime < Time.time)
			{
				_clutchWarningTime = 0f;
				StartCoroutine(ShowClutchWarning(_gear));
			}
		}
		else
		{
			_clutchWarningTime = -1f;
		}
		// Throttle above 0.8 with the engine at 0 rpm, held for 0.3 s, makes the start button
		// blink.
		if (_drivetrain != null && _drivetrain.rpm == 0f && _drivetrain.throttle > 0.8f)
		{
			if (_engineStartTime == -1f)
			{
				_engineStartTime = Time.time + 0.3f;
			}
			else if (_engineStartTime > 0f && _engineStartTime < Time.time)
			{
				StartCoroutine(BlinkEngineStart());
			}
		}
	}

	public virtual void Initialize()
	{
		UIHelper.Instance.AddWidget(DirLeft.GetComponent<UIWidget>(), true);
		UIHelper.Instance.AddWidget(DirRight.GetComponent<UIWidget>(), true);
		UIHelper.Instance.AddWidget(Horn.GetComponent<UIWidget>(), true);
		UIHelper.Instance.AddWidget(SemiautoDrive.GetComponent<UIWidget>(), true);
		UIHelper.Instance.AddWidget(SemiautoReverse.GetComponent<UIWidget>(), true);
		UIHelper.Instance.AddWidget(EngineStartStop.GetComponent<UIWidget>(), true);
		for (int i = 0; i < Gears.Length; i++)
		{
			UIHelper.Instance.AddWidget(Gears[i].GetComponent<UIWidget>(), true);
		}
		for (int j = 0; j < Doors.Length; j++)
		{
			UIHelper.Instance.AddWidget(Doors[j].GetComponent<UIWidget>(), true);
		}
	}

	protected virtual void OnEnable()
	{
	}

	protected virtual void OnDisable()
	{
	}

	private IEnumerator ShowClutchWarning(int gear)
	{
		// Maps the absolute gear to its slot the same way SetGear does. For example, first 2, gear
		// 5 and _uigearstart 2 give slot 1.
		int gearidx = gear - _drivetrain.first;
		int uigear = gearidx - _uigearstart;
		UILabel lbl = Gears[uigear].GetComponentInChildren<UILabel>();
		// Alternates red and green every 0.1 s for ten steps and ends green, like a selected gear.
		// A gear change stops it and rearms the warning.
		for (int i = 0; i < 10; i++)
		{
			if (_gear != gear)
			{
				_clutchWarningTime = -1f;
				yield break;
			}
			lbl.color = i % 2 != 1 ? Color.red : Color.green;
			yield return new WaitForSeconds(0.1f);
		}
		// The extra half second keeps _clutchWarningTime at 0, so a new warning cannot start at
		// once.
		yield return new WaitForSeconds(0.5f);
		_clutchWarningTime = -1f;
	}

	private IEnumerator BlinkEngineStart()
	{
		EngineStartStop.GetComponentInChildren<UILabel>().color = Color.red;
		yield return new WaitForSeconds(0.1f);
		EngineStartStop.GetComponentInChildren<UILabel>().color = Color.white;
		// Going back to -1 lets Update arm a new 0.3 s delay.
		_engineStartTime = -1f;
	}

	private void OnHornPress(GameObject go, bool state)
	{
		if (_HornAction != null)
		{
			_HornAction(state);
		}
	}

	private void OnEngineStartStopPress(GameObject go, bool state)
	{
		if (_EngineStartStopAction != null)
		{
			_EngineStartStopAction(state);
		}
	}

	public void ShowEngineStart(bool show)
	{
		if (EngineStartStop != null)
		{
			EngineStartStop.SetActive(show);
			if (show)
			{
				EngineStartStop.GetComponentInChildren<UILabel>().text = "START";
			}
		}
	}

	public void ShowEngineStop(bool show)
	{
		if (EngineStartStop != null)
		{
			EngineStartStop.SetActive(show);
			if (show)
			{
				EngineStartStop.GetComponentInChildren<UILabel>().text = "STOP";
			}
		}
	}

	public void OnDoorsButton()
	{
		if (_doorsAction != null)
		{
			// UIButton.current is the button whose click is being handled. Its Tag holds the door
			// index, and -1 is sent when it has no Tag.
			Tag tag = UIButton.current.GetComponent<Tag>();
			_doorsAction(tag != null ? tag.IntValue : -1);
		}
	}

	public virtual void BindCallbacks(SSTools.CallbackArg doorsAction, SSTools.Callback dirleft, SSTools.Callback dirright, SSTools.CallbackArg horn, SSTools.CallbackArg engine)
	{
		_doorsAction = doorsAction;
		_DirLeftAction = dirleft;
		_DirRightAction = dirright;
		_HornAction = horn;
		_EngineStartStopAction = engine;
	}

	public void SetDoorCount(int count)
	{
		_doorCount = count;
		// Doors[0] is the all-doors button. One door shows only that button, while n doors show
		// Doors[0] through Doors[n]; for example, 3 doors show four buttons.
		if (count == 1)
		{
			count = 0;
		}
		for (int i = 0; i < Doors.Length; i++)
		{
			Doors[i].SetActive(i <= count);
		}
	}

	public void SetDoorsState(bool open, int door)
	{
		UnityEngine.Debug.Log("DoorState" + open + ", " + door);
		bool anyOpen = false;
		// A single-door vehicle has only the all-doors button, so its state is kept in slot 0.
		if (_doorCount == 1)
		{
			_doorState[0] = open;
			anyOpen = open;
		}
		else
		{
			// Button i stands for door i - 1, and door -1 updates every shown button. The loop
			// stops at the first hidden button, because SetDoorCount shows a leading run of them.
			for (int i = 1; i < Doors.Length; i++)
			{
				if (!Doors[i].activeSelf)
				{
					break;
				}
				UIButton button = Doors[i].GetComponent<UIButton>();
				if (door != -1 && door != i - 1)
				{
					continue;
				}
				_doorState[i] = open;
				if (open)
				{
					button.defaultColor = Color.red;
					button.hover = Color.red;
					button.pressed = Color.red;
				}
				else
				{
					button.defaultColor = Color.white;
					button.hover = Color.white;
					button.pressed = Color.white;
				}
				button.UpdateColor(true);
			}
			// The all-doors button turns red if any remembered door is open, not only the one
			// changed now.
			foreach (bool state in _doorState)
			{
				if (state)
				{
					anyOpen = true;
					break;
				}
			}
		}
		UIButton allDoors = Doors[0].GetComponent<UIButton>();
		if (anyOpen)
		{
			allDoors.defaultColor = Color.red;
			allDoors.hover = Color.red;
			allDoors.pressed = Color.red;
			allDoors.UpdateColor(true);
		}
		else
		{
			allDoors.defaultColor = Color.white;
			allDoors.hover = Color.white;
			allDoors.pressed = Color.white;
			allDoors.UpdateColor(true);
		}
	}

	public void OnDrive()
	{
		if (_GearboxAction != null)
		{
			// Gearbox requests are an array of {bool, int}. Drive and Reverse send false with a
			// direction of 1 or -1.
			_GearboxAction(new object[] { false, 1 });
		}
	}

	public void OnReverse()
	{
		if (_GearboxAction != null)
		{
			_GearboxAction(new object[] { false, -1 });
		}
	}

	public void OnGear()
	{
		Tag tag = UIButton.current.GetComponent<Tag>();
		if (tag != null && _GearboxAction != null)
		{
			// Gear buttons send true with an absolute gear. A negative tag means reverse;
			// otherwise the tag is the zero-based forward gear set by UpdateGears, so tag 2 with
			// first 2 gives gear 4.
			if (tag.IntValue < 0)
			{
				_GearboxAction(new object[] { true, _drivetrain.firstReverse });
			}
			else
			{
				_GearboxAction(new object[] { true, tag.IntValue + _drivetrain.first });
			}
		}
	}

	public void SetGearbox(int box, Drivetrain drive)
	{
		// The drivetrain is stored before the Gearboxes check, so SetGear and Update can use it
		// even without gearbox panels.
		_drivetrain = drive;
		if (Gearboxes == null)
		{
			return;
		}
		for (int i = 0; i < Gearboxes.Length; i++)
		{
			if (Gearboxes[i] != null)
			{
				// Only the panel at index box stays active. SetGear treats index 1 as the
				// semi-automatic panel and index 2 as the numbered one.
				Gearboxes[i].SetActive(i == box);
			}
		}
		_maxgears = 0;
		foreach (float ratio in drive.gearRatios)
		{
			if (ratio > 0f)
			{
				_maxgears++;
			}
		}
		// The numbered panel is drawn right away with the first forward gear lit.
		if (box == 2)
		{
			UpdateGears(_drivetrain.first);
		}
	}

	public void SetGear(int gear)
	{
		if (_drivetrain == null)
		{
			return;
		}
		// Neutral is ignored, so the last gear stays in _gear and stays highlighted.
		if (gear == _drivetrain.neutral)
		{
			return;
		}
		if (Gearboxes == null || Gearboxes.Length == 0)
		{
			return;
		}
		if (Gearboxes[1].activeSelf)
		{
			if (gear != _drivetrain.firstReverse)
			{
				EnableGearObject(SemiautoDrive, true);
				EnableGearObject(SemiautoReverse, false);
				if (gear > _drivetrain.first)
				{
					// Labels count up from the first forward gear. For example, first 2 and gear 4
					// show D3, while the first gear itself shows plain D.
					SemiautoDrive.GetComponentInChildren<UILabel>().text = "D" + (gear - _drivetrain.first + 1);
				}
				else
				{
					SemiautoDrive.GetComponentInChildren<UILabel>().text = "D";
				}
			}
			else
			{
				EnableGearObject(SemiautoDrive, false);
				EnableGearObject(SemiautoReverse, true);
			}
			_gear = gear;
			return;
		}
		// Panels other than 1 and 2 only need the gear recorded.
		if (!Gearboxes[2].activeSelf)
		{
			_gear = gear;
			return;
		}
		// Slot of the gear being left, worked out before _gear changes.
		int prevUigear = _gear - _drivetrain.first - _uigearstart;
		if (gear == _drivetrain.firstReverse)
		{
			if (_gear >= _drivetrain.first)
			{
				EnableGearObject(Gears[prevUigear], false);
			}
			// UpdateGears(first) lights slot 0, and that slot is cleared again, so only the
			// reverse button Gears[5] ends up lit.
			_uigearstart = 0;
			UpdateGears(_drivetrain.first);
			EnableGearObject(Gears[0], false);
			EnableGearObject(Gears[5], true);
			_gear = gear;
			return;
		}
		int gearidx = gear - _drivetrain.first;
		int uigear = gearidx - _uigearstart;
		// A gear below the first forward gear, other than reverse, is ignored.
		if (gearidx < 0)
		{
			return;
		}
		// A gear below the shown window moves the window back to the lowest gears.
		if (uigear < 0)
		{
			uigear = 0;
			_uigearstart = 0;
			UpdateGears(gear);
		}
		// The window spans five slots starting at an even gear. Picking a gear in its last pair
		// scrolls it up by two when more gears lie beyond; picking in its first pair scrolls it
		// down. For example, with 8 gears and _uigearstart 0, choosing zero-based gear 4 moves the
		// window to 2 and lights slot 2.
		int gearPair = gearidx / 2;
		int firstPair = _uigearstart / 2;
		int lastPair = firstPair + 2;
		// Clears the previous highlight, whether on the reverse button or on its numbered slot.
		if (_gear >= 0)
		{
			if (_gear == _drivetrain.firstReverse)
			{
				EnableGearObject(Gears[5], false);
			}
			else
			{
				EnableGearObject(Gears[prevUigear], false);
			}
		}
		_gear = gear;
		if (gearPair == lastPair)
		{
			if (gearidx < _maxgears && _uigearstart + 5 < _maxgears)
			{
				_uigearstart += 2;
				UpdateGears(_gear);
			}
		}
		else if (gearPair == firstPair && gearidx > 0 && _uigearstart > 0)
		{
			_uigearstart -= 2;
			UpdateGears(_gear);
		}
		uigear = gearidx - _uigearstart;
		EnableGearObject(Gears[uigear], true);
	}

	private void UpdateGears(int gear)
	{
		// Slot that should be lit for the given gear.
		int uigear = gear - _drivetrain.first - _uigearstart;
		for (int i = 0; i < Gears.Length - 1; i++)
		{
			GameObject go = Gears[i];
			UILabel lbl = go.GetComponentInChildren<UILabel>();
			Tag tag = go.GetComponent<Tag>();
			// Slots past the last forward gear are blanked and lose their collider, so they can't
			// be pressed.
			if (_uigearstart + i < _maxgears)
			{
				lbl.text = (_uigearstart + i + 1).ToString();
				tag.IntValue = _uigearstart + i;
				EnableGearObject(go, uigear == i);
				go.GetComponent<Collider>().enabled = true;
			}
			else
			{
				lbl.text = string.Empty;
				tag.IntValue = 0;
				EnableGearObject(go, false);
				go.GetComponent<Collider>().enabled = false;
			}
		}
		// The loop skipped the last entry. Gears[5] is the reverse button, lit only when gear is
		// reverse.
		EnableGearObject(Gears[5], gear == _drivetrain.firstReverse);
	}

	private void EnableGearObject(GameObject go, bool enable)
	{
		go.GetComponentInChildren<UILabel>().color = enable ? Color.green : Color.white;
		UIButton button = go.GetComponent<UIButton>();
		button.normalSprite = enable ? "Gear_Knob" : "Empty";
	}

	public void ShowDoors(bool show)
	{
		if (Doors != null && Doors.Length > 0)
		{
			foreach (GameObject door in Doors)
			{
				door.SetActive(show);
			}
		}
	}

	public void ShowDirections(bool show)
	{
		if (DirRight)
		{
			DirRight.SetActive(show);
		}
		if (DirLeft)
		{
			DirLeft.SetActive(show);
		}
	}

	public void ShowHorn(bool show)
	{
		if (Horn)
		{
			Horn.SetActive(show);
		}
	}

	public void OnDirLeft()
	{
		if (_DirLeftAction != null)
		{
			_DirLeftAction();
		}
	}

	public void OnDirRight()
	{
		if (_DirRightAction != null)
		{
			_DirRightAction();
		}
	}

	public virtual void Show(bool show)
	{
		gameObject.SetActive(show);
	}

	public void SetDirLights(bool left, bool right, bool on)
	{
		// Hidden indicator buttons are left alone. A side turns green only when both its flag and
		// on are true; otherwise it is white.
		if (DirLeft != null && DirLeft.activeSelf)
		{
			if (left)
			{
				if (on)
				{
					DirLeft.GetComponent<UISprite>().color = Color.green;
				}
				else
				{
					DirLeft.GetComponent<UISprite>().color = Color.white;
				}
			}
			else
			{
				DirLeft.GetComponent<UISprite>().color = Color.white;
			}
		}
		if (DirRight == null || !DirRight.activeSelf)
		{
			return;
		}
		if (right)
		{
			if (on)
			{
				DirRight.GetComponent<UISprite>().color = Color.green;
			}
			else
			{
				DirRight.GetComponent<UISprite>().color = Color.white;
			}
		}
		else
		{
			DirRight.GetComponent<UISprite>().color = Color.white;
		}
	}
}
