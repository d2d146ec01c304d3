// Stand-in for SimpleJSON's JSONObject: a parsed JSON value (object, array, string, number, bool, null)
// that is built field by field and written back as compact JSON.
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
    public class JSONObject
    {
        enum Type { Null, String, Number, Bool, Object, Array }

        Type type = Type.Object;
        bool b;
        public long i;
        public string str;
        public List<JSONObject> list = new List<JSONObject>(); // children (values of an object's keys)
        public List<string> keys = new List<string>();         // an object's keys; null for non-containers

        public JSONObject() { }

        JSONObject(Type t)
        {
            type = t;
            list = null;
            keys = null;
        }

        public JSONObject(string json)
        {
            int p = 0;
            Read(json, ref p);
        }

        public void AddField(string name, string value) { AddField(name, new JSONObject(Type.String) { str = value }); }
        public void AddField(string name, long value) { AddField(name, new JSONObject(Type.Number) { i = value }); }
        public void AddField(string name, bool value) { AddField(name, new JSONObject(Type.Bool) { b = value }); }

        public void AddField(string name, JSONObject value)
        {
            keys.Add(name);
            list.Add(value);
        }

        // Adding an unnamed value makes this an array.
        public void Add(JSONObject value)
        {
            type = Type.Array;
            list.Add(value);
        }

        public JSONObject GetField(string name)
        {
            int k = keys == null ? -1 : keys.IndexOf(name);
            return k < 0 ? null : list[k];
        }

        // A present field that is not a string reads as the empty string.
        public void GetField(out string value, string name, string fallback)
        {
            JSONObject f = GetField(name);
            value = f == null ? fallback : f.str ?? string.Empty;
        }

        public void GetField(out long value, string name, long fallback)
        {
            JSONObject f = GetField(name);
            value = f != null && f.type == Type.Number ? f.i : fallback;
        }

        public void GetField(out int value, string name, int fallback)
        {
            long l;
            GetField(out l, name, fallback);
            value = (int)l;
        }

        public void GetField(out bool value, string name, bool fallback)
        {
            JSONObject f = GetField(name);
            value = f != null && f.type == Type.Bool ? f.b : fallback;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            Write(sb);
            return sb.ToString();
        }

        void Write(StringBuilder sb)
        {
            switch (type)
            {
                case Type.Null: sb.Append("null"); break;
                case Type.String: Quote(sb, str); break;
                case Type.Number: sb.Append(i.ToString(CultureInfo.InvariantCulture)); break;
                case Type.Bool: sb.Append(b ? "true" : "false"); break;
                default:
                    bool obj = type == Type.Object;
                    sb.Append(obj ? '{' : '[');
                    for (int k = 0; k < list.Count; k++)
                    {
                        if (k > 0) sb.Append(',');
                        if (obj) { Quote(sb, keys[k]); sb.Append(':'); }
                        list[k].Write(sb);
                    }
                    sb.Append(obj ? '}' : ']');
                    break;
            }
        }

        static void Quote(StringBuilder sb, string s)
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
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        void Read(string s, ref int p)
        {
            Skip(s, ref p);
            char c = s[p];
            if (c == '{' || c == '[')
            {
                type = c == '{' ? Type.Object : Type.Array;
                p++;
                Skip(s, ref p);
                if (s[p] == '}' || s[p] == ']') { p++; return; }
                while (true)
                {
                    if (type == Type.Object)
                    {
                        Skip(s, ref p);
                        keys.Add(ReadString(s, ref p));
                        Skip(s, ref p);
                        p++; // ':'
                    }
                    JSONObject child = new JSONObject();
                    child.Read(s, ref p);
                    list.Add(child);
                    Skip(s, ref p);
                    if (s[p++] != ',') return;
                }
            }
            list = null;
            keys = null;
            if (c == '"') { type = Type.String; str = ReadString(s, ref p); return; }
            int start = p;
            while (p < s.Length && "{}[],: \t\r\n".IndexOf(s[p]) < 0) p++;
            string word = s.Substring(start, p - start);
            if (word == "null") type = Type.Null;
            else if (word == "true" || word == "false") { type = Type.Bool; b = word == "true"; }
            else
            {
                type = Type.Number;
                // Numbers are kept only as long, so "2.5" is read as 2 and written back as 2, and
                // "1e3" becomes 1000, while the library's JSONObject also keeps the floating
                // value.
                if (!long.TryParse(word, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
                    i = (long)double.Parse(word, CultureInfo.InvariantCulture);
            }
        }

        static void Skip(string s, ref int p)
        {
            while (p < s.Length && char.IsWhiteSpace(s[p])) p++;
        }

        static string ReadString(string s, ref int p)
        {
            StringBuilder sb = new StringBuilder();
            p++; // opening quote
            while (s[p] != '"')
            {
                char c = s[p++];
                if (c != '\\') { sb.Append(c); continue; }
                c = s[p++];
                switch (c)
                {
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'u': sb.Append((char)int.Parse(s.Substring(p, 4), NumberStyles.HexNumber)); p += 4; break;
                    default: sb.Append(c); break;
                }
            }
            p++;
            return sb.ToString();
        }
    }
}
