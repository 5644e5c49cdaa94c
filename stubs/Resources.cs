// Stand-in for the Unity engine: Resources read from the Resources folder next to the program, JsonUtility and PlayerPrefs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public sealed class TextAsset : Object
    {
        public string text { get; }
        internal TextAsset(string text) { this.text = text; }
    }

    public static class Resources
    {
        internal static string Root = Path.Combine(AppContext.BaseDirectory, "Resources");
        static readonly Dictionary<Type, string> Extensions = new Dictionary<Type, string>
            { [typeof(TextAsset)] = ".json", [typeof(Texture2D)] = ".png", [typeof(AudioClip)] = ".wav" };

        public static T Load<T>(string path) where T : Object
        {
            // A type other than TextAsset, Texture2D or AudioClip throws KeyNotFoundException
            // here. Unity returns null for a missing asset of any type.
            string file = Path.Combine(Root, path + Extensions[typeof(T)]);
            return File.Exists(file) ? (T)Read(typeof(T), file) : null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            string folder = Path.Combine(Root, path);
            if (!Directory.Exists(folder)) return new T[0];
            return Directory.GetFiles(folder, "*" + Extensions[typeof(T)]).Select(f => (T)Read(typeof(T), f)).ToArray();
        }

        /// <summary>
        /// Does nothing here, while Unity frees the asset's memory.
        /// </summary>
        public static void UnloadAsset(Object asset) { }

        static Object Read(Type type, string file)
        {
            string name = Path.GetFileNameWithoutExtension(file);
            if (type == typeof(TextAsset)) return new TextAsset(File.ReadAllText(file)) { name = name };
            if (type == typeof(AudioClip)) return new AudioClip { name = name };
            // The size stands in the PNG header: width and height at bytes 16 and 20, big-endian.
            byte[] header = new byte[24];
            using (var stream = File.OpenRead(file)) stream.ReadExactly(header, 0, 24);
            int Word(int at) => header[at] << 24 | header[at + 1] << 16 | header[at + 2] << 8 | header[at + 3];
            return new Texture2D(Word(16), Word(20)) { name = name };
        }
    }

    // Public fields of serializable classes and structs, as the engine's serializer reads them.
    public static class JsonUtility
    {
        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default;
            try
            {
                using (var document = JsonDocument.Parse(json))
                    return (T)Read(typeof(T), document.RootElement);
            }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
            catch (InvalidOperationException e) { throw new ArgumentException("JSON value of the wrong type: " + e.Message, e); }
        }

        public static string ToJson(object value)
        {
            var builder = new StringBuilder();
            Write(builder, value);
            return builder.ToString();
        }

        /// <summary>
        /// Private fields marked SerializeField are neither read nor written here. Unity's
        /// serializer includes them.
        /// </summary>
        static IEnumerable<FieldInfo> Fields(Type type) =>
            type.GetFields(BindingFlags.Instance | BindingFlags.Public).Where(f => !f.IsInitOnly);

        static bool Nested(Type type) => type.IsValueType ? !type.IsPrimitive && !type.IsEnum : type != typeof(string) && !type.IsArray;

        /// <summary>
        /// Only string, bool, int, float, enums, arrays, classes and structs are handled. A double,
        /// long or List&lt;T&gt; field is not read as Unity reads it.
        /// </summary>
        static object Read(Type type, JsonElement e)
        {
            if (type == typeof(string)) return e.ValueKind == JsonValueKind.Null ? null : e.GetString();
            if (type == typeof(bool)) return e.GetBoolean();
            if (type == typeof(int)) return e.GetInt32();
            if (type == typeof(float)) return e.GetSingle();
            if (type.IsEnum) return Enum.ToObject(type, e.GetInt32());
            if (type.IsArray)
            {
                var items = e.ValueKind == JsonValueKind.Array ? e.EnumerateArray().ToArray() : new JsonElement[0];
                var array = Array.CreateInstance(type.GetElementType(), items.Length);
                for (int i = 0; i < items.Length; i++) array.SetValue(Read(type.GetElementType(), items[i]), i);
                return array;
            }
            object result = Activator.CreateInstance(type, true);
            Fill(result, e);
            return result;
        }

        // Missing fields keep their defaults; missing arrays and nested objects are made empty.
        static void Fill(object target, JsonElement e)
        {
            if (e.ValueKind != JsonValueKind.Object) throw new InvalidOperationException(target.GetType().Name);
            foreach (var field in Fields(target.GetType()))
            {
                if (e.TryGetProperty(field.Name, out var value) && value.ValueKind != JsonValueKind.Null)
                    field.SetValue(target, Read(field.FieldType, value));
                else if (field.GetValue(target) == null && (field.FieldType.IsArray || Nested(field.FieldType)))
                    field.SetValue(target, field.FieldType.IsArray ? Array.CreateInstance(field.FieldType.GetElementType(), 0) : Activator.CreateInstance(field.FieldType, true));
            }
        }

        static void Write(StringBuilder b, object value)
        {
            switch (value)
            {
                case null: b.Append("null"); return;
                case string s: b.Append(JsonSerializer.Serialize(s)); return;
                case bool v: b.Append(v ? "true" : "false"); return;
                case float f: b.Append(f.ToString("R", CultureInfo.InvariantCulture)); return;
                case int i: b.Append(i); return;
                case Enum en: b.Append(Convert.ToInt32(en)); return;
                case Array a:
                    b.Append('[');
                    for (int i = 0; i < a.Length; i++) { if (i > 0) b.Append(','); Write(b, a.GetValue(i)); }
                    b.Append(']');
                    return;
            }
            // A double, long or List<T> reaches this object case and is written as {}. Unity
            // writes the first two as numbers and a list as a JSON array.
            b.Append('{');
            bool first = true;
            foreach (var field in Fields(value.GetType()))
            {
                if (!first) b.Append(',');
                first = false;
                b.Append('"').Append(field.Name).Append("\":");
                Write(b, field.GetValue(value));
            }
            b.Append('}');
        }
    }

    // Kept in a JSON file whose path the host sets.
    public static class PlayerPrefs
    {
        internal static string FilePath = Path.Combine(Path.GetTempPath(), "playerprefs.json");
        static Dictionary<string, string> values;

        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                    values = File.Exists(FilePath) && new FileInfo(FilePath).Length > 0 ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
                return values;
            }
        }

        // Forgets what was read, so the next read comes from the file the host names.
        internal static void Reload() { values = null; }
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static string GetString(string key, string fallback = "") => Values.TryGetValue(key, out var v) ? v : fallback;
        public static void SetString(string key, string value) { Values[key] = value; }
        public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(Values)); }
    }
}
