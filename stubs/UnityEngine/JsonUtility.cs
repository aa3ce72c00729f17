// Stands in for UnityEngine.JsonUtility: Unity-style JSON over public and [SerializeField] fields
// (no properties, no dictionaries), with System.Text.Json underneath.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            using var ms = new MemoryStream();
            using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = prettyPrint, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                WriteObject(w, obj, obj.GetType(), 0);
            return Encoding.UTF8.GetString(ms.ToArray());
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrWhiteSpace(json)) return null;
            // This stub builds an instance of any type, including MonoBehaviour and
            // ScriptableObject subclasses. Unity rejects those types with an ArgumentException.
            object obj = type.IsValueType ? Activator.CreateInstance(type) : Activator.CreateInstance(type, true);
            return Overwrite(json, obj, type);
        }

        static object Overwrite(string json, object obj, Type type)
        {
            JsonDocument doc;
            try
            {
                doc = JsonDocument.Parse(json);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message);
            }
            using (doc)
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
                return ReadObject(doc.RootElement, obj, type, 0);
            }
        }

        static FieldInfo[] Fields(Type type)
        {
            var list = new System.Collections.Generic.List<FieldInfo>();
            var chain = new System.Collections.Generic.List<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType) && t != typeof(Object); t = t.BaseType) chain.Insert(0, t);
            foreach (Type t in chain)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (StandIn.IsSerialized(f)) list.Add(f);
            return list.ToArray();
        }

        static bool IsPlainObject(Type t) => !t.IsPrimitive && !t.IsEnum && t != typeof(string) && !t.IsArray && !StandIn.IsList(t)
                                             && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
                                             && (t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false)) && !(t.IsGenericType && !t.IsValueType);

        static void WriteObject(Utf8JsonWriter w, object obj, Type type, int depth)
        {
            w.WriteStartObject();
            foreach (FieldInfo f in Fields(type))
            {
                if (!Writable(f.FieldType)) continue;
                w.WritePropertyName(f.Name);
                WriteValue(w, f.GetValue(obj), f.FieldType, depth + 1);
            }
            w.WriteEndObject();
        }

        static bool Writable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            // In this stub, nested collections such as int[][] or List<List<int>> count as
            // writable and are written and read. Unity's serializer skips such fields.
            if (t.IsArray) return t.GetArrayRank() == 1 && Writable(t.GetElementType());
            if (StandIn.IsList(t)) return Writable(t.GetGenericArguments()[0]);
            return IsPlainObject(t) && t != typeof(decimal);
        }

        static void WriteValue(Utf8JsonWriter w, object v, Type t, int depth)
        {
            if (t == typeof(string)) w.WriteStringValue((string)v ?? "");
            else if (t == typeof(bool)) w.WriteBooleanValue((bool)v);
            else if (t == typeof(float)) w.WriteRawValue(((float)v).ToString("R", CultureInfo.InvariantCulture));
            else if (t == typeof(double)) w.WriteRawValue(((double)v).ToString("R", CultureInfo.InvariantCulture));
            else if (t == typeof(char)) w.WriteNumberValue((char)v);
            else if (t.IsEnum) w.WriteNumberValue(Convert.ToInt64(v, CultureInfo.InvariantCulture));
            else if (t.IsPrimitive) w.WriteRawValue(Convert.ToString(v, CultureInfo.InvariantCulture));
            else if (typeof(Object).IsAssignableFrom(t))
            {
                w.WriteStartObject();
                w.WriteNumber("instanceID", v is Object o && o ? o.GetInstanceID() : 0);
                w.WriteEndObject();
            }
            else if (t.IsArray || StandIn.IsList(t))
            {
                Type e = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                w.WriteStartArray();
                if (v != null) foreach (object item in (IEnumerable)v) WriteValue(w, item, e, depth + 1);
                w.WriteEndArray();
            }
            else if (depth > 10) w.WriteNullValue();
            else WriteObject(w, v ?? Activator.CreateInstance(t, true), t, depth);
        }

        static object ReadObject(JsonElement e, object obj, Type type, int depth)
        {
            foreach (FieldInfo f in Fields(type))
            {
                if (!e.TryGetProperty(f.Name, out JsonElement p) || !Writable(f.FieldType)) continue;
                if (TryRead(p, f.FieldType, f.GetValue(obj), depth + 1, out object v)) f.SetValue(obj, v);
            }
            return obj;
        }

        static bool TryRead(JsonElement e, Type t, object current, int depth, out object value)
        {
            value = null;
            try
            {
                if (t == typeof(string))
                {
                    if (e.ValueKind == JsonValueKind.String) value = e.GetString();
                    else if (e.ValueKind == JsonValueKind.Null) value = "";
                    else return false;
                    return true;
                }
                if (t == typeof(bool))
                {
                    if (e.ValueKind != JsonValueKind.True && e.ValueKind != JsonValueKind.False) return false;
                    value = e.GetBoolean();
                    return true;
                }
                if (t.IsEnum)
                {
                    if (e.ValueKind == JsonValueKind.Number) value = Enum.ToObject(t, e.GetInt64());
                    else if (e.ValueKind == JsonValueKind.String) value = Enum.Parse(t, e.GetString(), true);
                    else return false;
                    return true;
                }
                if (t.IsPrimitive)
                {
                    if (e.ValueKind != JsonValueKind.Number) return false;
                    value = t == typeof(float) || t == typeof(double)
                        ? Convert.ChangeType(e.GetDouble(), t, CultureInfo.InvariantCulture)
                        : Convert.ChangeType(e.TryGetInt64(out long l) ? l : (long)e.GetDouble(), t, CultureInfo.InvariantCulture);
                    return true;
                }
                if (typeof(Object).IsAssignableFrom(t)) return false;
                if (t.IsArray || StandIn.IsList(t))
                {
                    if (e.ValueKind != JsonValueKind.Array) return false;
                    Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                    var items = new System.Collections.Generic.List<object>();
                    foreach (JsonElement item in e.EnumerateArray())
                        items.Add(TryRead(item, et, null, depth + 1, out object iv) ? iv : Default(et));
                    if (t.IsArray)
                    {
                        Array arr = Array.CreateInstance(et, items.Count);
                        for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
                        value = arr;
                    }
                    else
                    {
                        var list = (IList)Activator.CreateInstance(t);
                        foreach (object item in items) list.Add(item);
                        value = list;
                    }
                    return true;
                }
                if (e.ValueKind != JsonValueKind.Object || depth > 10) return false;
                object target = t.IsValueType ? (current ?? Activator.CreateInstance(t)) : Activator.CreateInstance(t, true);
                value = ReadObject(e, target, t, depth);
                return true;
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is InvalidOperationException || ex is ArgumentException)
            {
                return false;
            }
        }

        static object Default(Type t) => t.IsValueType ? Activator.CreateInstance(t) : (t == typeof(string) ? "" : null);
    }
}
