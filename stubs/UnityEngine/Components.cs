// Stand-in for the UnityEngine components and assets the game touches (lights, audio, materials,
// colliders, physics settings, animators, render settings): they hold their values, nothing is
// drawn or heard. Written from the game's calls; not Unity's code.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Light : Behaviour
    {
        public float intensity = 1f, range = 10f;
        public int cullingMask = -1;
        public Color color = Color.white;
        public Flare flare;
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public float volume = 1f;
        public bool loop;
        public bool isPlaying { get; private set; }

        public void PlayOneShot(AudioClip c) { }
        public void Play() { isPlaying = true; }
        public void PlayDelayed(float delay) { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }

    public class AudioListener : Behaviour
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

        readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        public Color color = Color.white;

        public void SetTexture(string name, Texture t) { _textures[name] = t; }
        public void SetFloat(string name, float v) { _floats[name] = v; }
        public float GetFloat(string name) { float v; return _floats.TryGetValue(name, out v) ? v : 0f; }
        public void SetColor(string name, Color c) { if (name == "_Color") color = c; }

        public Texture GetTexture(string name) { Texture t; return _textures.TryGetValue(name, out t) ? t : null; }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        /// <summary>The world box around the turned box.</summary>
        public override Bounds bounds
        {
            get
            {
                Bounds b = new Bounds(transform.TransformPoint(center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) * 2 - 1, (i & 2) - 1, (i & 4) / 2 - 1))));
                return b;
            }
        }
    }

    public enum AvatarIKGoal { LeftFoot, RightFoot, LeftHand, RightHand }

    public struct AnimatorStateInfo
    {
        internal string state;
        public bool IsName(string name) { return state == name; }
    }

    public struct AnimatorTransitionInfo
    {
        internal string transition;
        public bool IsName(string name) { return transition == name; }
    }

    /// <summary>Holds its parameters and the state last crossfaded to. No clip plays: the root moves forward
    /// at the "Speed" parameter (a walk's root motion), and the scripts on the object get OnAnimatorMove
    /// each frame to apply it.</summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> _params = new Dictionary<string, object>();
        string _state = "Idle";

        public float speed = 1f;
        public Vector3 deltaPosition { get { return transform.forward * GetFloat("Speed") * speed * Time.deltaTime; } }
        public Quaternion rootRotation { get { return transform.rotation; } }

        public void SetBool(string name, bool value) { _params[name] = value; }
        public bool GetBool(string name) { return _params.TryGetValue(name, out object v) && (bool)v; }
        public void SetFloat(string name, float value) { _params[name] = value; }
        public float GetFloat(string name) { return _params.TryGetValue(name, out object v) ? (float)v : 0f; }
        public void SetInteger(string name, int value) { _params[name] = value; }
        public int GetInteger(string name) { return _params.TryGetValue(name, out object v) ? (int)v : 0; }

        public void CrossFade(string state, float duration, int layer = -1) { _state = state; }
        public void ForceStateNormalizedTime(float time) { }
        public bool IsInTransition(int layer) { return false; }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) { return new AnimatorStateInfo { state = _state }; }
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layer) { return new AnimatorStateInfo(); }
        public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layer) { return new AnimatorTransitionInfo(); }

        public void SetLookAtPosition(Vector3 p) { }
        public void SetLookAtWeight(float weight, float body = 0f, float head = 1f, float eyes = 0f, float clamp = 0.5f) { }
        public void SetIKPosition(AvatarIKGoal goal, Vector3 p) { }
        public void SetIKPositionWeight(AvatarIKGoal goal, float w) { }
        public void SetIKRotation(AvatarIKGoal goal, Quaternion r) { }
        public void SetIKRotationWeight(AvatarIKGoal goal, float w) { }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
    }

    public class TextAsset : Object
    {
        public string text = string.Empty;
    }

    public static class RenderSettings
    {
        public static Material skybox;
        public static Color ambientLight, fogColor;
        public static float fogStartDistance, fogEndDistance;
    }

    public class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public float constant;
            public static implicit operator MinMaxCurve(float v) { return new MinMaxCurve { constant = v }; }
        }

        public class EmissionModule
        {
            public MinMaxCurve rateOverTime;
        }

        public bool isPlaying { get; private set; }
        public float startLifetime = 5f, gravityModifier, emissionRate = 10f;
        public EmissionModule emission { get; } = new EmissionModule();

        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }
}
