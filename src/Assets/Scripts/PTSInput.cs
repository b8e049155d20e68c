/*
 * Text input that grows while being edited. On selection it remembers its top and bottom anchor
 * offsets, moves them to fixed values, scales itself to 150% and shows its first child sprite as a
 * backdrop. Deselecting, or OnInputCompleted, puts the anchors, scale and backdrop back. IsEdit
 * reports whether editing is in progress.
 */
using UnityEngine;

public class PTSInput : UIInput {
    // Private properties
    private int _aTop;
    private int _aBottom;
    private GameObject _back;
    private bool _edit;
    private string _original;

    public bool IsEdit() {
        return _edit;
    }

    protected override void OnSelect(bool isSelected) {
        _edit = isSelected;

        if (isSelected == true) {
            // zoom to 150%
            UIWidget wz = GetComponent<UIWidget>();
            // The current offsets are stored so the deselect and completion paths can restore
            // them.
            _aTop = wz.topAnchor.absolute;
            _aBottom = wz.bottomAnchor.absolute;
            wz.topAnchor.absolute = 272;
            wz.bottomAnchor.absolute = 227;
            wz.UpdateAnchors();
            transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);

            // find back sprite
            if (_back == null) {
                // The backdrop is the first child with a UISprite, looked up once and then reused.
                for (int i = 0; i < transform.childCount; ++i) {
                    Transform ts = transform.GetChild(i);
                    UISprite s = ts.GetComponent<UISprite>();
                    if (s != null) {
                        _back = s.gameObject;
                        break;
                    }
                }
            }

            // enable sprite
            _back.SetActive(true);
        } else {
            // Restore anchors
            UIWidget wz = GetComponent<UIWidget>();
            wz.topAnchor.absolute = _aTop;
            wz.bottomAnchor.absolute = _aBottom;

            // disable sprite
            _back.SetActive(false);
            wz.UpdateAnchors();

            // restore scale
            transform.localScale = Vector3.one;
        }
        base.OnSelect(isSelected);
    }

    public void OnInputCompleted() {
        // Restores the layout only if a backdrop has been found, which happens only after the
        // input was once selected, and then clears the edit flag.
        if (_back) {
            UIWidget wz = GetComponent<UIWidget>();
            wz.topAnchor.absolute = _aTop;
            wz.bottomAnchor.absolute = _aBottom;

            // disable sprite
            _back.SetActive(false);
            wz.UpdateAnchors();

            // restore scale
            transform.localScale = Vector3.one;

            _edit = false;
        }
    }
}
