// Stand-in for the SimpleJSON library: the reader behind JSON.Parse (strict JSON text to JSONNode tree).
using System;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
    /// <summary>
    /// Reads strict JSON and throws FormatException on anything else, whereas SimpleJSON's own
    /// reader is lenient and takes single-quoted strings, unquoted words and line comments.
    /// </summary>
    internal class JSONParser
    {
        private string text;
        private int pos;

        private JSONParser(string aText)
        {
            text = aText;
        }

        // Empty or missing text (an absent database value) gives null.
        public static JSONNode Parse(string aJSON)
        {
            if (string.IsNullOrWhiteSpace(aJSON))
                return null;
            JSONParser parser = new JSONParser(aJSON);
            JSONNode node = parser.ReadValue();
            parser.SkipWhitespace();
            if (parser.pos < aJSON.Length)
                throw parser.Error("unexpected text after the value");
            return node;
        }

        private FormatException Error(string message)
        {
            return new FormatException("JSON parse error at " + pos + ": " + message);
        }

        private void SkipWhitespace()
        {
            while (pos < text.Length && (text[pos] == ' ' || text[pos] == '\t' || text[pos] == '\n' || text[pos] == '\r'))
                pos++;
        }

        private char Next()
        {
            SkipWhitespace();
            if (pos >= text.Length)
                throw Error("unexpected end");
            return text[pos];
        }

        private void Expect(char c)
        {
            if (Next() != c)
                throw Error("expected '" + c + "'");
            pos++;
        }

        private JSONNode ReadValue()
        {
            char c = Next();
            if (c == '{')
                return ReadObject();
            if (c == '[')
                return ReadArray();
            if (c == '"')
                return new JSONString(ReadString());
            if (c == '-' || (c >= '0' && c <= '9'))
                return ReadNumber();
            if (ReadWord("true"))
                return new JSONBool(true);
            if (ReadWord("false"))
                return new JSONBool(false);
            if (ReadWord("null"))
                return new JSONNull();
            throw Error("unexpected character '" + c + "'");
        }

        private bool ReadWord(string word)
        {
            if (string.CompareOrdinal(text, pos, word, 0, word.Length) != 0)
                return false;
            pos += word.Length;
            return true;
        }

        private JSONObject ReadObject()
        {
            JSONObject obj = new JSONObject();
            pos++;
            if (Next() == '}')
            {
                pos++;
                return obj;
            }
            while (true)
            {
                if (Next() != '"')
                    throw Error("expected a key");
                string key = ReadString();
                Expect(':');
                obj[key] = ReadValue();
                if (Next() == ',')
                {
                    pos++;
                    continue;
                }
                Expect('}');
                return obj;
            }
        }

        private JSONArray ReadArray()
        {
            JSONArray arr = new JSONArray();
            pos++;
            if (Next() == ']')
            {
                pos++;
                return arr;
            }
            while (true)
            {
                arr.Add(ReadValue());
                if (Next() == ',')
                {
                    pos++;
                    continue;
                }
                Expect(']');
                return arr;
            }
        }

        private string ReadString()
        {
            StringBuilder sb = new StringBuilder();
            pos++;
            while (true)
            {
                if (pos >= text.Length)
                    throw Error("unterminated string");
                char c = text[pos++];
                if (c == '"')
                    return sb.ToString();
                if (c < ' ')
                    throw Error("control character in string");
                if (c != '\\')
                {
                    sb.Append(c);
                    continue;
                }
                if (pos >= text.Length)
                    throw Error("unterminated string");
                char e = text[pos++];
                switch (e)
                {
                    case '"': sb.Append('"'); break;
                    case '\\': sb.Append('\\'); break;
                    case '/': sb.Append('/'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'u':
                        int code;
                        if (pos + 4 > text.Length || !int.TryParse(text.Substring(pos, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code))
                            throw Error("bad \\u escape");
                        sb.Append((char)code);
                        pos += 4;
                        break;
                    default:
                        throw Error("bad escape '\\" + e + "'");
                }
            }
        }

        private JSONNumber ReadNumber()
        {
            int start = pos;
            bool whole = true;
            if (text[pos] == '-')
                pos++;
            int digits = pos;
            while (pos < text.Length && text[pos] >= '0' && text[pos] <= '9')
                pos++;
            if (pos == digits || (text[digits] == '0' && pos - digits > 1))
                throw Error("bad number");
            if (pos < text.Length && text[pos] == '.')
            {
                whole = false;
                pos++;
                int fraction = pos;
                while (pos < text.Length && text[pos] >= '0' && text[pos] <= '9')
                    pos++;
                if (pos == fraction)
                    throw Error("bad number");
            }
            if (pos < text.Length && (text[pos] == 'e' || text[pos] == 'E'))
            {
                whole = false;
                pos++;
                if (pos < text.Length && (text[pos] == '+' || text[pos] == '-'))
                    pos++;
                int exponent = pos;
                while (pos < text.Length && text[pos] >= '0' && text[pos] <= '9')
                    pos++;
                if (pos == exponent)
                    throw Error("bad number");
            }
            string s = text.Substring(start, pos - start);
            long l;
            // Whole numbers that fit a long stay exact here, so 9007199254740993 keeps its last
            // digit, whereas SimpleJSON's reader turns every number into a double, which gives
            // 9007199254740992.
            if (whole && long.TryParse(s, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out l))
                return new JSONNumber(l);
            return new JSONNumber(double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture));
        }
    }
}
