// Stand-in for UnityEngine's static services: Time (a fixed step of game time a frame), Input (what the
// host sets), PlayerPrefs (kept in a file under Application.persistentDataPath), Debug (to stderr),
// Application, Screen, SystemInfo, QualitySettings and the scene manager. Not Unity's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime = 0.02f;
        public static float timeScale = 1f;
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup { get { return time; } }
        public static float timeSinceLevelLoad { get { return time - levelStart; } }
        internal static float levelStart;

        /// <summary>Game time a frame takes.</summary>
        public static float step = 1f / 30f;

        internal static void Advance()
        {
            deltaTime = step * timeScale;
            time += deltaTime;
            frameCount++;
        }
    }

    public enum KeyCode { None = 0, Backspace = 8, Space = 32, Escape = 27 }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public TouchPhase phase;
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> _down = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> _axes = new Dictionary<string, float>();
        static readonly HashSet<string> _buttonsDown = new HashSet<string>(), _buttonsUp = new HashSet<string>();

        public static Vector3 acceleration;
        public static Touch[] touches = new Touch[0];
        public static int touchCount { get { return touches.Length; } }

        /// <summary>The names of the game controllers plugged in; the host sets them.</summary>
        public static string[] joysticks = new string[0];

        public static string[] GetJoystickNames() { return joysticks; }

        public static bool GetKeyDown(KeyCode key) { return _down.Contains(key); }
        public static float GetAxis(string name) { return _axes.TryGetValue(name, out float v) ? v : 0f; }
        public static float GetAxisRaw(string name) { return GetAxis(name); }
        public static bool GetButtonDown(string name) { return _buttonsDown.Contains(name); }
        public static bool GetButtonUp(string name) { return _buttonsUp.Contains(name); }

        /// <summary>A controller button goes down (or up) for the next frame.</summary>
        public static void PressButton(string name, bool down) { (down ? _buttonsDown : _buttonsUp).Add(name); }

        /// <summary>The key is down for the next frame.</summary>
        public static void PressKey(KeyCode key) { _down.Add(key); }

        /// <summary>The axis holds this value until it is set again.</summary>
        public static void SetAxis(string name, float value) { _axes[name] = value; }

        internal static void EndFrame()
        {
            _down.Clear();
            _buttonsDown.Clear();
            _buttonsUp.Clear();
        }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> _prefs;
        static string _file;

        static Dictionary<string, string> Prefs
        {
            get
            {
                string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (_prefs == null || file != _file)
                {
                    _file = file;
                    _prefs = File.Exists(file)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))
                        : new Dictionary<string, string>();
                }
                return _prefs;
            }
        }

        public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
        public static string GetString(string key, string defaultValue = "") { return Prefs.TryGetValue(key, out string v) ? v : defaultValue; }
        public static void SetString(string key, string value) { Prefs[key] = value ?? string.Empty; }
        public static void DeleteAll() { Prefs.Clear(); }

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"), JsonSerializer.Serialize(Prefs));
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.Error.WriteLine(message); }
        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
        public static void LogException(Exception e) { Console.Error.WriteLine("Exception: " + e); }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f) { }
    }

    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

    public static class Application
    {
        public static int targetFrameRate = -1;
        public static bool runInBackground;
        public static bool isPlaying = true;
        public static ThreadPriority backgroundLoadingPriority = ThreadPriority.BelowNormal;
        public static string identifier = "com.jallerel.pts";

        /// <summary>Where saves and photos go; the host sets it.</summary>
        public static string persistentDataPath = Path.Combine(Path.GetTempPath(), "pts");

        /// <summary>Set once the game has asked to quit.</summary>
        public static bool quitRequested;

        public static void Quit()
        {
            quitRequested = true;
            Debug.Log("Application.Quit");
        }

        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }

        [Obsolete("Use SceneManager.LoadScene")]
        public static void LoadLevel(string name) { SceneManagement.SceneManager.LoadScene(name); }

        [Obsolete("Use SceneManager.LoadSceneAsync")]
        public static AsyncOperation LoadLevelAsync(string name) { return SceneManagement.SceneManager.LoadSceneAsync(name); }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        public static int width = 1280;
        public static int height = 720;
        public static int sleepTimeout = SleepTimeout.SystemSetting;

        public static void SetResolution(int w, int h, bool fullscreen)
        {
            width = w;
            height = h;
        }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier = "standin-" + Environment.MachineName;
        public static int systemMemorySize = 2048;
        public static string deviceModel = "Stand-in device";
        public static string graphicsDeviceName = "No GPU";
    }

    public static class QualitySettings
    {
        public static int level { get; private set; } = 1;

        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) { level = index; }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        internal static string active;

        public static Scene GetActiveScene() { return new Scene { name = active }; }

        /// <summary>Loads the scene at the start of the next frame.</summary>
        public static void LoadScene(string sceneName) { PlayerLoop.LoadLater(sceneName); }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) { return PlayerLoop.LoadAsync(sceneName, mode); }

        /// <summary>Told of each scene once its objects are built.</summary>
        public static event UnityEngine.Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;

        internal static void Loaded(string name, LoadSceneMode mode)
        {
            if (sceneLoaded != null) sceneLoaded(new Scene { name = name }, mode);
        }
    }

    public enum LoadSceneMode { Single, Additive }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}
