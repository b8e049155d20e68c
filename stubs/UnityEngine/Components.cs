// Stand-in for the UnityEngine components and assets the game touches (lights, audio, materials,
// colliders, physics settings, animators, render settings): they hold their values, nothing is
// drawn or heard. Written from the game's calls; not Unity's code.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Light : Behaviour
    {
        public float intensity = 1f;
        public int cullingMask = -1;
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public float volume = 1f;

        public void PlayOneShot(AudioClip c) { }
    }

    public static class AudioListener
    {
        public static bool pause;
    }

    public class Shader : Object { }

    public class Material : Object
    {
        public Shader shader;

        public Material(Shader shader) { this.shader = shader; }

        readonly Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();

        public void CopyPropertiesFromMaterial(Material m) { }

        public void SetTexture(string name, Texture t) { _textures[name] = t; }

        public Texture GetTexture(string name) { Texture t; return _textures.TryGetValue(name, out t) ? t : null; }
    }

    public class Collider : Component
    {
        public bool enabled = true;

        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        public override Bounds bounds { get { return new Bounds(transform.TransformPoint(center), Vector3.Scale(transform.lossyScale, size)); } }
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        public static void IgnoreCollision(Collider a, Collider b, bool ignore = true) { }
    }

    public class Animator : Behaviour
    {
        readonly System.Collections.Generic.Dictionary<string, bool> _bools = new System.Collections.Generic.Dictionary<string, bool>();

        public void SetBool(string name, bool value) { _bools[name] = value; }
    }

    public static class RenderSettings
    {
        public static Material skybox;
    }
}
