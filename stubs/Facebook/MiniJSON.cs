// Stands in for Facebook.MiniJSON (the JSON reader/writer bundled with the Facebook SDK for Unity):
// objects read as Dictionary<string, object>, arrays as List<object>, whole numbers as long, others as double.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Facebook.MiniJSON
{
    public static class Json
    {
        // Null when the text is not valid JSON.
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            try
            {
                var reader = new Reader(json);
                object value = reader.ReadValue();
                reader.SkipSpace();
                return reader.AtEnd ? value : null;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        public static string Serialize(object obj)
        {
            var sb = new StringBuilder();
            Write(sb, obj);
            return sb.ToString();
        }

        static void Write(StringBuilder sb, object value)
        {
            switch (value)
            {
                case null: sb.Append("null"); break;
                case string s: WriteString(sb, s); break;
                case bool b: sb.Append(b ? "true" : "false"); break;
                case char c: WriteString(sb, c.ToString()); break;
                case float fl: sb.Append(fl.ToString("R", CultureInfo.InvariantCulture)); break;
                case double d: sb.Append(d.ToString("R", CultureInfo.InvariantCulture)); break;
                case decimal m: sb.Append(m.ToString(CultureInfo.InvariantCulture)); break;
                case Enum e: WriteString(sb, e.ToString()); break;
                case IConvertible n when IsInteger(n): sb.Append(Convert.ToString(n, CultureInfo.InvariantCulture)); break;
                case IDictionary dict:
                    sb.Append('{');
                    bool firstField = true;
                    foreach (DictionaryEntry entry in dict)
                    {
                        if (!firstField) sb.Append(',');
                        firstField = false;
                        WriteString(sb, entry.Key.ToString());
                        sb.Append(':');
                        Write(sb, entry.Value);
                    }
                    sb.Append('}');
                    break;
                case IEnumerable list:
                    sb.Append('[');
                    bool firstItem = true;
                    foreach (object item in list)
                    {
                        if (!firstItem) sb.Append(',');
                        firstItem = false;
                        Write(sb, item);
                    }
                    sb.Append(']');
                    break;
                default: WriteString(sb, value.ToString()); break;
            }
        }

        static bool IsInteger(IConvertible n)
        {
            switch (n.GetTypeCode())
            {
                case TypeCode.SByte: case TypeCode.Byte: case TypeCode.Int16: case TypeCode.UInt16:
                case TypeCode.Int32: case TypeCode.UInt32: case TypeCode.Int64: case TypeCode.UInt64:
                    return true;
                default:
                    return false;
            }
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
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        sealed class Reader
        {
            readonly string text;
            int pos;

            public Reader(string text) { this.text = text; }

            public bool AtEnd => pos >= text.Length;

            public object ReadValue()
            {
                SkipSpace();
                if (AtEnd) throw new FormatException("unexpected end");
                char c = text[pos];
                switch (c)
                {
                    case '{': return ReadObject();
                    case '[': return ReadArray();
                    case '"': return ReadString();
                }
                if (Literal("true")) return true;
                if (Literal("false")) return false;
                if (Literal("null")) return null;
                return ReadNumber();
            }

            Dictionary<string, object> ReadObject()
            {
                var dict = new Dictionary<string, object>();
                pos++;
                SkipSpace();
                if (!AtEnd && text[pos] == '}') { pos++; return dict; }
                while (true)
                {
                    SkipSpace();
                    if (AtEnd || text[pos] != '"') throw new FormatException("field name expected");
                    string key = ReadString();
                    SkipSpace();
                    if (AtEnd || text[pos] != ':') throw new FormatException("':' expected");
                    pos++;
                    dict[key] = ReadValue();
                    SkipSpace();
                    if (AtEnd) throw new FormatException("unexpected end");
                    if (text[pos] == ',') { pos++; continue; }
                    if (text[pos] == '}') { pos++; return dict; }
                    throw new FormatException("',' or '}' expected");
                }
            }

            List<object> ReadArray()
            {
                var list = new List<object>();
                pos++;
                SkipSpace();
                if (!AtEnd && text[pos] == ']') { pos++; return list; }
                while (true)
                {
                    list.Add(ReadValue());
                    SkipSpace();
                    if (AtEnd) throw new FormatException("unexpected end");
                    if (text[pos] == ',') { pos++; continue; }
                    if (text[pos] == ']') { pos++; return list; }
                    throw new FormatException("',' or ']' expected");
                }
            }

            string ReadString()
            {
                pos++;
                var sb = new StringBuilder();
                while (true)
                {
                    if (AtEnd) throw new FormatException("unterminated string");
                    char c = text[pos++];
                    if (c == '"') return sb.ToString();
                    if (c != '\\') { sb.Append(c); continue; }
                    if (AtEnd) throw new FormatException("unterminated string");
                    char e = text[pos++];
                    switch (e)
                    {
                        case 'n': sb.Append('\n'); break;
                        case 'r': sb.Append('\r'); break;
                        case 't': sb.Append('\t'); break;
                        case 'b': sb.Append('\b'); break;
                        case 'f': sb.Append('\f'); break;
                        case 'u':
                            if (pos + 4 > text.Length) throw new FormatException("bad \\u escape");
                            sb.Append((char)int.Parse(text.Substring(pos, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                            pos += 4;
                            break;
                        default: sb.Append(e); break;
                    }
                }
            }

            object ReadNumber()
            {
                int start = pos;
                while (!AtEnd && "+-0123456789.eE".IndexOf(text[pos]) >= 0) pos++;
                string s = text.Substring(start, pos - start);
                if (s.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 &&
                    long.TryParse(s, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out long whole))
                    return whole;
                if (s.Length > 0 && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d))
                    return d;
                throw new FormatException("value expected at " + start);
            }

            bool Literal(string word)
            {
                if (string.CompareOrdinal(text, pos, word, 0, word.Length) != 0) return false;
                pos += word.Length;
                return true;
            }

            public void SkipSpace()
            {
                while (!AtEnd && char.IsWhiteSpace(text[pos])) pos++;
            }
        }
    }
}
