// Stand-in for UnityEngine (Unity engine): Time, Debug, Application, Screen, PlayerPrefs, Input and the attributes.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    /// <summary>Advanced only by EngineLoop.Step, never by the wall clock.</summary>
    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;

        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            // Unlike Unity, which limits deltaTime to Time.maximumDeltaTime, this applies no cap;
            // with timeScale 0.5, a step of 1 gives deltaTime 0.5 and time grows by 0.5, while
            // unscaledTime and realtimeSinceStartup grow by 1.
            deltaTime = dt * timeScale;
            time += deltaTime;
            unscaledTime += dt;
            realtimeSinceStartup += dt;
            frameCount++;
        }

        internal static void ResetState()
        {
            deltaTime = unscaledDeltaTime = time = unscaledTime = realtimeSinceStartup = 0f;
            frameCount = 0;
            timeScale = 1f;
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    /// <summary>Writes to the console and raises Application.logMessageReceived.</summary>
    public static class Debug
    {
        /// <summary>Stand-in setter; true by default and after EngineLoop.Reset.</summary>
        public static bool isDebugBuild { get; set; } = true;

        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");

        static void Write(LogType type, object message, string stackTrace = "")
        {
            var text = message?.ToString() ?? "Null";
            Console.WriteLine(type == LogType.Log ? text : "[" + type + "] " + text);
            Application.RaiseLog(text, stackTrace, type);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        /// <summary>UNITY_PERSISTENT_DATA_PATH, else ~/.unity-standin/persistent; created on use.</summary>
        public static string persistentDataPath
        {
            get
            {
                var p = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(p)) p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".unity-standin", "persistent");
                Directory.CreateDirectory(p);
                return p;
            }
        }

        public static string productName { get; set; } = "Zombies";
        /// <summary>Unity's default bundle identifier for the product.</summary>
        public static string identifier => "com.DefaultCompany." + productName;
        public static string version { get; set; } = "1.0";
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>Stand-in: the last address given to OpenURL.</summary>
        public static string LastOpenedUrl { get; private set; }

        /// <summary>Stand-in: set by Quit (which saves PlayerPrefs, as Unity does on quitting); the host ends its loop on it.</summary>
        public static bool IsQuitting { get; private set; }

        /// <summary>
        /// Unity hands the address to the system to open; this stub only records it and logs it.
        /// </summary>
        public static void OpenURL(string url)
        {
            LastOpenedUrl = url;
            Debug.Log("OpenURL: " + url);
        }

        public static void Quit()
        {
            IsQuitting = true;
            PlayerPrefs.Save();
        }
        internal static void RaiseLog(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);

        internal static void ResetState()
        {
            LastOpenedUrl = null;
            IsQuitting = false;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Unity's Screen.width and Screen.height are read-only and report the real screen; here
        /// they are settable and start from fixed values.
        /// </summary>
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Unity gives a per-device identifier; this stub always returns the same fixed string.
        /// </summary>
        public static string deviceUniqueIdentifier => "standin-device-0001";
    }

    public static class AudioListener
    {
        public static float volume { get; set; } = 1f;
    }

    /// <summary>In memory; read from persistentDataPath/PlayerPrefs.json on first use, written there by Save.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> data;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, object> Data
        {
            get
            {
                if (data != null) return data;
                data = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                    foreach (var p in JObject.Parse(File.ReadAllText(FilePath)).Properties())
                        data[p.Name] = p.Value.Type == JTokenType.Integer ? (int)p.Value : (object)(string)p.Value;
                return data;
            }
        }

        public static bool HasKey(string key) => Data.ContainsKey(key);
        public static int GetInt(string key, int defaultValue = 0) => Data.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Data.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void SetInt(string key, int value) => Data[key] = value;
        public static void SetString(string key, string value) => Data[key] = value ?? "";
        public static void DeleteAll() => Data.Clear();

        public static void Save()
        {
            var jo = new JObject();
            foreach (var p in Data) jo[p.Key] = JToken.FromObject(p.Value);
            File.WriteAllText(FilePath, jo.ToString());
        }

        internal static void Drop() => data = null;
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        LeftShift = 304, Mouse0 = 323, Mouse1, Mouse2,
    }

    /// <summary>State set by a run through SetKey / SetMousePosition; Down and Up last until the end of the next step.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        public static Vector3 mousePosition { get; private set; }
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);

        /// <summary>Stand-in: press (true) or release (false) a key or mouse button (KeyCode.Mouse0..2).</summary>
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed) { if (held.Add(key)) down.Add(key); }
            else if (held.Remove(key)) up.Add(key);
        }

        /// <summary>Stand-in.</summary>
        public static void SetMousePosition(Vector3 position) => mousePosition = position;

        internal static void EndFrame()
        {
            down.Clear();
            up.Clear();
        }

        internal static void ResetState()
        {
            held.Clear();
            EndFrame();
            mousePosition = Vector3.zero;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }

    /// <summary>AddComponent adds the named components first when missing.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        /// <summary>
        /// This holds the only required type; Unity's RequireComponent also has m_Type1 and m_Type2
        /// and constructors taking up to three types.
        /// </summary>
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public abstract class PropertyAttribute : Attribute { }

    public sealed class RangeAttribute : PropertyAttribute
    {
        /// <summary>
        /// The bounds are dropped in this stub, unlike Unity, which keeps them in the attribute's
        /// min and max fields.
        /// </summary>
        public RangeAttribute(float min, float max) { }
    }

    public sealed class HeaderAttribute : PropertyAttribute
    {
        /// <summary>
        /// The text is dropped in this stub, unlike Unity, which keeps it in the attribute's header
        /// field.
        /// </summary>
        public HeaderAttribute(string header) { }
    }
}
