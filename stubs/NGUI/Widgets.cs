// Stand-in for the NGUI plug-in's widgets (UIWidget, UILabel, UISprite, UITexture): they hold what the game sets;
// nothing is drawn. Written from the game's calls; not NGUI's code.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public Color color = Color.white;

    public float alpha { get { return color.a; } set { color.a = value; } }

    public class AnchorPoint { public int absolute; }

    public AnchorPoint topAnchor = new AnchorPoint();
    public AnchorPoint bottomAnchor = new AnchorPoint();

    public Vector2 localSize = new Vector2(100f, 40f);

    public void UpdateAnchors() { }

    public Transform cachedTransform { get { return transform; } }

    /// <summary>Drawn: enabled, in an active object, not faded out.</summary>
    public bool isVisible { get { return enabled && gameObject.activeInHierarchy && alpha > 0.001f; } }
}

public class UILabel : UIWidget
{
    public string text = string.Empty;
}

public class UISprite : UIWidget
{
    public string spriteName = string.Empty;
}

public class UITexture : UIWidget
{
    public Texture mainTexture;
}
