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

    public void UpdateAnchors() { }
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
