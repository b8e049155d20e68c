// Stand-in for the TextMesh Pro plug-in's text component: it holds its text, is as wide as its
// characters (one unit each) and tells TEXT_CHANGED_EVENT when the text changes. Not TMPro's code.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        string _text = string.Empty;

        public string text
        {
            get { return _text; }
            set
            {
                if (_text == value) return;
                _text = value ?? string.Empty;
                TMPro_EventManager.TEXT_CHANGED_EVENT.Call(this);
            }
        }

        public float preferredWidth { get { return _text.Length; } }
    }

    public class FastAction<T>
    {
        readonly List<Action<T>> _actions = new List<Action<T>>();

        public void Add(Action<T> a) { _actions.Add(a); }
        public void Remove(Action<T> a) { _actions.Remove(a); }
        public void Call(T arg) { foreach (Action<T> a in _actions.ToArray()) a(arg); }
    }

    public static class TMPro_EventManager
    {
        public static readonly FastAction<UnityEngine.Object> TEXT_CHANGED_EVENT = new FastAction<UnityEngine.Object>();
    }
}
