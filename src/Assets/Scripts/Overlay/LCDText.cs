/*
 * Scrolls a TextMeshPro label like a ticker when its text is wider than its rect. A coroutine
 * shows the text from a start index, and it only measures width after TextMeshPro reports a change
 * to this label. While too wide, each pass moves the start one character on. Once the shown suffix
 * fits, the next pass returns to the full text. It waits one second at the start and 0.3 seconds
 * between steps.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class LCDText : MonoBehaviour
{
    TMP_Text _tmpt;
    public string _text;
    int _startIdx;
    int _nextIdx;
    bool _textChanged;
    RectTransform _rectt;

    void Awake()
    {
        _tmpt = GetComponent<TMP_Text>();
        _rectt = GetComponent<RectTransform>();
    }

    void Start()
    {
        _tmpt.text = _text;
        StartCoroutine(UpdateText());
    }

    public string Text
    {
        set
        {
            _text = value;
            _tmpt.text = _text;
            // Setting new text restarts the scroll from the first character.
            _startIdx = 0;
            _nextIdx = 0;
        }
    }

    void OnEnable()
    {
        TMPro_EventManager.TEXT_CHANGED_EVENT.Add(OnTextChanged);
    }

    void OnDisable()
    {
        TMPro_EventManager.TEXT_CHANGED_EVENT.Remove(OnTextChanged);
    }

    private void OnTextChanged(Object o)
    {
        if (o == _tmpt)
        {
            _textChanged = true;
        }
    }

    IEnumerator UpdateText()
    {
        while (true)
        {
            if (!string.IsNullOrEmpty(_text))
            {                
                // Applies the index chosen on the previous pass.
                _startIdx = _nextIdx;

                if (_textChanged)
                {
                    _textChanged = false;

                    // The width is that of the suffix now shown, so scrolling stops advancing once
                    // the remainder fits.
                    if (_tmpt.preferredWidth > _rectt.rect.width)
                    {
                        _tmpt.text = _text.Substring(_startIdx);
                        _nextIdx = _startIdx + 1;
                    }
                    else
                    {
                        // The remainder fits, so the next pass shows the whole text again.
                        _nextIdx = 0;
                    }
                }
                else
                {
                    _tmpt.text = _text.Substring(_startIdx);
                }
            }

            if (_startIdx == 0)
            {
                yield return new WaitForSeconds(1);
            }
            else
            {
                yield return new WaitForSeconds(0.3f);
            }
        }
    }
}
