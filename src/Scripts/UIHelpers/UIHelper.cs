/*
 * Keeps a singleton list of NGUI widgets and tests rays against their bounds, a hit test that
 * needs no physics raycast. Widgets are added singly or by walking a transform tree for
 * BoxColliders. Each entry either caches world bounds when added or recomputes them on every
 * Raycast. Bounds are the widget's absolute bounds scaled by the collider-to-widget size ratio, so
 * a collider bigger than its widget widens the hit area. Raycast fills an array from the caller
 * and returns how many entries it wrote.
 */
using UnityEngine;

public class UIHelperHit
{
    public UIWidget widget;
    public Vector3 point;
    public GameObject go;
}

/// <summary>
/// One list entry; bounds is read only when cache is true.
/// </summary>
struct UIHitData
{
    public bool cache;
    public UIWidget widget;
    public Bounds bounds;
}

public class UIHelper
{
    BetterList<UIHitData> _uiObjects = new BetterList<UIHitData>();

    private static UIHelper _instance;
    private UIHelper()
    {
    }
    public static UIHelper Instance
    {
        get 
        {
            if (_instance == null)
            {
                _instance = new UIHelper();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Scratch struct shared by AddWidget; Add stores a copy, and for uncached entries bounds keeps
    /// a value from an earlier add that Raycast never reads.
    /// </summary>
    static UIHitData _hitData;

    /// <summary>
    /// A null widget is ignored; duplicates are not checked, so a widget added twice yields two
    /// entries and two hits.
    /// </summary>
    public void AddWidget(UIWidget w, BoxCollider box, bool cache)
    {
        if (w == null)
            return;

        if (cache)
        {
            Bounds b = CalculateBounds(w, box);
            _hitData.bounds = b;
        }

        _hitData.widget = w;
        _hitData.cache = cache;

        _uiObjects.Add(_hitData);
    }

    /// <summary>
    /// Scales only x and y extents. Example: widget 100x20 with a 100x40 collider doubles
    /// extents.y, so the hit box is twice as tall as the widget.
    /// </summary>
    static Bounds CalculateBounds(UIWidget w, BoxCollider box)
    {
        Bounds b = NGUIMath.CalculateAbsoluteWidgetBounds(w.cachedTransform);
        Vector3 e = b.extents;
        e.x *= box.size.x / w.localSize.x;
        e.y *= box.size.y / w.localSize.y;
        b.extents = e;
        return b;
    }

    /// <summary>
    /// Uses the widget's own BoxCollider and caches by default.
    /// </summary>
    public void AddWidget(UIWidget w, bool cache = true)
    {
        AddWidget(w, w.GetComponent<BoxCollider>(), cache);
    }

    public void Add(UIButton btn)
    {
        AddWidget(btn.GetComponent<UIWidget>());
    }
    public void Remove(UIButton btn)
    {
        RemoveWidget(btn.GetComponent<UIWidget>());
    }

    /// <summary>
    /// Depth-first walk: every node with a BoxCollider is passed to AddWidget and its name is
    /// logged, and a node without a UIWidget is then skipped.
    /// </summary>
    public void AddAll(Transform tf, bool cache = true)
    {
        // some labels are too small. it better to enlarge collider's size, e.g. loc_copy at settings_screen

        BoxCollider  box = tf.GetComponent<BoxCollider>();
        if (box != null)
        {
            AddWidget(tf.GetComponent<UIWidget>(), box, cache);
            Debug.Log("UIHelper: "+ tf.name);
        }

        for (int i = 0; i < tf.childCount; ++i)
        {
            AddAll(tf.GetChild(i), cache);
        }
    }

    public void RemoveAll(Transform tf)
    {
        BoxCollider box = tf.GetComponent<BoxCollider>();
        if (box != null)
        {
            RemoveWidget(tf.GetComponent<UIWidget>());
        }

        for (int i = 0; i < tf.childCount; ++i)
        {
            RemoveAll(tf.GetChild(i));
        }
    }

    /// <summary>
    /// Removes every entry for w; --i rechecks the index that RemoveAt has just shifted down.
    /// </summary>
    public void RemoveWidget(UIWidget w)
    {
        for (int i = 0; i < _uiObjects.Count; ++i)
        {
            if (_uiObjects[i].widget == w)
            {
                _uiObjects.RemoveAt(i);
                --i;
            }
        } 
    }
    public void Remove(GameObject go)
    {
        RemoveWidget(go.GetComponent<UIWidget>());
    }

    public void Add(GameObject go)
    {
        AddWidget(go.GetComponent<UIWidget>());
    }

    public void Clear()
    {
        _uiObjects.Clear();
    }

    /// <summary>
    /// hits must already hold enough non-null elements for every possible hit, because elements are
    /// written in place and the index is not checked against the array length.
    /// </summary>
    public int Raycast(Ray r, UIHelperHit[] hits)
    {
        int j = 0;
        for (int i = 0; i < _uiObjects.Count; ++i)
        {
            UIWidget w = _uiObjects[i].widget;

            // Hidden widgets never count as hits.
            if (!w.isVisible)
                continue;

            // Cached bounds come from the moment of adding, so they don't follow a widget that
            // moves later.
            if (_uiObjects[i].cache)
            {
                UIHitData hd = _uiObjects[i];
                if (hd.bounds.IntersectRay(r))
                {
                    hits[j].widget = w;
                    // The hit point is the ray origin with z set to 0, not the intersection point.
                    hits[j].point = r.origin;
                    hits[j].point.z = 0;
                    hits[j].go = w.gameObject;
                    j++;
                    
                }
            }
            else
            {

                Bounds b = CalculateBounds(_uiObjects[i].widget, _uiObjects[i].widget.GetComponent<BoxCollider>());
                if (b.IntersectRay(r))
                {
                    hits[j].widget = w;
                    hits[j].point = r.origin;
                    hits[j].point.z = 0;
                    hits[j].go = w.gameObject;
                    j++;
                    
                }

            }
        }
        return j;
    }
}
