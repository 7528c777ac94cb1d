// Stand-in for the Unity engine: Application, Time, Debug, PlayerPrefs, JsonUtility, Resources,
// Mathf, Random, Screen, Input and the value types.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    /// <summary>
    /// Stands in for Unity's runtime services using local files and the console. Paths, names and
    /// version come from the entry assembly when nothing else is given. PlayerPrefs is a JSON file
    /// in the persistent data folder, JSON goes through Newtonsoft with only serialized fields, and
    /// Resources reads files under the data path. Screen, Time and Input hold plain values.
    /// </summary>
    public enum RuntimePlatform { WindowsPlayer = 2, LinuxPlayer = 13 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        static string data, persistent, product, company, ver;

        public static event Action quitting;
        public static event Func<bool> wantsToQuit;

        internal static void Configure(string dataPath, string persistentDataPath, string productName, string companyName, string version)
        {
            var asm = Assembly.GetEntryAssembly();
            T Attr<T>() where T : Attribute => asm?.GetCustomAttribute<T>();
            product = productName ?? Attr<AssemblyProductAttribute>()?.Product ?? asm?.GetName().Name ?? "Unity";
            company = companyName ?? Attr<AssemblyCompanyAttribute>()?.Company ?? "DefaultCompany";
            ver = version ?? Attr<AssemblyInformationalVersionAttribute>()?.InformationalVersion.Split('+')[0]
                ?? asm?.GetName().Version.ToString() ?? "1.0";
            var exeDir = asm != null ? Path.GetDirectoryName(asm.Location) : AppDomain.CurrentDomain.BaseDirectory;
            data = dataPath ?? Path.Combine(exeDir, product + "_Data");
            var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            persistent = persistentDataPath ?? (Environment.OSVersion.Platform == PlatformID.Win32NT
                ? Path.Combine(home, "AppData", "LocalLow", company, product)
                : Path.Combine(Environment.GetEnvironmentVariable("XDG_CONFIG_HOME") ?? Path.Combine(home, ".config"), "unity3d", company, product));
            Directory.CreateDirectory(persistent);
        }

        static string Get(ref string field)
        {
            if (field == null) Configure(null, null, null, null, null);
            return field;
        }

        public static string dataPath => Get(ref data);
        public static string persistentDataPath => Get(ref persistent);
        public static string productName => Get(ref product);
        public static string companyName => Get(ref company);
        public static string version => Get(ref ver);
        /// <summary>
        /// Always false in this stub, as in a built player, even when run from the Unity editor.
        /// </summary>
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static RuntimePlatform platform =>
            Environment.OSVersion.Platform == PlatformID.Win32NT ? RuntimePlatform.WindowsPlayer : RuntimePlatform.LinuxPlayer;
        // The stand-in servers are on this machine, so the network counts as reachable.
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>
        /// Only logs the URL, unlike Unity, which opens it in the system's default handler.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);

        public static void Quit()
        {
            if (Engine.quit) return;
            if (wantsToQuit != null)
                foreach (Func<bool> f in wantsToQuit.GetInvocationList())
                    if (!f()) return;
            Engine.quit = true;
            if (quitting != null)
                foreach (Action a in quitting.GetInvocationList()) Engine.Safe(a);
        }

        internal static void ResetState()
        {
            quitting = null;
            wantsToQuit = null;
            targetFrameRate = -1;
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float realtimeSinceStartup => Engine.Realtime;
    }

    public static class Debug
    {
        static string Text(object message) => message == null ? "Null" : message.ToString();
        public static void Log(object message) => Console.WriteLine("[Log] " + Text(message));
        public static void LogWarning(object message) => Console.WriteLine("[Warning] " + Text(message));
        public static void LogError(object message) => Console.WriteLine("[Error] " + Text(message));
        public static void LogException(Exception exception) => LogError(exception);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
    }

    public static class PlayerPrefs
    {
        internal static Dictionary<string, object> cache;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, object> Prefs => cache ?? (cache = File.Exists(FilePath)
            ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath))
            : new Dictionary<string, object>());

        /// <summary>
        /// Each Set writes the whole file at once, unlike Unity, which writes changes only on Save
        /// or when the application quits.
        /// </summary>
        static void Set(string key, object value)
        {
            Prefs[key] = value;
            Save();
        }

        public static bool HasKey(string key) => Prefs.ContainsKey(key);
        public static int GetInt(string key, int defaultValue = 0) =>
            Prefs.TryGetValue(key, out var v) && (v is long || v is int) ? Convert.ToInt32(v) : defaultValue;
        public static void SetInt(string key, int value) => Set(key, value);
        public static string GetString(string key, string defaultValue = "") =>
            Prefs.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void SetString(string key, string value) => Set(key, value);

        public static void DeleteKey(string key)
        {
            if (Prefs.Remove(key)) Save();
        }

        public static void Save() => File.WriteAllText(FilePath, JsonConvert.SerializeObject(Prefs, Formatting.Indented));
    }

    public static class JsonUtility
    {
        sealed class FieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type type)
            {
                var list = new List<MemberInfo>();
                for (var t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
                    list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(Engine.IsSerialized));
                return list;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                return p;
            }
        }

        // An asset referenced from data (e.g. a prefab in a ScriptableObject) is written as its name
        // and resolved to the loaded object of that name, inactive prefab assets included.
        sealed class AssetReference : JsonConverter
        {
            public override bool CanConvert(Type type) =>
                typeof(GameObject).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type);

            public override object ReadJson(JsonReader reader, Type type, object existing, JsonSerializer serializer)
            {
                var go = reader.Value is string name ? Engine.Find(name, true) : null;
                return go == null ? null : type == typeof(GameObject) ? (object)go : go.components.FirstOrDefault(type.IsInstanceOfType);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) =>
                writer.WriteValue(value is Object o && o ? o.name : null);
        }

        internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            Converters = { new AssetReference() },
        };

        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, Settings);
        public static void FromJsonOverwrite(string json, object objectToOverwrite) => JsonConvert.PopulateObject(json, objectToOverwrite, Settings);
        public static string ToJson(object obj, bool prettyPrint = false) =>
            JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, Settings);
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            var file = Path.Combine(Application.dataPath, "Resources", path);
            var dir = Path.GetDirectoryName(file);
            if (!Directory.Exists(dir)) return null;
            if (typeof(T).IsAssignableFrom(typeof(TextAsset)))
            {
                var match = Directory.GetFiles(dir, Path.GetFileName(file) + ".*").OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault();
                return match == null ? null : (T)(Object)new TextAsset(File.ReadAllText(match)) { name = Path.GetFileName(path) };
            }
            // Only text files and ScriptableObjects stored as JSON load here, and every other type
            // gives null, unlike Unity, which also loads prefabs, textures and other asset types.
            if (!typeof(ScriptableObject).IsAssignableFrom(typeof(T)) || !File.Exists(file + ".json")) return null;
            var obj = (T)Activator.CreateInstance(typeof(T), true);
            JsonUtility.FromJsonOverwrite(File.ReadAllText(file + ".json"), obj);
            obj.name = Path.GetFileName(path);
            return obj;
        }
    }

    public static class Mathf
    {
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static float Max(float a, float b) => a > b ? a : b;
        public static float Min(float a, float b) => a < b ? a : b;
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : random.Next(minInclusive, maxExclusive);
    }

    public struct Resolution
    {
        public int width, height;
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1024;
        public static int height { get; private set; } = 768;
        public static float dpi => 96;
        /// <summary>
        /// A fixed 1920 by 1080 in this stub, unlike Unity, which reports the monitor's current
        /// mode.
        /// </summary>
        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080 };

        /// <summary>
        /// The fullscreen argument is ignored here, unlike Unity, which also switches the
        /// fullscreen mode.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public static class Input
    {
        public static Vector3 mousePosition { get; internal set; }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0, 0);
        public static float Distance(Vector2 a, Vector2 b) => (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y));
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color(float r, float g, float b) : this(r, g, b, 1) { }
        public static Color white => new Color(1, 1, 1, 1);
        public static Color clear => new Color(0, 0, 0, 0);
    }
}
