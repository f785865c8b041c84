// Stand-in for the Unity engine (UnityEngine): time, input, application, screen, player prefs,
// JSON, logging, scene loading and the Android bridge, which only reports what it is asked.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float timeScale = 1f;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float realtimeSinceStartup { get; private set; }

        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
            realtimeSinceStartup += dt;
        }
    }

    public enum KeyCode { None, Space, K, Escape }

    public struct Touch
    {
        public int fingerId;
    }

    public static class Input
    {
        static bool mouseNext, mouseNow;
        static readonly HashSet<KeyCode> downNext = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();

        /// <summary>
        /// Always empty in this stub, so no touch ever arrives, unlike Unity, which lists the
        /// touches of the current frame.
        /// </summary>
        public static Touch[] touches { get { return new Touch[0]; } }
        /// <summary>
        /// Only button 0 can report a press in this stub; Unity reports every mouse button.
        /// </summary>
        public static bool GetMouseButtonDown(int button) { return button == 0 && mouseNow; }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }

        /// <summary>A press of the left button in the next frame.</summary>
        public static void PressMouse() { mouseNext = true; }

        /// <summary>A key goes down in the next frame and up in the one after.</summary>
        public static void PressKey(KeyCode key) { downNext.Add(key); }

        internal static void NextFrame()
        {
            mouseNow = mouseNext;
            mouseNext = false;
            up.Clear();
            up.UnionWith(down);
            down.Clear();
            down.UnionWith(downNext);
            downNext.Clear();
        }
    }

    public static class Application
    {
        public static string persistentDataPath = ".";
        public static int targetFrameRate;
        public static bool quitRequested;

        /// <summary>
        /// Only logs the address in this stub; Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("[url] open " + url); }

        public static void Quit()
        {
            Debug.Log("[app] quit");
            quitRequested = true;
        }

        public static void LoadLevel(int index) { SceneManagement.SceneManager.LoadScene(index); }
    }

    public static class Screen
    {
        public static int width = 720;
        public static int height = 1280;
    }

    /// <summary>Kept as one JSON file under persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }

        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                    values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, string>();
                return values;
            }
        }

        public static string GetString(string key, string defaultValue)
        {
            string v;
            return Values.TryGetValue(key, out v) ? v : defaultValue;
        }

        public static void SetString(string key, string value) { Values[key] = value; }

        public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(Values)); }
    }

    public static class JsonUtility
    {
        /// <summary>
        /// Built on System.Text.Json, so public fields and public properties are written and
        /// private fields marked SerializeField are not, whereas Unity's JsonUtility writes public
        /// and SerializeField fields and skips properties.
        /// </summary>
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        public static T FromJson<T>(string json) { return JsonSerializer.Deserialize<T>(json, options); }
        public static string ToJson(object obj) { return JsonSerializer.Serialize(obj, obj.GetType(), options); }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
        public static void LogException(Exception e) { Console.WriteLine("Exception: " + e); }
    }

    public enum AndroidActivityIndicatorStyle { Small }

    public static class Handheld
    {
        public static void SetActivityIndicatorStyle(AndroidActivityIndicatorStyle style) { Debug.Log("[device] activity indicator style " + style); }
        public static void StartActivityIndicator() { Debug.Log("[device] activity indicator on"); }
        public static void StopActivityIndicator() { Debug.Log("[device] activity indicator off"); }
    }

    public class AndroidJavaObject
    {
        protected readonly string className;

        public AndroidJavaObject(string className) { this.className = className; }

        public T GetStatic<T>(string field) where T : AndroidJavaObject
        {
            Debug.Log("[android] " + className + "." + field);
            return (T)Activator.CreateInstance(typeof(T), className + "." + field);
        }

        public void CallStatic(string method, params object[] args)
        {
            Debug.Log("[android] " + className + "." + method + "(" + string.Join(", ", args) + ")");
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>The host holds one scene, index 0: it is built and loaded again at the end of the frame.</summary>
        public static void LoadScene(int index)
        {
            Debug.Log("[app] load scene " + index);
            Engine.RequestReload();
        }
    }
}
