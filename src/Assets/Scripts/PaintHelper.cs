/*
 * Drives one paint swatch button. Initialize sets its sprites, enabled state and toggle state from
 * the paint data and whether it is locked. A click on the padlock reports what blocks the unlock,
 * and checking the toggle hands this helper to the callback given in Initialize.
 */
using UnityEngine;

public class PaintHelper : MonoBehaviour {
    // Inspector properties
    public UISprite Background;
    public UISprite Face;

    // Public properties
    public int Index { get { return _idx; } }
    public bool Locked { get { return _locked; } }
    public PaintProperties PaintProps { get { return _paintprops; } }

    // Private properties
    private bool _locked;
    private UIButton _button;
    private SSNotification _notification;
    private PaintProperties _paintprops;
    private SSTools.CallbackArg _selectedCallback;
    private int _idx;

    /// <summary>
    /// Can run again on the same button, because the UIButton lookup is cached on the first call.
    /// </summary>
    public void Initialize(SSNotification notification, PaintProperties pp, bool locked, bool selected, int idx, SSTools.CallbackArg selectedCallback) {
        _selectedCallback = selectedCallback;

        _paintprops = pp;
        _notification = notification;
        _idx = idx;

        // Done only once
        if (_button == null) {
            _button = GetComponent<UIButton>();
        }

        if (locked == true) {
            Background.spriteName = "LockedButton";
            Face.spriteName = "Padlock";
            _button.isEnabled = false;
        } else {
            Background.spriteName = pp.SpriteName;
            _button.isEnabled = true;
        }

        // A locked swatch is never shown as selected, even when selected is true.
        GetComponent<UIToggle>().value = (selected == true) && (locked == false);
        Face.gameObject.SetActive(locked);
        _locked = locked;
    }

    public void OnLockClicked() {
        // If the player has enough XP to unlock the vehicle, the message gives the paint's
        // shortfall as its UnlockCost minus the vehicle's XP. With a cost of 1500 and 1200 vehicle
        // XP, that reads "300 XP short". Otherwise the player is told to unlock the vehicle first.
        if (LocalPlayer.Instance().XP >= _paintprops.Vehicle.UnlockCost) {
            int shortxp = _paintprops.UnlockCost - _paintprops.Vehicle.XP;
            _notification.Add(shortxp.ToString() + " XP short");
        } else {
            _notification.Add("Unlock vehicle first!");
        }
    }

    public void OnPaintSelected() {
        // Only the toggle being checked triggers the callback.
        if (UIToggle.current.value == true) {
            if (_selectedCallback != null) {
                _selectedCallback(this);
            }
        }
    }
}
