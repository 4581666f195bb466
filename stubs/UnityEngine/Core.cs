// Stand-in for Unity's core services (Application, Debug, Time, Input, Screen, Camera, Cursor, PlayerPrefs,
// Resources, JsonUtility, SystemInfo, WWW, AsyncOperation and the attributes): what the game's scripts use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2
    }

    public enum SystemLanguage
    {
        English = 10,
        French = 14,
        German = 15,
        Italian = 21,
        Spanish = 34,
        Unknown = 42
    }

    public enum KeyCode
    {
        None = 0,
        Return = 13,
        Escape = 27,
        Space = 32,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public delegate void LowMemoryCallback();

        public static event LogCallback logMessageReceived;

        public static event LowMemoryCallback lowMemory;

        public static bool isPlaying => true;

        public static int targetFrameRate { get; set; } = -1;

        /// <summary>
        /// Always reports a local-network connection, whatever the machine's real state; Unity
        /// reports the current reachability.
        /// </summary>
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>
        /// Takes the first word of the current UI culture's English name, such as French from
        /// "French (France)", and gives English for any other first word; Unity reports the
        /// device's language.
        /// </summary>
        public static SystemLanguage systemLanguage =>
            Enum.TryParse<SystemLanguage>(System.Globalization.CultureInfo.CurrentUICulture.EnglishName.Split(' ')[0], out var language) ? language : SystemLanguage.English;

        /// <summary>
        /// Uses the PERSISTENT_DATA_PATH environment variable, or else a Program folder under local
        /// application data, and creates the folder on every read; Unity derives this path from the
        /// company and product names.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Program");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static void Quit() => Engine.Quit();

        internal static void RaiseLog(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);

        internal static void RaiseLowMemory() => lowMemory?.Invoke();
    }

    public interface ILogger
    {
        bool logEnabled { get; set; }

        LogType filterLogType { get; set; }
    }

    public static class Debug
    {
        private sealed class Logger : ILogger
        {
            public bool logEnabled { get; set; } = true;

            public LogType filterLogType { get; set; } = LogType.Log;
        }

        public static ILogger unityLogger { get; } = new Logger();

        public static void Log(object message) => Write(message, LogType.Log);

        public static void LogWarning(object message) => Write(message, LogType.Warning);

        public static void LogError(object message) => Write(message, LogType.Error);

        public static void LogException(Exception exception) => Write(exception.GetType().Name + ": " + exception.Message, LogType.Exception, exception.StackTrace);

        /// <summary>
        /// Does nothing here; Unity pauses the editor.
        /// </summary>
        public static void Break() { }

        public static void ClearDeveloperConsole() { }

        /// <summary>
        /// Draws nothing here; Unity draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }

        private static void Write(object message, LogType type, string stackTrace = null)
        {
            var text = message?.ToString() ?? "Null";
            stackTrace = stackTrace ?? new System.Diagnostics.StackTrace(2, false).ToString();
            if (unityLogger.logEnabled && (type == LogType.Exception || type <= unityLogger.filterLogType))
                Console.Error.WriteLine(type + ": " + text + (type == LogType.Log || type == LogType.Warning ? "" : Environment.NewLine + stackTrace));
            Application.RaiseLog(text, stackTrace, type);
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }

        public static float deltaTime { get; internal set; }

        public static float unscaledDeltaTime { get; internal set; }

        public static float timeScale { get; set; } = 1f;
    }

    public static class Input
    {
        internal static Vector3 _mousePosition;
        internal static readonly bool[] _buttons = new bool[3];
        internal static readonly HashSet<KeyCode> _keys = new HashSet<KeyCode>();

        public static Vector3 mousePosition => _mousePosition;

        public static bool anyKey => _keys.Count > 0 || _buttons.Any(b => b);

        public static bool GetMouseButton(int button) => _buttons[button];

        public static bool GetKey(KeyCode key) => _keys.Contains(key);

        /// <summary>
        /// Gives a raw -1, 0 or 1 from the arrow keys only, with no smoothing, and 0 for any other
        /// axis name; Unity applies the Input Manager's settings and throws for an axis that is not
        /// set up.
        /// </summary>
        public static float GetAxis(string axisName) =>
            axisName == "Horizontal" ? (GetKey(KeyCode.RightArrow) ? 1 : 0) - (GetKey(KeyCode.LeftArrow) ? 1 : 0)
            : axisName == "Vertical" ? (GetKey(KeyCode.UpArrow) ? 1 : 0) - (GetKey(KeyCode.DownArrow) ? 1 : 0) : 0;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080, unlike Unity, which reports the real window size.
        /// </summary>
        public static int width => 1920;

        public static int height => 1080;
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public static class SystemInfo
    {
        /// <summary>
        /// The lowercased machine name, not the hardware-based identifier Unity gives.
        /// </summary>
        public static string deviceUniqueIdentifier => Environment.MachineName.ToLowerInvariant();
    }

    /// <summary>A perspective camera looking along its transform's forward axis.</summary>
    public class Camera : Behaviour
    {
        private const float FieldOfView = 60f;

        /// <summary>
        /// Ignores the MainCamera tag that Unity's Camera.main looks for.
        /// </summary>
        public static Camera main => Object.FindObjectOfType<Camera>();

        private float TanHalf => (float)Math.Tan(FieldOfView * Mathf.Deg2Rad / 2);

        private float Aspect => (float)Screen.width / Screen.height;

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var x = (position.x / Screen.width * 2 - 1) * TanHalf * Aspect;
            var y = (position.y / Screen.height * 2 - 1) * TanHalf;
            return transform.position + transform.rotation * (new Vector3(x, y, 1) * position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = transform.rotation.Inverse() * (position - transform.position);
            return new Vector3((local.x / (local.z * TanHalf * Aspect) + 1) / 2 * Screen.width, (local.y / (local.z * TanHalf) + 1) / 2 * Screen.height, local.z);
        }
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public static class Resources
    {
        /// <summary>Text assets are read from every Resources folder under the data path; art is a blank placeholder.</summary>
        public static T Load<T>(string path) where T : Object
        {
            if (typeof(T) == typeof(TextAsset))
            {
                var root = Engine.DataPath;
                var folders = Directory.Exists(root) ? Directory.GetDirectories(root, "Resources", SearchOption.AllDirectories) : new string[0];
                var file = folders.SelectMany(f => new[] { ".txt", ".json", ".bytes" }.Select(e => Path.Combine(f, path + e))).FirstOrDefault(File.Exists);
                return file == null ? null : (T)(Object)new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(file) };
            }
            // Any type other than TextAsset gives a new blank instance, never null, even for a
            // path that does not exist; Unity returns null when nothing is found there.
            return Activator.CreateInstance(typeof(T), true) as T;
        }
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, string> _values;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, string> Values =>
            _values ?? (_values = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>());

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static string GetString(string key) => Values.TryGetValue(key, out var value) ? value : "";

        /// <summary>
        /// Changes reach the file only through Save; Unity also writes PlayerPrefs when the
        /// application quits.
        /// </summary>
        public static void SetString(string key, string value) => Values[key] = value;

        public static void Save() => File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
    }

    /// <summary>Unity's JSON rules on Newtonsoft.Json: public and [SerializeField] fields, no properties.</summary>
    public static class JsonUtility
    {
        private sealed class UnityContractResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var fields = new List<MemberInfo>();
                for (var t = objectType; t != null && t != typeof(object); t = t.BaseType)
                    fields.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly
                            && !typeof(Delegate).IsAssignableFrom(f.FieldType) && !typeof(System.Collections.IDictionary).IsAssignableFrom(f.FieldType)));
                return fields;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.Readable = property.Writable = true;
                return property;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var contract = base.CreateObjectContract(objectType);
                contract.DefaultCreator = () => Activator.CreateInstance(objectType, true);
                if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType))
                {
                    contract.OnSerializingCallbacks.Add((o, c) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
                    contract.OnDeserializedCallbacks.Add((o, c) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
                }
                return contract;
            }
        }

        private static readonly JsonSerializerSettings _settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, _settings);

        public static string ToJson(object obj) => JsonConvert.SerializeObject(obj, _settings);
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();

        void OnAfterDeserialize();
    }

    /// <summary>An HTTP GET that runs in the background; the system's proxy setting (http_proxy) is honoured.</summary>
    public class WWW
    {
        /// <summary>
        /// A failed or timed-out request yields an empty text and no error property; Unity's WWW
        /// reports failures through its error property.
        /// </summary>
        private static readonly HttpClient _client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        private readonly Task<string> _request;

        public WWW(string url)
        {
            _request = Task.Run(async () =>
            {
                try
                {
                    return await _client.GetStringAsync(url);
                }
                catch (Exception)
                {
                    return "";
                }
            });
        }

        internal bool isDone => _request.IsCompleted;

        /// <summary>A request on this machine answers within a frame, as it would in Unity: the frame waits for it.</summary>
        internal void Wait() => _request.Wait(TimeSpan.FromSeconds(10));

        public string text => _request.Result;
    }

    public class AsyncOperation
    {
        internal bool _done;

        public bool isDone => _done;

        /// <summary>
        /// Only 0 or 1 here; Unity reports partial progress while a load runs.
        /// </summary>
        public float progress => _done ? 1f : 0f;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    public abstract class PropertyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : PropertyAttribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class SpaceAttribute : PropertyAttribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : PropertyAttribute
    {
        public RangeAttribute(float min, float max) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public RequireComponent(Type requiredComponent) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponent : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }
}
