// Stand-in for the UnityEngine rendering types the game touches (textures, meshes, renderers, cameras,
// UI rects, image decoding): they hold what the game sets; nothing is drawn. Not Unity's code.
namespace UnityEngine
{
    public class Texture : Object { }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { }

        Texture2D() { }
    }

    public class RenderTexture : Texture { }

    public class Mesh : Object { }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Renderer : Component
    {
        public Material[] sharedMaterials = new Material[0];
    }

    public class Camera : Behaviour
    {
        public RenderTexture targetTexture;
        public int cullingMask = -1;
    }

    public struct Rect
    {
        public float width;
    }

    public class RectTransform : Component
    {
        public Rect rect;
    }

    public static class ImageConversion
    {
        /// <summary>Nothing is decoded; false for no data.</summary>
        public static bool LoadImage(Texture2D tex, byte[] data) { return data != null && data.Length > 0; }
    }
}
