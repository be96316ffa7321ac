// Stand-in for the SimpleJSON plug-in, written from the game's calls (not the published source).
using System;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
    /// <summary>Entry point: JSON.Parse(text).</summary>
    public static class JSON
    {
        /// <summary>
        /// Parses standard JSON text (objects, arrays, strings with escapes, numbers,
        /// true, false, null). Empty or blank text gives a JSON null. Malformed text
        /// throws a FormatException that says where.
        /// </summary>
        public static JSONNode Parse(string aJSON)
        {
            return new Parser(aJSON ?? string.Empty).ParseRoot();
        }

        private sealed class Parser
        {
            private readonly string m_Text;
            private int m_Pos;

            public Parser(string aText)
            {
                m_Text = aText;
                m_Pos = 0;
            }

            public JSONNode ParseRoot()
            {
                if (m_Pos < m_Text.Length && m_Text[m_Pos] == '\uFEFF')
                {
                    m_Pos++;
                }
                SkipWhitespace();
                if (m_Pos >= m_Text.Length)
                {
                    return new JSONNull();
                }
                JSONNode root = ParseValue();
                SkipWhitespace();
                if (m_Pos < m_Text.Length)
                {
                    throw Error("unexpected text after the value");
                }
                return root;
            }

            private FormatException Error(string aWhat)
            {
                // Errors here are FormatExceptions that carry a position. The real SimpleJSON
                // reports the problems it detects with a plain Exception and accepts much text
                // this parser rejects, such as unquoted keys.
                return new FormatException("JSON parse error at position " + m_Pos + ": " + aWhat);
            }

            private void SkipWhitespace()
            {
                while (m_Pos < m_Text.Length)
                {
                    char c = m_Text[m_Pos];
                    if (c == ' ' || c == '\t' || c == '\n' || c == '\r')
                    {
                        m_Pos++;
                    }
                    else
                    {
                        break;
                    }
                }
            }

            private JSONNode ParseValue()
            {
                SkipWhitespace();
                if (m_Pos >= m_Text.Length)
                {
                    throw Error("unexpected end of text");
                }
                char c = m_Text[m_Pos];
                switch (c)
                {
                    case '{':
                        return ParseObject();
                    case '[':
                        return ParseArray();
                    case '"':
                        return new JSONString(ParseString());
                    case 't':
                        ExpectWord("true");
                        return new JSONBool(true);
                    case 'f':
                        ExpectWord("false");
                        return new JSONBool(false);
                    case 'n':
                        ExpectWord("null");
                        return new JSONNull();
                    default:
                        if (c == '-' || (c >= '0' && c <= '9'))
                        {
                            return ParseNumber();
                        }
                        throw Error("unexpected character '" + c + "'");
                }
            }

            private void ExpectWord(string aWord)
            {
                if (string.CompareOrdinal(m_Text, m_Pos, aWord, 0, aWord.Length) != 0)
                {
                    throw Error("expected " + aWord);
                }
                m_Pos += aWord.Length;
            }

            private JSONObject ParseObject()
            {
                JSONObject obj = new JSONObject();
                m_Pos++; // '{'
                SkipWhitespace();
                if (m_Pos < m_Text.Length && m_Text[m_Pos] == '}')
                {
                    m_Pos++;
                    return obj;
                }
                while (true)
                {
                    SkipWhitespace();
                    if (m_Pos >= m_Text.Length || m_Text[m_Pos] != '"')
                    {
                        throw Error("expected a key string");
                    }
                    string key = ParseString();
                    SkipWhitespace();
                    if (m_Pos >= m_Text.Length || m_Text[m_Pos] != ':')
                    {
                        throw Error("expected ':'");
                    }
                    m_Pos++;
                    obj[key] = ParseValue();
                    SkipWhitespace();
                    if (m_Pos >= m_Text.Length)
                    {
                        throw Error("unexpected end of text in an object");
                    }
                    char c = m_Text[m_Pos++];
                    if (c == '}')
                    {
                        return obj;
                    }
                    if (c != ',')
                    {
                        m_Pos--;
                        throw Error("expected ',' or '}'");
                    }
                }
            }

            private JSONArray ParseArray()
            {
                JSONArray arr = new JSONArray();
                m_Pos++; // '['
                SkipWhitespace();
                if (m_Pos < m_Text.Length && m_Text[m_Pos] == ']')
                {
                    m_Pos++;
                    return arr;
                }
                while (true)
                {
                    arr.Add(ParseValue());
                    SkipWhitespace();
                    if (m_Pos >= m_Text.Length)
                    {
                        throw Error("unexpected end of text in an array");
                    }
                    char c = m_Text[m_Pos++];
                    if (c == ']')
                    {
                        return arr;
                    }
                    if (c != ',')
                    {
                        m_Pos--;
                        throw Error("expected ',' or ']'");
                    }
                }
            }

            private string ParseString()
            {
                m_Pos++; // opening quote
                StringBuilder sb = new StringBuilder();
                while (true)
                {
                    if (m_Pos >= m_Text.Length)
                    {
                        throw Error("unterminated string");
                    }
                    char c = m_Text[m_Pos++];
                    if (c == '"')
                    {
                        return sb.ToString();
                    }
                    if (c != '\\')
                    {
                        sb.Append(c);
                        continue;
                    }
                    if (m_Pos >= m_Text.Length)
                    {
                        throw Error("unterminated escape");
                    }
                    char e = m_Text[m_Pos++];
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
                            if (m_Pos + 4 > m_Text.Length ||
                                !int.TryParse(m_Text.Substring(m_Pos, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code))
                            {
                                throw Error("bad \\u escape");
                            }
                            sb.Append((char)code);
                            m_Pos += 4;
                            break;
                        default:
                            m_Pos--;
                            throw Error("unknown escape '\\" + e + "'");
                    }
                }
            }

            private JSONNumber ParseNumber()
            {
                int start = m_Pos;
                if (m_Text[m_Pos] == '-')
                {
                    m_Pos++;
                }
                if (m_Pos < m_Text.Length && m_Text[m_Pos] == '0')
                {
                    m_Pos++;
                }
                else if (!SkipDigits())
                {
                    throw Error("expected a digit");
                }
                if (m_Pos < m_Text.Length && m_Text[m_Pos] == '.')
                {
                    m_Pos++;
                    if (!SkipDigits())
                    {
                        throw Error("expected a digit after '.'");
                    }
                }
                if (m_Pos < m_Text.Length && (m_Text[m_Pos] == 'e' || m_Text[m_Pos] == 'E'))
                {
                    m_Pos++;
                    if (m_Pos < m_Text.Length && (m_Text[m_Pos] == '+' || m_Text[m_Pos] == '-'))
                    {
                        m_Pos++;
                    }
                    if (!SkipDigits())
                    {
                        throw Error("expected a digit in the exponent");
                    }
                }
                string token = m_Text.Substring(start, m_Pos - start);
                return new JSONNumber(double.Parse(token, NumberStyles.Float, CultureInfo.InvariantCulture));
            }

            private bool SkipDigits()
            {
                int start = m_Pos;
                while (m_Pos < m_Text.Length && m_Text[m_Pos] >= '0' && m_Text[m_Pos] <= '9')
                {
                    m_Pos++;
                }
                return m_Pos > start;
            }
        }
    }
}
