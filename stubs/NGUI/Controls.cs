// Stand-in for the NGUI plug-in's controls (UIButton, UIToggle, UIProgressBar/UISlider, UIInput): they
// hold their value; setting a new value sets the control's static `current` and runs its onChange
// delegates, and a toggle in a group turns the others of its group off. Written from the game's calls;
// not NGUI's code.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour
{
    public static UIButton current;

    public bool isEnabled = true;
    public List<EventDelegate> onClick = new List<EventDelegate>();
    public Color defaultColor = Color.white, hover = Color.white, pressed = Color.white;
    public string normalSprite;

    /// <summary>Tints the button's sprite with its default colour.</summary>
    public void UpdateColor(bool instant)
    {
        UIWidget w = GetComponent<UIWidget>();
        if (w != null) w.color = defaultColor;
    }
}

/// <summary>Tells of presses and drags on its object; the host calls Press and Drag for a finger.</summary>
public class UIEventListener : MonoBehaviour
{
    public delegate void BoolDelegate(GameObject go, bool state);
    public delegate void VectorDelegate(GameObject go, Vector2 delta);

    public BoolDelegate onPress;
    public VectorDelegate onDrag;

    public static UIEventListener Get(GameObject go)
    {
        UIEventListener l = go.GetComponent<UIEventListener>();
        return l != null ? l : go.AddComponent<UIEventListener>();
    }

    public void Press(bool pressed) { if (onPress != null) onPress(gameObject, pressed); }
    public void Drag(Vector2 delta) { if (onDrag != null) onDrag(gameObject, delta); }
}

public class UIToggle : MonoBehaviour
{
    public static UIToggle current;

    public int group;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] bool _value;

    public bool value
    {
        get { return _value; }
        set
        {
            if (_value == value) return;
            _value = value;
            if (value && group != 0)
            {
                foreach (UIToggle other in transform.root.GetComponentsInChildren<UIToggle>(true))
                {
                    if (other != this && other.group == group) other.value = false;
                }
            }
            UIToggle before = current;
            current = this;
            EventDelegate.Execute(onChange);
            current = before;
        }
    }
}

public class UIProgressBar : MonoBehaviour
{
    public static UIProgressBar current;

    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] float _value;

    public float value
    {
        get { return _value; }
        set
        {
            value = Mathf.Clamp01(value);
            if (_value == value) return;
            _value = value;
            UIProgressBar before = current;
            current = this;
            EventDelegate.Execute(onChange);
            current = before;
        }
    }
}

public class UISlider : UIProgressBar { }

public class UIInput : MonoBehaviour
{
    public static UIInput current;

    public string defaultText;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] string _value = string.Empty;

    public string value
    {
        get { return _value; }
        set
        {
            if (_value == value) return;
            _value = value;
            UIInput before = current;
            current = this;
            EventDelegate.Execute(onChange);
            current = before;
        }
    }

    protected virtual void OnSelect(bool isSelected) { }
}
