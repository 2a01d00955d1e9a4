// Stand-in for Unity's runtime services: Time, Debug, Application, PlayerPrefs, Resources,
// yield instructions, Input and the inspector attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityStandIn;

namespace UnityEngine
{
    public static class Time
    {
        static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();

        public static float timeScale { get; set; } = 1f;
        public static float time { get { return Engine.TimeNow; } }
        public static float deltaTime { get { return Engine.DeltaTime * timeScale; } }
        public static float unscaledDeltaTime { get { return Engine.DeltaTime; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        /// <summary>
        /// Gives the same value as time here, whereas in Unity realtimeSinceStartup is real elapsed
        /// time, unaffected by timeScale.
        /// </summary>
        public static float realtimeSinceStartup { get { return Engine.TimeNow; } }
    }

    public static class Debug
    {

        public static void Log(object message) { Engine.Log(Convert.ToString(message)); }
        public static void Log(object message, Object context) { Log(message); }
        public static void LogWarning(object message) { Engine.Log("Warning: " + message); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { Engine.Log("Error: " + message); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogException(Exception exception) { Engine.Log("Exception: " + exception); }
        public static void LogException(Exception exception, Object context) { LogException(exception); }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f) { }
    }

    public enum RuntimePlatform { WindowsPlayer, WindowsEditor, OSXPlayer, LinuxPlayer, Android, IPhonePlayer, WebGLPlayer, WSAPlayerX86, WSAPlayerX64, WSAPlayerARM, PS4, XboxOne }

    [Flags]
    public enum UserAuthorization { WebCam = 1, Microphone = 2 }

    public static class Application
    {
        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("STANDIN_DATA");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Path.GetTempPath(), "standin-data");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static string dataPath { get { return SourceFolder(); } }

        public static string streamingAssetsPath { get { return Path.Combine(SourceFolder(), "StreamingAssets"); } }

        // The app's own cache folder, as on a device (MrManager deletes files from it).
        public static string temporaryCachePath { get { return Directory.CreateDirectory(Path.Combine(persistentDataPath, "Cache")).FullName; } }

        // The project's src/ folder, found above the running program.
        internal static string SourceFolder()
        {
            for (string d = AppContext.BaseDirectory; d != null; d = Path.GetDirectoryName(d))
                if (File.Exists(Path.Combine(d, "src", "Program.csproj")))
                    return Path.Combine(d, "src");
            return Path.Combine(AppContext.BaseDirectory, "src");
        }

        // The start sets the build's platform (stand-in only setter).
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.WindowsPlayer;
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        /// <summary>
        /// version, productName, companyName and identifier are fixed values here; Unity reads them
        /// from the project's player settings.
        /// </summary>
        public static string version { get { return "1.0"; } }
        public static string productName { get { return "Program"; } }
        public static string companyName { get { return "Program"; } }
        public static string identifier { get { return "com.program.app"; } }

        public static event Action quitting;

        public static void Quit()
        {
            Engine.Log("Application.Quit");
            Engine.QuitRequested = true;
        }

        internal static void RaiseQuitting()
        {
            quitting?.Invoke();
        }

        /// <summary>
        /// The exit code is ignored here; Unity passes it to the operating system when the player
        /// exits.
        /// </summary>
        public static void Quit(int exitCode)
        {
            Quit();
        }

        // The user grants what is asked.
        static UserAuthorization granted;

        /// <summary>
        /// Every request is granted at once here; Unity asks the user where the platform requires
        /// it.
        /// </summary>
        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode)
        {
            granted |= mode;
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }

        public static bool HasUserAuthorization(UserAuthorization mode)
        {
            return (granted & mode) == mode;
        }

        /// <summary>
        /// Only logs here; Unity hands the URL to the system's browser or handler.
        /// </summary>
        public static void OpenURL(string url)
        {
            Engine.Log("Application.OpenURL " + url);
        }

        public static void LoadLevel(int index)
        {
            SceneManagement.SceneManager.LoadScene(index);
        }

        public static void LoadLevel(string name)
        {
            SceneManagement.SceneManager.LoadScene(name);
        }
    }

    // Kept as one JSON file in the data folder, written by Save and when the player quits.
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string loadedFrom;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }

