// Stand-in for the UnityEngine rendering types the game touches (textures, meshes, renderers, cameras,
// UI rects, image decoding): they hold what the game sets; nothing is drawn. Not Unity's code.
namespace UnityEngine
{
    public class Texture : Object
    {
        public float mipMapBias;
    }

    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { }

        Texture2D() { }

        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }

        /// <summary>Nothing is drawn here, so the picture is a blank JPEG (start and end markers only).</summary>
        public byte[] EncodeToJPG() { return new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 }; }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;

        public RenderTexture(int width, int height, int depth) { }

        RenderTexture() { }
    }

    public class Mesh : Object { }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Renderer : Component
    {
        public Material[] sharedMaterials = new Material[0];
        public bool enabled = true, receiveShadows = true, castShadows = true;

        public Material[] materials { get { return (Material[])sharedMaterials.Clone(); } set { sharedMaterials = value; } }

        public Material sharedMaterial
        {
            get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; }
            set
            {
                if (sharedMaterials.Length == 0) sharedMaterials = new Material[1];
                sharedMaterials[0] = value;
            }
        }

        public Material material { get { return sharedMaterial; } set { sharedMaterial = value; } }
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }
    public class Flare : Object { }

    public class Camera : Behaviour
    {
        public RenderTexture targetTexture;
        public int cullingMask = -1;
        public float fieldOfView = 60f, farClipPlane = 1000f;

        /// <summary>The enabled camera tagged "MainCamera".</summary>
        public static Camera main
        {
            get { return System.Array.Find(FindObjectsOfType<Camera>(), c => c.enabled && c.tag == "MainCamera"); }
        }

        public void Render() { }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public class RectTransform : Component
    {
        public Vector2 sizeDelta;
        public Rect rect { get { return new Rect(0f, 0f, sizeDelta.x, sizeDelta.y); } }
    }

    public static class ImageConversion
    {
        /// <summary>Nothing is decoded; false for no data.</summary>
        public static bool LoadImage(Texture2D tex, byte[] data) { return data != null && data.Length > 0; }
    }
}
