// Stand-in for Unity's Instantiate: copies a GameObject with its children and components, copying the
// serialized fields (public or [SerializeField]) and pointing references inside the copy at the copies.
// A prefab is an inactive object the host made: its copy comes out active, as a prefab asset's does.
// Written from the game's calls; not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    static class Cloner
    {
        static readonly object Skip = new object();

        internal static T Clone<T>(T original) where T : Object
        {
            if (original is ScriptableObject so)
            {
                ScriptableObject copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                CopyFields(so, copy, new Dictionary<object, object>());
                copy.name = so.name + "(Clone)";
                return (T)(object)copy;
            }
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            Dictionary<object, object> map = new Dictionary<object, object>();
            GameObject root = null;
            PlayerLoop.Build(delegate
            {
                root = CopyTree(source.transform, null, map).gameObject;
                root.name = source.name + "(Clone)";
                root.active = true;
                foreach (KeyValuePair<object, object> pair in map)
                {
                    if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map);
                }
            });
            return (T)map[original];
        }

        static Transform CopyTree(Transform t, Transform parent, Dictionary<object, object> map)
        {
            GameObject go = new GameObject(t.name);
            go.active = t.gameObject.active;
            go.layer = t.gameObject.layer;
            go.transform.SetParent(parent, false);
            go.transform.localPosition = t.localPosition;
            go.transform.localRotation = t.localRotation;
            go.transform.localScale = t.localScale;
            map[t.gameObject] = go;
            map[t] = go.transform;
            foreach (Component c in t.gameObject.components)
            {
                if (c is Transform) continue;
                map[c] = go.AddComponent(c.GetType());
            }
            foreach (Transform child in t.children) CopyTree(child, go.transform, map);
            return go.transform;
        }

        /// <summary>The fields Unity serializes: public or [SerializeField], neither readonly nor [NonSerialized].</summary>
        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized) continue;
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    yield return f;
                }
            }
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in SerializedFields(from.GetType()))
            {
                object v = Copy(f.GetValue(from), map);
                if (v != Skip) f.SetValue(to, v);
            }
        }

        static object Value(object v, Dictionary<object, object> map)
        {
            object copy = Copy(v, map);
            return copy == Skip ? null : copy;
        }

        static object Copy(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out object m) ? m : o;
            if (v is Delegate d)
            {
                Delegate result = null;
                foreach (Delegate part in d.GetInvocationList())
                {
                    Delegate c = part.Target != null && map.TryGetValue(part.Target, out object target)
                        ? Delegate.CreateDelegate(part.GetType(), target, part.Method) : part;
                    result = Delegate.Combine(result, c);
                }
                return result;
            }
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType) return v;
            if (v is Array a)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(Value(a.GetValue(i), map), i);
                return copy;
            }
            if (v is IList l && t.IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(t);
                foreach (object item in l) copy.Add(Value(item, map));
                return copy;
            }
            if (t.IsSerializable && t.Assembly != typeof(object).Assembly)
            {
                object copy = Activator.CreateInstance(t, true);
                CopyFields(v, copy, map);
                return copy;
            }
            return Skip;
        }
    }
}
