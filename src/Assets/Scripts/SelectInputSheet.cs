/*
 * Chooses the player's input mode. It is shown before a new player's first mission, and afterwards
 * it hands over to the gearbox sheet if no gearbox is set.
 */
using UnityEngine;

public class SelectInputSheet : MenuSheet {
    // Inspector properties
    public UIToggle[] PlayerInput;
    public MenuSheet Gearbox;

    // Private properties
    private bool _changed;

    protected override void Start() {
        base.Start();
    }

    protected override void Update() {
        base.Update();
    }

    public override void ActivateSheet() {
        base.ActivateSheet();

        _changed = false;
        // The toggle matching the current input mode is indexed by the enum's integer value.
        PlayerInput[(int)_local.InputMode].value = true;
    }

    #region Event handlers
    public void OnPlayerInputChanged() {

        // Only the newly checked toggle is handled, and only while the sheet is visible.
        if (UIToggle.current.value == false) {
            return;
        }

        if (_sheetVisible == false) {
            return;
        }

        Tag t = UIToggle.current.GetComponent<Tag>();
        _local.InputMode = (InputMode)t.IntValue;
        _manager.Notification.Add(t.StringValue);
        _changed = true;
    }
    #endregion Event handlers

    public override void OnNextButton() {
        // Saves only if the input mode was changed here.
        if (_changed) {
            _local.Save(_data);
        }

        // Goes to the gearbox sheet, set to return here, if no gearbox has been chosen yet.
        if (_local.Gearbox == GearboxType.eNone) {
            Gearbox.PrevSheet = this;
            _manager.ActivateSheet(Gearbox);
        } else {
            base.OnNextButton();
        }
    }
}
