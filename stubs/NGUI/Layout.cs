// Stand-in for the NGUI plug-in's layout and scrolling parts (UIPanel, UIScrollView, UIGrid,
// UICenterOnChild, UICamera, NGUITools): a panel is a clip rectangle around its transform; centring on a
// child is immediate; nothing is drawn or touched. Written from the game's calls; not NGUI's code.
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

    public void CenterOn(Transform target)
    {
        centeredObject = target.gameObject;
        if (onFinished != null) onFinished();
    }
}

public static class UICamera
{
    public static bool IsPressed(GameObject go) { return false; }
}

public static class NGUITools
{
    public static T FindInParents<T>(GameObject go) where T : Component { return go == null ? null : go.GetComponentInParent<T>(); }

    public static void SetActive(GameObject go, bool state, bool compatibilityMode) { go.SetActive(state); }
}
