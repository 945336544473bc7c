// Stand-in for the Unity engine: Application, Time, Input, Screen, Debug, Resources and the inspector attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum LogType { Error, Warning, Log, Exception }

    public static class Debug
    {
        static void Write(LogType type, string message, string stackTrace = "")
        {
            Console.WriteLine((type == LogType.Log ? message : type + ": " + message) + (stackTrace == "" ? "" : "\n" + stackTrace));
        }
        public static void Log(object message) => Write(LogType.Log, message?.ToString() ?? "Null");
        public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString() ?? "Null");
        public static void LogError(object message) => Write(LogType.Error, message?.ToString() ?? "Null");
        public static void LogException(Exception exception) => Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
    }

    /// <summary>The host sets dataPath (and the other paths) before it loads a scene.</summary>
    public static class Application
    {
        static string _dataPath, _streamingAssetsPath;
        public static string dataPath
        {
            get => _dataPath ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data").Replace('\\', '/');
            set => _dataPath = value;
        }
        public static string streamingAssetsPath { get => _streamingAssetsPath ?? dataPath + "/StreamingAssets"; set => _streamingAssetsPath = value; }
        /// <summary>
        /// Fixed at true, unlike Unity, where the Editor reports false outside play mode.
        /// </summary>
        public static bool isPlaying => true;

        public static void Quit() => Engine.Quit();

        /// <summary>Opens a URL or file with the desktop; here it is recorded in Engine.OpenedURLs and printed.</summary>
        public static void OpenURL(string url)
        {
            Engine.OpenedURLs.Add(url);
            Console.WriteLine("OpenURL: " + url);
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }

        internal static void Advance(float frame)
        {
            frameCount++;
            deltaTime = frame;
            time += deltaTime;
            // realtimeSinceStartup moves by the same simulated step as time, whereas in Unity it
            // follows the wall clock.
            realtimeSinceStartup += frame;
        }

        internal static void Reset()
        {
            time = deltaTime = realtimeSinceStartup = 0;
            frameCount = 0;
        }
    }

    public enum KeyCode { Tab = 9, Return = 13, RightShift = 303, LeftShift = 304, KeypadEnter = 271 }

    /// <summary>The keyboard state of the current frame; the host presses keys through Engine.PressKey and HoldKey.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> _held = new HashSet<KeyCode>(), _down = new HashSet<KeyCode>();
        static readonly List<KeyValuePair<KeyCode, bool>> _pending = new List<KeyValuePair<KeyCode, bool>>();
        static readonly HashSet<KeyCode> _pressed = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) => _held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => _down.Contains(key);
        public static bool anyKeyDown => _down.Count > 0;

        internal static void Press(KeyCode key) { Hold(key, true); _pressed.Add(key); }
        internal static void Hold(KeyCode key, bool held) => _pending.Add(new KeyValuePair<KeyCode, bool>(key, held));

        internal static void BeginFrame()
        {
            foreach (var p in _pending)
            {
                if (p.Value && _held.Add(p.Key)) _down.Add(p.Key);
                if (!p.Value) _held.Remove(p.Key);
            }
            _pending.Clear();
        }

        internal static void EndFrame()
        {
            _down.Clear();
            foreach (KeyCode k in _pressed) Hold(k, false);
            _pressed.Clear();
        }

        internal static void Reset() { _held.Clear(); _down.Clear(); _pending.Clear(); _pressed.Clear(); }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        /// <summary>
        /// The size changes at once and fullscreen is ignored, whereas Unity applies the switch
        /// only after the current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    /// <summary>
    /// Assets in a Resources folder. A built player has none as files; here Load looks in dataPath/Resources
    /// for a picture of that name, and gives null when nothing ships.
    /// </summary>
    public static class Resources
    {
        static Texture2D LoadTexture(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            string dir = Path.Combine(Application.dataPath, "Resources", Path.GetDirectoryName(path) ?? "");
            string file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*")
                .FirstOrDefault(f => new[] { ".png", ".jpg", ".jpeg" }.Contains(Path.GetExtension(f).ToLowerInvariant())) : null;
            if (file == null) return null;
            var tex = new Texture2D(2, 2) { name = Path.GetFileName(path) };
            return tex.LoadImage(File.ReadAllBytes(file)) ? tex : null;
        }

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path, Type type)
        {
            if (type == typeof(Sprite))
            {
                Texture2D tex = LoadTexture(path);
                return tex == null ? null : Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            }
            return type.IsAssignableFrom(typeof(Texture2D)) ? LoadTexture(path) : null;
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    /// <summary>
    /// The header text and space height are dropped, unlike Unity, where HeaderAttribute keeps
    /// header and SpaceAttribute keeps height as fields.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class SpaceAttribute : Attribute { public SpaceAttribute(float height) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        /// <summary>
        /// Only one required type is stored, whereas Unity's RequireComponent also has m_Type1 and
        /// m_Type2 and constructors taking two or three types.
        /// </summary>
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }
}