        static Dictionary<string, object> Values
        {
            get
            {
                if (values == null || loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    values = File.Exists(loadedFrom)
                        ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(loadedFrom))
                        : new Dictionary<string, object>();
                }
                return values;
            }
        }

        static void Set(string key, object value)
        {
            Values[key] = value;
        }

        public static void SetString(string key, string value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, (double)value); }

        public static string GetString(string key, string defaultValue = "")
        {
            return Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return Values.TryGetValue(key, out object v) && v is double d ? (float)d : defaultValue;
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }

        public static void Save()
        {
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
        }
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static Object Load(string path, Type type)
        {
            if (type == typeof(GameObject) || type == typeof(Object))
            {
                GameObject go = Engine.LoadPrefab(path);
                if (go != null || type == typeof(GameObject))
                    return go;
            }
            string dir = Path.Combine(Application.SourceFolder(), "Resources");
            string file = Directory.Exists(Path.GetDirectoryName(Path.Combine(dir, path)))
                ? Directory.GetFiles(Path.GetDirectoryName(Path.Combine(dir, path)), Path.GetFileName(path) + ".*").FirstOrDefault(f => !f.EndsWith(".meta"))
                : null;
            if (type == typeof(TextAsset))
                return file == null ? null : new TextAsset(File.ReadAllText(file)) { name = Path.GetFileNameWithoutExtension(file) };
            // Unity returns null when no asset is found; here any non-Component asset type gets a
            // new blank object instead.
            if (typeof(Object).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type) && type != typeof(Object))
            {
                // Missing art is a blank placeholder.
                var placeholder = (Object)Activator.CreateInstance(type, true);
                placeholder.name = Path.GetFileName(path);
                return placeholder;
            }
            return null;
        }

        /// <summary>
        /// Only scene objects, inactive ones included, are found here; Unity's version also returns
        /// loaded assets and hidden objects.
        /// </summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return Object.FindObjectsOfType<T>(true);
        }

        /// <summary>
        /// Always empty in this stub; Unity returns the assets of type T under the folder.
        /// </summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            return new T[0];
        }

        // The folder's images, by name; other kinds of asset are not read from disk.
        public static Object[] LoadAll(string path, Type type)
        {
            string dir = Path.Combine(Application.SourceFolder(), "Resources", path);
            if (type != typeof(Texture2D) || !Directory.Exists(dir))
                return new Object[0];
            return Directory.GetFiles(dir, "*.png").OrderBy(f => f, StringComparer.Ordinal).Select(f =>
            {
                var texture = new Texture2D(2, 2) { name = Path.GetFileNameWithoutExtension(f) };
                texture.LoadImage(File.ReadAllBytes(f));
                return (Object)texture;
            }).ToArray();
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }

    public class TextAsset : Object
    {
        public TextAsset()
        {
        }

        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; private set; } = "";

        /// <summary>
        /// Re-encodes text as UTF-8 here; Unity gives the file's raw bytes, which can differ for
        /// binary or non-UTF-8 files.
        /// </summary>
        public byte[] bytes { get { return System.Text.Encoding.UTF8.GetBytes(text); } }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current { get { return null; } }

        public bool MoveNext() { return keepWaiting; }

        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        public float waitTime { get; set; }

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        /// <summary>
        /// Never waits here; Unity keeps waiting until waitTime real seconds have passed.
        /// </summary>
        public override bool keepWaiting { get { return false; } }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting { get { return !predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;

        public WaitWhile(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting { get { return predicate(); } }
    }

    public class AsyncOperation : YieldInstruction
    {
        bool done;

        public bool isDone { get { return done; } }
        public float progress { get { return done ? 1f : 0f; } }
        public int priority { get; set; }
        public event Action<AsyncOperation> completed;

        internal void Complete()
        {
            done = true;
            completed?.Invoke(this);
        }

        // Web requests finish on another thread; the frame loop sees isDone on its next frame.
        internal void CompleteFromThread()
        {
            UnityStandIn.Engine.Post(Complete);
        }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class PropertyAttribute : Attribute { }

    public sealed class HeaderAttribute : PropertyAttribute
    {
        public HeaderAttribute(string header) { }
    }

    public sealed class TooltipAttribute : PropertyAttribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    public sealed class SpaceAttribute : PropertyAttribute
    {
        public SpaceAttribute() { }
        public SpaceAttribute(float height) { }
    }

    public sealed class RangeAttribute : PropertyAttribute
    {
        public RangeAttribute(float min, float max) { }
    }

    public sealed class MinAttribute : PropertyAttribute
    {
        public MinAttribute(float min) { }
    }

    public sealed class TextAreaAttribute : PropertyAttribute
    {
        public TextAreaAttribute() { }
        public TextAreaAttribute(int minLines, int maxLines) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public RequireComponent(Type type) { }
        public RequireComponent(Type type, Type type2) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName) { }
        public AddComponentMenu(string menuName, int order) { }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ContextMenu : Attribute
    {
        public ContextMenu(string itemName) { }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Only constructs the object here; Unity also runs Awake and OnEnable on the new instance.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)Activator.CreateInstance(typeof(T), true);
        }
    }
}
