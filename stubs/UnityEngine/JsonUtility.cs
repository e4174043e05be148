// Stand-in for the engine's JsonUtility: the serializer's fields written and read as JSON.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            // Any non-null object is written here, while the engine's ToJson throws
            // ArgumentException for engine types other than MonoBehaviour and ScriptableObject.
            if (obj == null) return "";
            StringBuilder sb = new StringBuilder();
            WriteObject(sb, obj, prettyPrint, 0);
            return sb.ToString();
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            // No type check is made here, while the engine's FromJson throws ArgumentNullException
            // for a null type and ArgumentException for an abstract type or one derived from
            // Object.
            object obj = Serialization.New(type);
            Serialization.FillNulls(obj);
            FromJsonOverwrite(json, obj);
            return obj;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            // An empty string makes Parse throw ArgumentException here, and a null one a
            // NullReferenceException, while the engine returns and leaves the object as it was;
            // the engine also rejects a null target and engine types other than MonoBehaviour and
            // ScriptableObject, which this stub does not check.
            int i = 0;
            object tree = Parse(json, ref i);
            SkipWs(json, ref i);
            if (i != json.Length || !(tree is Dictionary<string, object>)) throw new ArgumentException("JSON parse error: Invalid value.");
            Apply((Dictionary<string, object>)tree, objectToOverwrite);
        }

        static void Apply(Dictionary<string, object> data, object target)
        {
            foreach (FieldInfo f in Serialization.Fields(target.GetType()))
            {
                if (!data.TryGetValue(f.Name, out object v)) continue;
                if (typeof(Object).IsAssignableFrom(f.FieldType)) continue;
                f.SetValue(target, Convert(v, f.FieldType, f.GetValue(target)));
            }
        }

        static object Convert(object v, Type t, object existing)
        {
            if (t == typeof(string)) return v as string ?? "";
            if (t == typeof(bool)) return v is bool b ? b : v is double d0 && d0 != 0;
            if (t.IsEnum) return Enum.ToObject(t, System.Convert.ToInt64(v is double de ? de : 0));
            if (t.IsPrimitive) return System.Convert.ChangeType(v is double d ? d : v is bool bb ? (bb ? 1 : 0) : 0, t, CultureInfo.InvariantCulture);
            if (t.IsArray)
            {
                Type et = t.GetElementType();
                List<object> items = v as List<object> ?? new List<object>();
                Array arr = Array.CreateInstance(et, items.Count);
                for (int i = 0; i < items.Count; i++) arr.SetValue(Convert(items[i], et, null), i);
                return arr;
            }
            if (typeof(IList).IsAssignableFrom(t))
            {
                Type et = t.GetGenericArguments()[0];
                IList list = (IList)Activator.CreateInstance(t);
                foreach (object item in v as List<object> ?? new List<object>()) list.Add(Convert(item, et, null));
                return list;
            }
            if (typeof(Object).IsAssignableFrom(t)) return existing;
            object obj = existing ?? Serialization.New(t);
            if (existing == null && !t.IsValueType) Serialization.FillNulls(obj);
            if (v is Dictionary<string, object> dict)
            {
                object boxed = obj;
                Apply(dict, boxed);
                return boxed;
            }
            return obj;
        }

        static void WriteObject(StringBuilder sb, object obj, bool pretty, int indent)
        {
            sb.Append('{');
            bool first = true;
            foreach (FieldInfo f in Serialization.Fields(obj.GetType()))
            {
                if (!first) sb.Append(',');
                first = false;
                NewLine(sb, pretty, indent + 1);
                sb.Append('"').Append(f.Name).Append("\":");
                if (pretty) sb.Append(' ');
                WriteValue(sb, f.GetValue(obj), f.FieldType, pretty, indent + 1);
            }
            if (!first) NewLine(sb, pretty, indent);
            sb.Append('}');
        }

        static void WriteValue(StringBuilder sb, object v, Type t, bool pretty, int indent)
        {
            if (typeof(Object).IsAssignableFrom(t)) { sb.Append("{\"instanceID\":").Append(v is Object o && o ? o.GetInstanceID() : 0).Append('}'); return; }
            if (t == typeof(string)) { WriteString(sb, (string)v ?? ""); return; }
            if (t == typeof(bool)) { sb.Append((bool)v ? "true" : "false"); return; }
            if (t.IsEnum) { sb.Append(System.Convert.ToInt64(v).ToString(CultureInfo.InvariantCulture)); return; }
            if (t == typeof(float)) { sb.Append(((float)v).ToString("R", CultureInfo.InvariantCulture)); return; }
            if (t == typeof(double)) { sb.Append(((double)v).ToString("R", CultureInfo.InvariantCulture)); return; }
            if (t.IsPrimitive) { sb.Append(System.Convert.ToString(v, CultureInfo.InvariantCulture)); return; }
            if (t.IsArray || typeof(IList).IsAssignableFrom(t))
            {
                Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                sb.Append('[');
                bool first = true;
                foreach (object e in (IEnumerable)v ?? new object[0])
                {
                    if (!first) sb.Append(',');
                    first = false;
                    NewLine(sb, pretty, indent + 1);
                    WriteValue(sb, e, et, pretty, indent + 1);
                }
                if (!first) NewLine(sb, pretty, indent);
                sb.Append(']');
                return;
            }
            WriteObject(sb, v ?? Serialization.New(t), pretty, indent);
        }

        static void NewLine(StringBuilder sb, bool pretty, int indent)
        {
            if (pretty) sb.Append('\n').Append(' ', indent * 4);
        }

        static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4")); else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        static void SkipWs(string s, ref int i)
        {
            while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
        }

        static Exception Bad() => new ArgumentException("JSON parse error: Invalid value.");

        static object Parse(string s, ref int i)
        {
            SkipWs(s, ref i);
            if (i >= s.Length) throw Bad();
            char c = s[i];
            if (c == '{')
            {
                Dictionary<string, object> d = new Dictionary<string, object>();
                i++;
                SkipWs(s, ref i);
                if (i < s.Length && s[i] == '}') { i++; return d; }
                while (true)
                {
                    SkipWs(s, ref i);
                    if (i >= s.Length || s[i] != '"') throw Bad();
                    string key = ParseString(s, ref i);
                    SkipWs(s, ref i);
                    if (i >= s.Length || s[i] != ':') throw Bad();
                    i++;
                    d[key] = Parse(s, ref i);
                    SkipWs(s, ref i);
                    if (i < s.Length && s[i] == ',') { i++; continue; }
                    if (i < s.Length && s[i] == '}') { i++; return d; }
                    throw Bad();
                }
            }
            if (c == '[')
            {
                List<object> l = new List<object>();
                i++;
                SkipWs(s, ref i);
                if (i < s.Length && s[i] == ']') { i++; return l; }
                while (true)
                {
                    l.Add(Parse(s, ref i));
                    SkipWs(s, ref i);
                    if (i < s.Length && s[i] == ',') { i++; continue; }
                    if (i < s.Length && s[i] == ']') { i++; return l; }
                    throw Bad();
                }
            }
            if (c == '"') return ParseString(s, ref i);
            if (string.CompareOrdinal(s, i, "true", 0, 4) == 0) { i += 4; return true; }
            if (string.CompareOrdinal(s, i, "false", 0, 5) == 0) { i += 5; return false; }
            if (string.CompareOrdinal(s, i, "null", 0, 4) == 0) { i += 4; return null; }
            int start = i;
            while (i < s.Length && "+-0123456789.eE".IndexOf(s[i]) >= 0) i++;
            if (!double.TryParse(s.Substring(start, i - start), NumberStyles.Float, CultureInfo.InvariantCulture, out double num)) throw Bad();
            return num;
        }

        static string ParseString(string s, ref int i)
        {
            StringBuilder sb = new StringBuilder();
            i++;
            while (i < s.Length && s[i] != '"')
            {
                char c = s[i++];
                if (c != '\\') { sb.Append(c); continue; }
                if (i >= s.Length) throw Bad();
                char e = s[i++];
                switch (e)
                {
                    case 'n': sb.Append('\n'); break;
                    case 't': sb.Append('\t'); break;
                    case 'r': sb.Append('\r'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'u': sb.Append((char)int.Parse(s.Substring(i, 4), NumberStyles.HexNumber)); i += 4; break;
                    default: sb.Append(e); break;
                }
            }
            if (i >= s.Length) throw Bad();
            i++;
            return sb.ToString();
        }
    }
}
