// Stands in for JSONObject (the Unity JSON library by Matt Schoen / Defective Studios), global namespace:
// parses JSON text into a tree of JSONObject values and prints it back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

public class JSONObject
{
    enum Kind { Null, Bool, Number, String, Array, Object, Baked }

    Kind kind;
    bool b;
    double n;
    List<JSONObject> items;
    List<string> keys;

    // The text of a string value; null for any other value.
    public string str;
    // The value of a number; 0 for any other value.
    public float f;

    JSONObject(Kind kind) { this.kind = kind; }

    // Malformed text gives a null value (Count -1); a trailing comma is let pass, as the library does. maxDepth below 0: no limit; containers nested deeper are
    // dropped, or kept as raw text with storeExcessLevels. Strict: the text must be an object or an array.
    public JSONObject(string text, int maxDepth = -2, bool storeExcessLevels = false, bool strict = false)
    {
        kind = Kind.Null;
        if (string.IsNullOrEmpty(text)) return;
        string trimmed = text.Trim();
        if (strict && !(trimmed.StartsWith("[") || trimmed.StartsWith("{"))) return;
        try
        {
            var parser = new Parser(text, maxDepth, storeExcessLevels);
            CopyFrom(parser.ParseDocument());
        }
        catch (FormatException) { }
    }

    void CopyFrom(JSONObject o)
    {
        kind = o.kind; b = o.b; n = o.n; items = o.items; keys = o.keys; str = o.str; f = o.f;
    }

    internal bool IsArray => kind == Kind.Array;

    // Number of items of an array or fields of an object; -1 for any other value.
    public int Count => kind == Kind.Array || kind == Kind.Object ? items.Count : -1;

    // The item (or field, in order) at index; null when out of range or not a container.
    public JSONObject this[int index]
    {
        get
        {
            if (items == null || index < 0 || index >= items.Count) return null;
            return items[index];
        }
    }

    // The value of the field name; null when absent or when this is not an object.
    public JSONObject GetField(string name)
    {
        if (kind != Kind.Object) return null;
        int at = keys.IndexOf(name);
        return at < 0 ? null : items[at];
    }

    // The value as compact JSON text (booleans print as true/false).
    public override string ToString()
    {
        var sb = new StringBuilder();
        Print(sb);
        return sb.ToString();
    }

    void Print(StringBuilder sb)
    {
        switch (kind)
        {
            case Kind.Null: sb.Append("null"); break;
            case Kind.Bool: sb.Append(b ? "true" : "false"); break;
            case Kind.Number: sb.Append(n.ToString("R", CultureInfo.InvariantCulture)); break;
            case Kind.String: PrintString(sb, str); break;
            case Kind.Baked: sb.Append(str); break;
            case Kind.Array:
                sb.Append('[');
                for (int i = 0; i < items.Count; i++)
                {
                    if (i > 0) sb.Append(',');
                    items[i].Print(sb);
                }
                sb.Append(']');
                break;
            case Kind.Object:
                sb.Append('{');
                for (int i = 0; i < items.Count; i++)
                {
                    if (i > 0) sb.Append(',');
                    PrintString(sb, keys[i]);
                    sb.Append(':');
                    items[i].Print(sb);
                }
                sb.Append('}');
                break;
        }
    }

    static void PrintString(StringBuilder sb, string s)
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

    sealed class Parser
    {
        readonly string text;
        readonly int maxDepth;
        readonly bool storeExcess;
        int pos;

        public Parser(string text, int maxDepth, bool storeExcess)
        {
            this.text = text; this.maxDepth = maxDepth; this.storeExcess = storeExcess;
        }

        public JSONObject ParseDocument()
        {
            var value = ParseValue(0);
            SkipSpace();
            if (pos < text.Length) throw new FormatException("text after the JSON value");
            return value;
        }

        JSONObject ParseValue(int depth)
        {
            SkipSpace();
            if (pos >= text.Length) throw new FormatException("unexpected end");
            char c = text[pos];
            if ((c == '{' || c == '[') && maxDepth >= 0 && depth > maxDepth)
            {
                int start = pos;
                ParseContainer(depth);
                if (!storeExcess) return new JSONObject(Kind.Null);
                return new JSONObject(Kind.Baked) { str = text.Substring(start, pos - start) };
            }
            if (c == '{' || c == '[') return ParseContainer(depth);
            if (c == '"') return new JSONObject(Kind.String) { str = ParseString() };
            if (Literal("true")) return new JSONObject(Kind.Bool) { b = true };
            if (Literal("false")) return new JSONObject(Kind.Bool) { b = false };
            if (Literal("null")) return new JSONObject(Kind.Null);
            return ParseNumber();
        }

        JSONObject ParseContainer(int depth)
        {
            bool isObject = text[pos] == '{';
            char close = isObject ? '}' : ']';
            var o = new JSONObject(isObject ? Kind.Object : Kind.Array) { items = new List<JSONObject>() };
            if (isObject) o.keys = new List<string>();
            pos++;
            SkipSpace();
            if (pos < text.Length && text[pos] == close) { pos++; return o; }
            while (true)
            {
                if (isObject)
                {
                    SkipSpace();
                    if (pos >= text.Length || text[pos] != '"') throw new FormatException("field name expected");
                    o.keys.Add(ParseString());
                    SkipSpace();
                    Expect(':');
                }
                o.items.Add(ParseValue(depth + 1));
                SkipSpace();
                if (pos >= text.Length) throw new FormatException("unexpected end");
                if (text[pos] == ',')
                {
                    pos++;
                    SkipSpace();
                    if (pos < text.Length && text[pos] == close) { pos++; return o; }
                    continue;
                }
                if (text[pos] == close) { pos++; return o; }
                throw new FormatException("',' or '" + close + "' expected");
            }
        }

        string ParseString()
        {
            pos++;
            var sb = new StringBuilder();
            while (true)
            {
                if (pos >= text.Length) throw new FormatException("unterminated string");
                char c = text[pos++];
                if (c == '"') return sb.ToString();
                if (c != '\\') { sb.Append(c); continue; }
                if (pos >= text.Length) throw new FormatException("unterminated string");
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

        JSONObject ParseNumber()
        {
            int start = pos;
            while (pos < text.Length && "+-0123456789.eE".IndexOf(text[pos]) >= 0) pos++;
            if (pos == start ||
                !double.TryParse(text.Substring(start, pos - start), NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                throw new FormatException("value expected at " + start);
            return new JSONObject(Kind.Number) { n = value, f = (float)value };
        }

        bool Literal(string word)
        {
            if (string.CompareOrdinal(text, pos, word, 0, word.Length) != 0) return false;
            pos += word.Length;
            return true;
        }

        void Expect(char c)
        {
            if (pos >= text.Length || text[pos] != c) throw new FormatException("'" + c + "' expected");
            pos++;
        }

        void SkipSpace()
        {
            while (pos < text.Length && char.IsWhiteSpace(text[pos])) pos++;
        }
    }
}
