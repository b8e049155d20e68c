// Stand-in for the NGUI plug-in's layout and scrolling parts (UIPanel, UIScrollView, UIGrid,
// UICenterOnChild, UIWrapContent, UICamera, NGUITools): a panel is a clip rectangle around its transform;
// a grid lays its children out in a row; centring on a child (and, a frame after being enabled, on the
// nearest one) moves the clip onto it at once; nothing is drawn or touched. Written from the game's calls;
// not NGUI's code.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIPanel : MonoBehaviour
{
    public delegate void OnClippingMoved(UIPanel panel);

    public OnClippingMoved onClipMove;
    public Vector2 clipOffset;
    public Vector2 clipSoftness;
    public Vector2 clipSize = new Vector2(400f, 600f);

    public Vector2 GetViewSize() { return clipSize; }

    /// <summary>Whether the widget's centre lies inside the clip rectangle.</summary>
    public bool IsVisible(UIWidget w)
    {
        Vector3 p = transform.InverseTransformPoint(w.transform.position);
        return Mathf.Abs(p.x - clipOffset.x) < clipSize.x / 2f && Mathf.Abs(p.y - clipOffset.y) < clipSize.y / 2f;
    }

    /// <summary>The clip rectangle's corners in world space: bottom left, top left, top right, bottom right.</summary>
    public Vector3[] worldCorners
    {
        get
        {
            float x0 = clipOffset.x - clipSize.x / 2f, x1 = clipOffset.x + clipSize.x / 2f;
            float y0 = clipOffset.y - clipSize.y / 2f, y1 = clipOffset.y + clipSize.y / 2f;
            return new[]
            {
                transform.TransformPoint(new Vector3(x0, y0, 0f)), transform.TransformPoint(new Vector3(x0, y1, 0f)),
                transform.TransformPoint(new Vector3(x1, y1, 0f)), transform.TransformPoint(new Vector3(x1, y0, 0f))
            };
        }
    }
}

public class UIScrollView : MonoBehaviour
{
    public enum Movement { Horizontal, Vertical, Unrestricted, Custom }

    public Movement movement = Movement.Horizontal;
    public bool restrictWithinPanel = true;
}

public class UIGrid : MonoBehaviour
{
    public float cellWidth = 200f;

    public List<Transform> GetChildList()
    {
        List<Transform> list = new List<Transform>();
        for (int i = 0; i < transform.childCount; i++) list.Add(transform.GetChild(i));
        return list;
    }

    /// <summary>Lays the children out left to right, a cell apart.</summary>
    public void Reposition()
    {
        List<Transform> list = GetChildList();
        for (int i = 0; i < list.Count; i++) list[i].localPosition = new Vector3(i * cellWidth, 0f, 0f);
    }

    public static int SortByName(Transform a, Transform b) { return string.Compare(a.name, b.name); }
    public static int SortHorizontal(Transform a, Transform b) { return a.localPosition.x.CompareTo(b.localPosition.x); }
    public static int SortVertical(Transform a, Transform b) { return b.localPosition.y.CompareTo(a.localPosition.y); }
}

public class SpringPanel : MonoBehaviour
{
    public delegate void OnFinished();
}

public class UICenterOnChild : MonoBehaviour
{
    public SpringPanel.OnFinished onFinished;

    public GameObject centeredObject { get; private set; }

    bool _recenter;

    /// <summary>On being enabled it centres on the active child nearest the panel's centre a frame
    /// later, when its move would end, unless CenterOn came first.</summary>
    void OnEnable()
    {
        _recenter = true;
        StartCoroutine(Recenter());
    }

    IEnumerator Recenter()
    {
        yield return null;
        if (!_recenter) yield break;
        UIPanel panel = NGUITools.FindInParents<UIPanel>(gameObject);
        Vector3 centre = panel != null ? panel.transform.TransformPoint(new Vector3(panel.clipOffset.x, panel.clipOffset.y, 0f)) : transform.position;
        Transform nearest = null;
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform t = transform.GetChild(i);
            if (t.gameObject.activeSelf && (nearest == null || (t.position - centre).sqrMagnitude < (nearest.position - centre).sqrMagnitude)) nearest = t;
        }
        if (nearest != null) CenterOn(nearest);
    }

    public void CenterOn(Transform target)
    {
        _recenter = false;
        centeredObject = target.gameObject;
        UIPanel panel = NGUITools.FindInParents<UIPanel>(gameObject);
        if (panel != null)
        {
            Vector3 p = panel.transform.InverseTransformPoint(target.position);
            panel.clipOffset = new Vector2(p.x, p.y);
            if (panel.onClipMove != null) panel.onClipMove(panel);
        }
        if (onFinished != null) onFinished();
    }
}

/// <summary>Hands its children to onInitializeItem with their index in the row (by position, a cell
/// apart) each time it is enabled.</summary>
public class UIWrapContent : MonoBehaviour
{
    public delegate void OnInitializeItem(GameObject go, int wrapIndex, int realIndex);

    public int itemSize = 100;
    public OnInitializeItem onInitializeItem;

    void OnEnable()
    {
        for (int i = 0; i < transform.childCount; i++) UpdateItem(transform.GetChild(i), i);
    }

    protected virtual void UpdateItem(Transform item, int index)
    {
        if (onInitializeItem != null) onInitializeItem(item.gameObject, index, Mathf.RoundToInt(item.localPosition.x / itemSize));
    }
}

public static class UICamera
{
    public static bool IsPressed(GameObject go) { return false; }
}

public static class NGUITools
{
    public static T FindInParents<T>(GameObject go) where T : Component { return go == null ? null : go.GetComponentInParent<T>(); }

    public static T FindInParents<T>(Transform t) where T : Component { return t == null ? null : t.GetComponentInParent<T>(); }

    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject go = Object.Instantiate(prefab);
        go.transform.SetParent(parent.transform, false);
        go.layer = parent.layer;
        return go;
    }

    public static void SetLayer(GameObject go, int layer)
    {
        go.layer = layer;
        for (int i = 0; i < go.transform.childCount; i++) SetLayer(go.transform.GetChild(i).gameObject, layer);
    }

    public static void SetActive(GameObject go, bool state, bool compatibilityMode) { go.SetActive(state); }

    public static void PlaySound(AudioClip clip, float volume) { }

    public static T AddMissingComponent<T>(this GameObject go) where T : Component
    {
        T c = go.GetComponent<T>();
        return c != null ? c : go.AddComponent<T>();
    }
}

public static class NGUIMath
{
    /// <summary>The widgets' bounds under the transform, in world space.</summary>
    public static Bounds CalculateAbsoluteWidgetBounds(Transform t)
    {
        Bounds b = new Bounds(t.position, Vector3.zero);
        foreach (UIWidget w in t.GetComponentsInChildren<UIWidget>())
            b.Encapsulate(new Bounds(w.transform.position, Vector3.Scale(w.transform.lossyScale, new Vector3(w.localSize.x, w.localSize.y, 0f))));
        return b;
    }
}
