// Stand-in for Topten.JsonKit: Json.Parse/Json.Format handed on to System.Text.Json (objects as Dictionary<string, object>).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Topten.JsonKit
{
    public static class Json
    {
        // Untyped values come back as JsonKit gives them: Dictionary<string, object>, List<object>, long, double, string, bool, null.
        public static T Parse<T>(string json)
        {
            using (JsonDocument doc = JsonDocument.Parse(json))
            {
                // The tree is only cast to T, so T must be the exact type built here: a number
                // asked for as int throws InvalidCastException on the boxed long, and no class is
                // filled from an object, unlike JsonKit, which converts to the requested type.
                return (T)toObject(doc.RootElement);
            }
        }

        static object toObject(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    Dictionary<string, object> dict = new Dictionary<string, object>();
                    foreach (JsonProperty p in e.EnumerateObject())
                        dict[p.Name] = toObject(p.Value);
                    return dict;
                case JsonValueKind.Array:
                    List<object> list = new List<object>();
                    foreach (JsonElement item in e.EnumerateArray())
                        list.Add(toObject(item));
                    return list;
                case JsonValueKind.String:
                    return e.GetString();
                case JsonValueKind.Number:
                    if (e.TryGetInt64(out long l))
                        return l;
                    return e.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }

        public static string Format(object value)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                    write(writer, value);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        static void write(Utf8JsonWriter w, object value)
        {
            switch (value)
            {
                case null: w.WriteNullValue(); break;
                case string s: w.WriteStringValue(s); break;
                case bool b: w.WriteBooleanValue(b); break;
                case float f: w.WriteNumberValue(f); break;
                case double d: w.WriteNumberValue(d); break;
                case int i: w.WriteNumberValue(i); break;
                case long l: w.WriteNumberValue(l); break;
                case Enum en: w.WriteStringValue(en.ToString()); break;
                case IDictionary dict:
                    w.WriteStartObject();
                    foreach (DictionaryEntry entry in dict)
                    {
                        w.WritePropertyName(Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
                        write(w, entry.Value);
                    }
                    w.WriteEndObject();
                    break;
                case IEnumerable items:
                    w.WriteStartArray();
                    foreach (object item in items)
                        write(w, item);
                    w.WriteEndArray();
                    break;
                default:
                    JsonSerializer.Serialize(w, value, value.GetType(), new JsonSerializerOptions { IncludeFields = true });
                    break;
            }
        }
    }
}
