// Stand-in for the Unity engine: Debug (to the console), PlayerPrefs (in a file), JsonUtility (on
// System.Text.Json), the script attributes, Cursor, Screen, LayerMask and the plain asset types.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class Debug
    {
        static void Write(string level, object message)
        {
            // The level becomes a text prefix on the message here, while Unity keeps the log type
            // apart from the message text.
            string line = level + (message?.ToString() ?? "Null");
            EngineHost.Log.Add(line);
            if (EngineHost.EchoLog) Console.WriteLine(line);
        }
        public static void Log(object message) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogWarning(object message, Object context) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogError(object message, Object context) => Write("Error: ", message);
        public static void LogException(Exception exception) => LogException(exception, null);
        public static void LogException(Exception exception, Object context)
        {
            EngineHost.Exceptions.Add(exception);
            Write("Exception: ", exception);
        }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, JsonNode> s_Values;

        static Dictionary<string, JsonNode> Values
        {
            get
            {
                if (s_Values != null) return s_Values;
                s_Values = new Dictionary<string, JsonNode>();
                if (File.Exists(EngineHost.PlayerPrefsPath))
                {
                    var root = JsonNode.Parse(File.ReadAllText(EngineHost.PlayerPrefsPath)) as JsonObject;
                    foreach (var pair in root ?? new JsonObject()) s_Values[pair.Key] = pair.Value?.DeepClone();
                }
                return s_Values;
            }
        }

        internal static void Reload() => s_Values = null;

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) => Values.Remove(key);
        public static void SetString(string key, string value) => Values[key] = JsonValue.Create(value ?? "");
        public static void SetInt(string key, int value) => Values[key] = JsonValue.Create(value);
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue)
            => Values.TryGetValue(key, out JsonNode n) && n is JsonValue v && v.TryGetValue(out string s) ? s : defaultValue;
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue)
            => Values.TryGetValue(key, out JsonNode n) && n is JsonValue v && v.TryGetValue(out int i) ? i : defaultValue;

        /// <summary>Writes the values to the file at EngineHost.PlayerPrefsPath.</summary>
        public static void Save()
        {
            var root = new JsonObject();
            foreach (var pair in Values) root[pair.Key] = pair.Value?.DeepClone();
            File.WriteAllText(EngineHost.PlayerPrefsPath, root.ToJsonString());
        }
    }

    public static class JsonUtility
    {
        // The engine serialises public and [SerializeField] fields, never properties, and no
        // engine object references.
        static readonly JsonSerializerOptions s_Options = new JsonSerializerOptions
        {
            IncludeFields = true,
            NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { UnityFields } },
        };

        static void UnityFields(JsonTypeInfo info)
        {
            // Dictionaries and other generic collections but List are not serialised by the engine.
            if (info.Kind != JsonTypeInfoKind.Object) return;
            info.Properties.Clear();
            if (info.CreateObject == null && !info.Type.IsAbstract && !info.Type.IsValueType) info.CreateObject = () => Activator.CreateInstance(info.Type, true);
            var names = new HashSet<string>();
            foreach (FieldInfo f in SerializedFields.Fields(info.Type))
            {
                Type t = f.FieldType;
                if (!SerializedFields.IsSerialized(f) || typeof(Object).IsAssignableFrom(t) || (t.IsGenericType && !SerializedFields.IsList(t)) || !names.Add(f.Name)) continue;
                JsonPropertyInfo p = info.CreateJsonPropertyInfo(t, f.Name);
                // A null string is written as "", a null serialisable class as its default.
                p.Get = o => f.GetValue(o) ?? (t == typeof(string) ? "" : SerializedFields.NewFilled(t));
                p.Set = f.SetValue;
                info.Properties.Add(p);
            }
        }

        public static string ToJson(object obj) => obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), s_Options);
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            object result = JsonSerializer.Deserialize(json, type, s_Options);
            if (result != null) SerializedFields.FillSerializedFields(result);
            return result;
        }
    }

    // ---- attributes ----
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    public class PropertyAttribute : Attribute { }
    public sealed class TooltipAttribute : PropertyAttribute { public readonly string tooltip; public TooltipAttribute(string tooltip) { this.tooltip = tooltip; } }
    public sealed class HeaderAttribute : PropertyAttribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
    public sealed class MinAttribute : PropertyAttribute { public readonly float min; public MinAttribute(float min) { this.min = min; } }
    public sealed class RangeAttribute : PropertyAttribute
    {
        public readonly float min, max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }
    public sealed class TextAreaAttribute : PropertyAttribute
    {
        public TextAreaAttribute() { }
        /// <summary>
        /// The line counts are dropped here, while Unity keeps them in the attribute's minLines and
        /// maxLines fields.
        /// </summary>
        public TextAreaAttribute(int minLines, int maxLines) { }
    }
    /// <summary>
    /// The name is dropped here, while Unity keeps it in the attribute's displayName field.
    /// </summary>
    public sealed class InspectorNameAttribute : PropertyAttribute { public InspectorNameAttribute(string displayName) { } }
    public sealed class AddComponentMenu : Attribute
    {
        /// <summary>
        /// The menu path is dropped here, while Unity keeps it for its component menu.
        /// </summary>
        public AddComponentMenu(string menuName) { }
    }
    /// <summary>
    /// The item name is dropped here, while Unity keeps it in the attribute's menuItem field.
    /// </summary>
    public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
    public sealed class CreateAssetMenuAttribute : Attribute { public string fileName { get; set; } public string menuName { get; set; } public int order { get; set; } }
    public sealed class DisallowMultipleComponent : Attribute { }
    public sealed class ExecuteAlways : Attribute { }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type m_Type;
        public RequireComponent(Type requiredComponent) { m_Type = requiredComponent; }
    }
    public enum RuntimeInitializeLoadType { AfterSceneLoad = 0, BeforeSceneLoad = 1, AfterAssembliesLoaded = 2, BeforeSplashScreen = 3, SubsystemRegistration = 4 }
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeLoadType loadType { get; }
        public RuntimeInitializeOnLoadMethodAttribute() : this(RuntimeInitializeLoadType.AfterSceneLoad) { }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
    }

    // ---- cursor, screen, layers ----
    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class Screen
    {
        /// <summary>
        /// The size is fixed here, while Unity reports the real size of the screen or game window.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public struct LayerMask
    {
        /// <summary>
        /// The layer names are a fixed table here, while Unity reads them from the project's tag
        /// and layer settings.
        /// </summary>
        static readonly string[] s_Names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Item" };
        int m_Mask;
        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };
        public static int NameToLayer(string layerName) => Array.IndexOf(s_Names, layerName);
    }

    // ---- plain asset types (the visual stand-ins add what their callers use) ----
    public partial class Texture : Object { }
    public partial class Texture2D : Texture { }
    public partial class Sprite : Object { }
    public partial class Material : Object { }
    public partial class Shader : Object { }
    public partial class Mesh : Object { }
    public partial class Font : Object { }
    public partial class AudioClip : Object { }
    public partial class AnimationClip : Object { }
}

namespace UnityEngine.Serialization
{
    /// <summary>
    /// The old name is dropped here, while Unity keeps it in the attribute's oldName property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) { } }
}
