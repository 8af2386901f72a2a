// Stand-in for UnityEngine.Debug, Application, PlayerPrefs (a JSON file), JsonUtility (Newtonsoft), Resources and LayerMask.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public static class Debug
    {
        /// <summary>
        /// Always false here, whereas Unity gives true in the Editor and in development builds.
        /// </summary>
        public static bool isDebugBuild => false;
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.Error.WriteLine("Exception: " + exception);
    }

    public static class Application
    {
        public static string version => "1.0";
        public static string persistentDataPath
        {
            get
            {
                // Taken from GAME_DATA or from a "gamedata" folder in the working directory, and
                // created on each read, whereas Unity uses a platform-specific application folder.
                string dir = Environment.GetEnvironmentVariable("GAME_DATA");
                if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Directory.GetCurrentDirectory(), "gamedata");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
        /// <summary>
        /// Only prints the link, while Unity opens it.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);
    }

    public static class PlayerPrefs
    {
        class Store { public Dictionary<string, int> ints = new Dictionary<string, int>(); public Dictionary<string, float> floats = new Dictionary<string, float>(); public Dictionary<string, string> strings = new Dictionary<string, string>(); }
        static Store s_Store;
        static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");
        static Store S { get { if (s_Store == null) Load(); return s_Store; } }

        internal static void Load()
        {
            s_Store = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(FilePath)) ?? new Store() : new Store();
        }
        public static void Save() => File.WriteAllText(FilePath, JsonConvert.SerializeObject(S, Formatting.Indented));

        public static int GetInt(string key, int defaultValue = 0) => S.ints.TryGetValue(key, out int v) ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => S.floats.TryGetValue(key, out float v) ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => S.strings.TryGetValue(key, out string v) ? v : defaultValue;
        /// <summary>
        /// Every setter writes the file at once, whereas Unity keeps changes in memory until Save
        /// is called or the application quits.
        /// </summary>
        public static void SetInt(string key, int value) { Remove(key); S.ints[key] = value; Save(); }
        public static void SetFloat(string key, float value) { Remove(key); S.floats[key] = value; Save(); }
        public static void SetString(string key, string value) { Remove(key); S.strings[key] = value; Save(); }
        static void Remove(string key) { S.ints.Remove(key); S.floats.Remove(key); S.strings.Remove(key); }
    }

    public static class JsonUtility
    {
        class FieldsResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var list = new List<MemberInfo>();
                var chain = new List<Type>();
                for (Type t = objectType; t != null && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
                foreach (Type t in chain)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly) list.Add(f);
                return list;
            }
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                p.ValueProvider = new NoNulls(p.ValueProvider, p.PropertyType);
                return p;
            }
            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var c = base.CreateObjectContract(objectType);
                c.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(objectType);
                c.DefaultCreatorNonPublic = false;
                return c;
            }
        }
        class NoNulls : IValueProvider
        {
            readonly IValueProvider m_Inner; readonly Type m_Type;
            public NoNulls(IValueProvider inner, Type type) { m_Inner = inner; m_Type = type; }
            public void SetValue(object target, object value) => m_Inner.SetValue(target, value);
            public object GetValue(object target)
            {
                object v = m_Inner.GetValue(target);
                if (v != null) return v;
                if (m_Type == typeof(string)) return "";
                if (m_Type.IsArray) return Array.CreateInstance(m_Type.GetElementType(), 0);
                return m_Type.IsGenericType && m_Type.GetGenericTypeDefinition() == typeof(List<>) ? Activator.CreateInstance(m_Type) : null;
            }
        }
        static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings { ContractResolver = new FieldsResolver(), ReferenceLoopHandling = ReferenceLoopHandling.Ignore, ObjectCreationHandling = ObjectCreationHandling.Replace };

        public static string ToJson(object obj) => obj == null ? "" : JsonConvert.SerializeObject(obj, s_Settings);
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, s_Settings);
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> s_Assets = new Dictionary<string, Object>();

        /// <summary>
        /// Unity has no Register; here an asset must be registered under its path before Load can
        /// find it.
        /// </summary>
        public static void Register(string path, Object asset)
        {
            if (asset is GameObject go)
            {
                go.cAsset = true;
                go.SetActive(true);
                go.Refresh();
            }
            s_Assets[path] = asset;
        }
        internal static void Clear() => s_Assets.Clear();

        public static Object Load(string path)
        {
            if (s_Assets.TryGetValue(path, out Object o)) return o;
            if (path.IndexOf("texture", StringComparison.OrdinalIgnoreCase) >= 0) return Placeholder(typeof(Texture2D), path);
            // Unity returns null for a missing asset; this stub throws instead, except for paths
            // containing "texture", which get a 2×2 placeholder.
            throw new FileNotFoundException("Resources.Load: nothing registered at '" + path + "'");
        }
        public static T Load<T>(string path) where T : Object
        {
            if (s_Assets.TryGetValue(path, out Object o)) return o as T;
            if (typeof(T) == typeof(GameObject) || typeof(Component).IsAssignableFrom(typeof(T)) || typeof(T) == typeof(Object)) return (T)Load(path);
            // Unregistered types outside the check above get a new placeholder named after the
            // file instead of Unity's null.
            return (T)Placeholder(typeof(T), path);
        }
        static Object Placeholder(Type type, string path)
        {
            Object o = type == typeof(Texture) || type == typeof(Texture2D) ? new Texture2D(2, 2) : (Object)Activator.CreateInstance(type, true);
            o.name = Path.GetFileName(path);
            return o;
        }
    }

    public struct LayerMask
    {
        /// <summary>
        /// Layer names are fixed in this table, whereas Unity reads them from the project's layer
        /// settings.
        /// </summary>
        static readonly string[] s_Names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Floor", "Wall", "Sand" };
        int m_Mask;
        public int value { get { return m_Mask; } set { m_Mask = value; } }
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };
        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(s_Names, layerName);
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute { public Type m_Type0; public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; } }
}

namespace UnityEngine.SceneManagement { internal static class SceneManagementNamespace { } }
namespace UnityEngine.EventSystems { internal static class EventSystemsNamespace { } }
namespace UnityEngine.Advertisements { internal static class AdvertisementsNamespace { } }
namespace Doozy.Engine.UI { internal static class DoozyNamespace { } }
