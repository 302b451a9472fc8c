// Stand-in for Unity's UnityEngine (the engine API this project calls), written for this build.
// JsonUtility over the fields Unity serializes (public or [SerializeField]; lists, arrays, [Serializable] classes).
// Enums are written as ints; UnityEngine.Object references as {"instanceID":n}, resolved again within one run.
// A reference in shipped data (an asset pointing at another asset) is the other asset's Resources path.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Converts objects to and from JSON by reflecting over serialized fields, and remembers each
    /// written UnityEngine.Object by its id so that a later read in the same run can map the id
    /// back to the object.
    /// </summary>
    public static class JsonUtility
    {
        static readonly Dictionary<int, Object> refs = new Dictionary<int, Object>();

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            using var ms = new MemoryStream();
            using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = prettyPrint, IndentSize = 4, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                WriteObject(w, obj, 0);
            return Encoding.UTF8.GetString(ms.ToArray());
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        /// <summary>
        /// Any type is built here, MonoBehaviour and ScriptableObject types included, skipping the
        /// constructor when a type has no parameterless one; Unity's FromJson rejects MonoBehaviour
        /// and ScriptableObject types with an exception and leaves them to FromJsonOverwrite.
        /// </summary>
        public static object FromJson(string json, Type type)
        {
            object o = Cloner.New(type);
            FromJsonOverwrite(json, o);
            return o;
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrWhiteSpace(json) || objectToOverwrite == null) return;
            using var doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            Overwrite(doc.RootElement, objectToOverwrite, 0);
        }

        static void WriteObject(Utf8JsonWriter w, object o, int depth)
        {
            if (o is ISerializationCallbackReceiver r) r.OnBeforeSerialize();
            w.WriteStartObject();
            foreach (var f in Cloner.SerializedFields(o.GetType()))
            {
                w.WritePropertyName(f.Name);
                WriteValue(w, f.GetValue(o), f.FieldType, depth + 1);
            }
            w.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter w, object v, Type t, int depth)
        {
            if (t == typeof(string)) w.WriteStringValue((string)v ?? "");
            else if (t == typeof(bool)) w.WriteBooleanValue((bool)v);
            else if (t.IsEnum) w.WriteNumberValue(Convert.ToInt64(v));
            else if (t == typeof(float) || t == typeof(double))
            {
                double d = Convert.ToDouble(v);
                if (double.IsNaN(d) || double.IsInfinity(d)) w.WriteNumberValue(0);
                else if (t == typeof(float)) w.WriteNumberValue((float)v); else w.WriteNumberValue(d);
            }
            else if (t == typeof(ulong)) w.WriteNumberValue((ulong)v);
            else if (t.IsPrimitive) w.WriteNumberValue(Convert.ToInt64(v));
            else if (typeof(Object).IsAssignableFrom(t))
            {
                var o = v as Object;
                w.WriteStartObject();
                w.WriteNumber("instanceID", o ? o.id : 0);
                w.WriteEndObject();
                if (o) refs[o.id] = o;
            }
            else if (Cloner.ElementType(t) is Type et)
            {
                w.WriteStartArray();
                if (v != null) foreach (var e in (IEnumerable)v) WriteValue(w, e, et, depth + 1);
                w.WriteEndArray();
            }
            else if (depth > 10) { w.WriteStartObject(); w.WriteEndObject(); }
            else WriteObject(w, v ?? Cloner.New(t), depth);
        }

        static void Overwrite(JsonElement e, object o, int depth)
        {
            if (e.ValueKind != JsonValueKind.Object) return;
            foreach (var f in Cloner.SerializedFields(o.GetType()))
                if (e.TryGetProperty(f.Name, out var v))
                    f.SetValue(o, Read(v, f.FieldType, f.GetValue(o), depth + 1));
            Cloner.FillDefaults(o);
            if (o is ISerializationCallbackReceiver r) r.OnAfterDeserialize();
        }

        static object Read(JsonElement v, Type t, object old, int depth)
        {
            var k = v.ValueKind;
            if (t == typeof(string)) return k == JsonValueKind.String ? v.GetString() : k == JsonValueKind.Null ? "" : v.GetRawText();
            if (t == typeof(bool)) return k == JsonValueKind.True || k == JsonValueKind.Number && v.GetDouble() != 0;
            if (t.IsEnum)
                return k == JsonValueKind.Number ? Enum.ToObject(t, v.GetInt64())
                     : k == JsonValueKind.String ? Enum.Parse(t, v.GetString(), true) : old;
            if (t.IsPrimitive)
            {
                if (k != JsonValueKind.Number) return old;
                if (t == typeof(float)) return (float)v.GetDouble();
                if (t == typeof(double)) return v.GetDouble();
                return Convert.ChangeType(v.TryGetInt64(out long l) ? l : (long)v.GetDouble(), t);
            }
            if (typeof(Object).IsAssignableFrom(t))
                return k == JsonValueKind.String ? Resources.Load(v.GetString(), t)
                     : k == JsonValueKind.Object && v.TryGetProperty("instanceID", out var id) && refs.TryGetValue(id.GetInt32(), out var r) && t.IsInstanceOfType(r) ? r : null;
            if (Cloner.ElementType(t) is Type et)
            {
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(et));
                if (k == JsonValueKind.Array) foreach (var e in v.EnumerateArray()) list.Add(Read(e, et, null, depth + 1));
                if (!t.IsArray) return list;
                var a = Array.CreateInstance(et, list.Count);
                list.CopyTo(a, 0);
                return a;
            }
            if (k != JsonValueKind.Object || depth > 10) return old;
            object n = Cloner.New(t);
            Overwrite(v, n, depth);
            return n;
        }
    }
}
