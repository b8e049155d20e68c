/*
 * Drives one upgrade toggle. Initialize binds the upgrade, the notification target and an optional
 * callback, and shows either the face or the lock overlay. Toggling writes the upgrade's Active
 * flag, tints the face and calls the callback. Clicking while locked reports the missing XP.
 */
using UnityEngine;
using static SSTools;

public class VehicleUpgradeHelper : MonoBehaviour
{
	public UISprite Face;
	public GameObject Locked;

	CallbackArg 			_onUpgradeChanged;
	UpgradeProperties _props;	
	SSNotification			_notification;

	public UpgradeProperties UpgradeProperties
	{ get { return _props; } }

	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
	
	public void Initialize(SSNotification notification, UpgradeProperties up, bool locked, CallbackArg onUpgradeChanged = null)
	{
		_notification = notification;
		_props = up;
		_onUpgradeChanged = onUpgradeChanged;

		if (locked)
		{
			// prevent it from sending the EventDelegate Set 
			GetComponent<UIToggle>().value = false;
		}
		else
		{
			// An unlocked toggle shows the upgrade's stored Active state.
			GetComponent<UIToggle>().value = up.Active;
		}
		
		Face.gameObject.SetActive(!locked);
		Locked.SetActive(locked);
		
		GetComponent<UIButton>().isEnabled = !locked;
	}
	
	public void OnUpgradeChanged()
	{
		// Ignores toggle events that arrive before Initialize has bound an upgrade.
		if (_props == null) {
			return;
		}

		if (UIToggle.current.value) {
			Face.color = Color.yellow;
		} else {
			Face.color = Color.white;
		}
		
		_props.Active = UIToggle.current.value;

		if (_onUpgradeChanged != null) {
			// The callback receives this helper and the new toggle value in an object array.
			_onUpgradeChanged(new object[] { this, UIToggle.current.value });
		}
	}
	
	public void OnLockClicked()
	{
		if (_props == null) {
			return;
		}

		// Example: UnlockCost 500 and vehicle XP 320 give "180 XP short".
		_notification.Add((_props.UnlockCost - _props.Vehicle.XP).ToString() + " XP short", false);
	}
	
}
