/*
 * Resolves a conflict between a server save game and the local one. The caller passes the server
 * save in through Save before showing the sheet. Next loads the server save over local data and
 * stores it. Back uploads the local save instead, signed with the server's save key, and goes back
 * only once the server accepts it.
 */
using System.Collections;
using System.Collections.Generic;

public class SelectSaveSheet : MenuSheet {

    private IDictionary _save;
    private bool _sending;

    public IDictionary Save { set { _save = value; } }

    public override void ActivateSheet() {
        base.ActivateSheet();

        _manager.Notification.CancelActiveMessage(true);
    }

    public override void OnNextButton() {
        // The server save is checked and applied using the API's offset. Only a successful load is
        // saved locally and moves on.
        if (_local.LoadServerSave(_save, _data, _api.Offset)) {
            _local.Save(_data);
            _manager.Notification.Add("Server save game loaded!");
            base.OnNextButton();
        } else {
            _manager.Notification.Add("Unable to load server save game!");
        }
    }

    public override void OnPrevButton() {
        // _sending blocks repeat uploads until OnSendSave receives the response.
        if (!_sending) {
            _sending = true;
            // The local profile takes the server's save key so the signature below matches what
            // the server expects.
            _local.ActiveProfile.SaveKey = _save["savekey"] as string;
            string save = _local.GetSaveForServer(_data);

            Dictionary<string, object> post = new Dictionary<string, object>();
            post.Add("save", save);
            // "ss" is a serial made from the save text, the save key and the API offset.
            post.Add("ss", LocalPlayer.GetSaveSerial(save, _local.ActiveProfile.SaveKey, _api.Offset));
            post.Add("id", _local.ActiveProfile.ID);

            _api.PostRequest("/ptsauth/putsave/", post, OnSendSave, null);
        }
    }

    /// <summary>
    /// Clears the sending flag for every response. Success saves locally and goes back. The known
    /// error codes are turned into messages, and any other error text is shown unchanged.
    /// </summary>
    private void OnSendSave(APIResponse r) {
        _sending = false;
        if (r.IsResponseSuccess()) {
            _local.Save(_data);
            _manager.Notification.Add("Saved to server!", true);
            base.OnPrevButton();
        } else if (r.Error == ("errSaveSerial")) {
            _manager.Notification.Add("Unable to save, other player playing?", true);
        } else if (r.Error == ("errNotAvailable")) {
            _manager.Notification.Add("Server save game not available!", true);
        } else {
            _manager.Notification.Add(r.Error, true);
        }
    }
}
