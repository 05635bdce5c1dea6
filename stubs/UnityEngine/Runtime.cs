// Stand-in for the game engine's runtime services (not the engine itself): time, input, screen, log,
// UI, events, scenes and media, written from what src/ and example/ use.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>
    /// Time, Input and Screen keep plain static state for the host to set and read. AudioSource,
    /// Animator and ParticleSystem play nothing and only write a log line through Debug, which
    /// prints to standard error rather than to Unity's console and log file. fixedDeltaTime has no
    /// setter here, unlike Unity's.
    /// </summary>
    public static class Time
    {
        public static float timeScale = 1f;
        public static float deltaTime { get; internal set; } = 0.02f;
        /// <summary>The frame loop runs FixedUpdate every 0.02 s of scaled time.</summary>
        public static float fixedDeltaTime => 0.02f;
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        internal static void Reset() { timeScale = 1; time = unscaledTime = 0; deltaTime = 0.02f; }
    }

    public enum KeyCode { None, Q, E, R, T, Keypad2, Keypad4, Keypad6, Keypad8 }

    /// <summary>Input state, set by the host from its commands.</summary>
    public static class Input
    {
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly HashSet<string> down = new HashSet<string>();
        static readonly Dictionary<string, float> held = new Dictionary<string, float>();

        public static void SetAxis(string name, float value) => axes[name] = value;
        /// <summary>Presses a key or button: down for one frame, held for the given seconds.</summary>
        public static void Press(string name, float seconds = 0) { down.Add(name); held[name] = Time.unscaledTime + Math.Max(seconds, 0.02f); }
        internal static void EndFrame()
        {
            down.Clear();
            foreach (var k in held.Where(h => h.Value <= Time.unscaledTime).Select(h => h.Key).ToList()) held.Remove(k);
        }
        internal static void Reset() { axes.Clear(); down.Clear(); held.Clear(); }

        public static float GetAxis(string name) => axes.TryGetValue(name, out var v) ? v : 0f;
        public static bool GetButtonDown(string name) => down.Contains(name);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key.ToString());
        public static bool GetKey(KeyCode key) => held.ContainsKey(key.ToString());
    }

    public static class Screen
    {
        public static int width = 1280, height = 720;
        public static bool fullScreen;
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
    }

    public static class Application
    {
        public static void Quit() => Engine.Quit = true;
    }

    public static class Debug
    {
        static readonly object gate = new object();
        public static void Log(object message) { lock (gate) Console.Error.WriteLine(message); }
        public static void LogError(object message) => Log("ERROR: " + message);
        public static void LogException(Exception e) => Log("EXCEPTION: " + e);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100, 100);
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
    }

    public class Material : Object { public Material(string name) { this.name = name; } }
    public class Sprite : Object { }
    public class Renderer : Component { public Material material; }
    public class MeshRenderer : Renderer { }
    public class AudioClip : Object { public AudioClip(string name) { this.name = name; } }
    public class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip) => Debug.Log($"[AUDIO] {gameObject.name} plays {clip.name}");
    }
    public class Animator : Behaviour
    {
        public void SetTrigger(string name) => Debug.Log($"[ANIMATOR] {gameObject.name} trigger {name}");
    }
    /// <summary>Alive for its duration after it starts; plays nothing.</summary>
    public class ParticleSystem : MonoBehaviour
    {
        public float duration = 1f;
        float startedAt = -1;
        void OnEnable() { startedAt = Time.time; Debug.Log($"[PARTICLES] {gameObject.name} plays"); }
        public bool IsAlive() => startedAt >= 0 && Time.time - startedAt < duration;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() { foreach (var l in listeners.ToList()) l(); }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current = new EventSystem();
        public GameObject currentSelectedGameObject;
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName)
        {
            // A scene name that is missing from Engine.Scenes throws here. Unity only logs an
            // error and loads nothing.
            if (!Engine.Scenes.Keys.Any(k => string.Equals(k, sceneName, StringComparison.OrdinalIgnoreCase)))
                throw new ArgumentException($"Scene '{sceneName}' is not in the build settings.");
            Engine.PendingScene = sceneName;
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text = "";
        public Color color = Color.black;
    }

    public class Image : MonoBehaviour
    {
        public Color color = Color.white;
        public Sprite sprite;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        public bool IsInteractable() => interactable;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class InputField : Selectable
    {
        string _text = "";
        /// <summary>Setting it also sets the Text under it.</summary>
        public string text
        {
            get => _text;
            set
            {
                _text = value ?? "";
                foreach (Transform child in transform)
                    if (child.GetComponent<Text>() is Text t) t.text = _text;
            }
        }
    }
}
