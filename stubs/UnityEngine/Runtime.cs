// A stand-in for the Unity engine (no engine on these machines): time, scripted input, screen,
// application, log, JSON and built-in resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    /// <summary>Simulated time: EngineLoop advances every clock by its fixed step each frame.</summary>
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }

        internal static void Advance(float step)
        {
            frameCount++;
            unscaledDeltaTime = step;
            deltaTime = step;
            time += deltaTime;
            unscaledTime += step;
            realtimeSinceStartup += step;
        }

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = realtimeSinceStartup = 0f;
            frameCount = 0;
        }
    }

    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, Delete, Minus, Equals, LeftShift, LeftControl,
        UpArrow, DownArrow, LeftArrow, RightArrow,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    /// <summary>
    /// Input as the host scripts it through EngineLoop: a key or button is down on the first frame it
    /// is held and up on the first frame after it is released.
    /// </summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> OnceKeys = new HashSet<KeyCode>();
        private static readonly HashSet<int> OnceButtons = new HashSet<int>();
        private static HashSet<KeyCode> _keys = new HashSet<KeyCode>(), _keysDown = new HashSet<KeyCode>();
        private static HashSet<int> _buttons = new HashSet<int>(), _buttonsDown = new HashSet<int>();
        private static readonly Touch[] NoTouches = Array.Empty<Touch>();

        public static Vector3 mousePosition { get; private set; }
        /// <summary>The host scripts no wheel or touch screen, so both stay at rest.</summary>
        public static Vector2 mouseScrollDelta => Vector2.zero;
        public static int touchCount => NoTouches.Length;

        public static Touch GetTouch(int index) => NoTouches[index];
        public static bool GetKey(KeyCode key) => _keys.Contains(key);
        public static bool GetKeyDown(KeyCode key) => _keysDown.Contains(key);
        public static bool GetMouseButtonDown(int button) => _buttonsDown.Contains(button);

        internal static void PressOnce(KeyCode key) => OnceKeys.Add(key);

        internal static void PressMouse(Vector2 screenPosition, int button)
        {
            mousePosition = screenPosition;
            OnceButtons.Add(button);
        }

        internal static void BeginFrame()
        {
            var keys = new HashSet<KeyCode>(OnceKeys);
            OnceKeys.Clear();
            (_keys, _keysDown) = Changes(_keys, keys);
            var buttons = new HashSet<int>(OnceButtons);
            OnceButtons.Clear();
            (_buttons, _buttonsDown) = Changes(_buttons, buttons);
        }

        private static (HashSet<T>, HashSet<T>) Changes<T>(HashSet<T> before, HashSet<T> now)
        {
            var down = new HashSet<T>(now);
            down.ExceptWith(before);
            return (now, down);
        }

        internal static void Reset()
        {
            OnceKeys.Clear();
            OnceButtons.Clear();
            BeginFrame();
            mousePosition = Vector3.zero;
        }
    }

    public enum FullScreenMode { Windowed, FullScreenWindow }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    /// <summary>The player window: 1920×1080 until the host or the client calls SetResolution.</summary>
    public static class Screen
    {
        internal const int DefaultWidth = 1920, DefaultHeight = 1080;

        public static int width { get; private set; } = DefaultWidth;
        public static int height { get; private set; } = DefaultHeight;
        public static bool fullScreen { get; set; }
        public static FullScreenMode fullScreenMode { get; set; }
        public static int sleepTimeout { get; set; }
        public static Rect safeArea => new Rect(0f, 0f, width, height);

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = Math.Max(1, width);
            Screen.height = Math.Max(1, height);
            fullScreen = fullscreen;
        }
    }

    public static class Application
    {
        /// <summary>The stand-in runs as a desktop player.</summary>
        public static bool isMobilePlatform => false;
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>RISE_OF_AGES_PERSISTENT_DATA_PATH when set (so runs and tests keep apart), else a folder in the user's local data; created on first use.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("RISE_OF_AGES_PERSISTENT_DATA_PATH");
                if (string.IsNullOrWhiteSpace(path))
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RiseOfAges");
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string streamingAssetsPath => Path.Combine(Directory.GetCurrentDirectory(), "Assets", "StreamingAssets");

        public static void Quit() => Quit(0);

        /// <summary>Recorded for the host (EngineLoop.QuitRequested and ExitCode); the first request wins.</summary>
        public static void Quit(int exitCode) => EngineLoop.RequestQuit(exitCode);
    }

    /// <summary>The player's log goes to standard error, leaving standard output to the host.</summary>
    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
    }

    /// <summary>
    /// JSON of the fields the engine serializes: public ones and [SerializeField] private ones, never
    /// properties, readonly or [NonSerialized] fields.
    /// </summary>
    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { SerializedFieldsOnly } },
        };

        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), Options);

        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, Options);

        private static void SerializedFieldsOnly(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object) return;
            info.Properties.Clear();
            for (Type type = info.Type; type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute)) || (!field.IsPublic && !field.IsDefined(typeof(SerializeField)))) continue;
                    JsonPropertyInfo property = info.CreateJsonPropertyInfo(field.FieldType, field.Name);
                    property.Get = field.GetValue;
                    property.Set = field.SetValue;
                    info.Properties.Add(property);
                }
            }
        }
    }

    public static class Resources
    {
        /// <summary>The engine's built-in fonts; the stand-in ships no other built-in resource.</summary>
        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            if (typeof(T) == typeof(Font) && (path == "Arial.ttf" || path == "LegacyRuntime.ttf"))
            {
                return (T)(Object)new Font { name = Path.GetFileNameWithoutExtension(path) };
            }
            return null;
        }
    }
}
