// Stand-in for Boomlagoon's JSON reader: a recursive descent parser of JSON text (numbers in the invariant culture).
using System;
using System.Globalization;
using System.Text;

namespace Boomlagoon.Json
{
	internal class JsonParser
	{
		private readonly string m_text;
		private int m_pos;

		public JsonParser(string _text)
		{
			m_text = _text ?? "";
		}

		public JsonObject parseDocument()
		{
			// a byte order mark may lead the text
			if (m_pos < m_text.Length && m_text[m_pos] == '\uFEFF')
			{
				++m_pos;
			}
			skipSpace();
			JsonObject obj = parseObject();
			skipSpace();
			if (m_pos != m_text.Length)
			{
				throw fail("text after the end of the object");
			}
			return obj;
		}

		private JsonValue parseValue()
		{
			skipSpace();
			if (m_pos >= m_text.Length)
			{
				throw fail("value expected");
			}
			char c = m_text[m_pos];
			switch (c)
			{
				case '{': return new JsonValue(parseObject());
				case '[': return new JsonValue(parseArray());
				case '"': return new JsonValue(parseString());
				case 't': expectWord("true"); return new JsonValue(true);
				case 'f': expectWord("false"); return new JsonValue(false);
				case 'n': expectWord("null"); return new JsonValue();
			}
			if (c == '-' || (c >= '0' && c <= '9'))
			{
				return new JsonValue(parseNumber());
			}
			throw fail("unexpected '" + c + "'");
		}

		private JsonObject parseObject()
		{
			expect('{');
			var obj = new JsonObject();
			skipSpace();
			if (peek() == '}')
			{
				++m_pos;
				return obj;
			}
			while (true)
			{
				skipSpace();
				string key = parseString();
				skipSpace();
				expect(':');
				obj.Add(key, parseValue());
				skipSpace();
				if (peek() == ',')
				{
					++m_pos;
					continue;
				}
				expect('}');
				return obj;
			}
		}

		private JsonArray parseArray()
		{
			expect('[');
			var array = new JsonArray();
			skipSpace();
			if (peek() == ']')
			{
				++m_pos;
				return array;
			}
			while (true)
			{
				array.Add(parseValue());
				skipSpace();
				if (peek() == ',')
				{
					++m_pos;
					continue;
				}
				expect(']');
				return array;
			}
		}

		private string parseString()
		{
			expect('"');
			var sb = new StringBuilder();
			while (true)
			{
				if (m_pos >= m_text.Length)
				{
					throw fail("unterminated string");
				}
				char c = m_text[m_pos++];
				if (c == '"')
				{
					return sb.ToString();
				}
				if (c != '\\')
				{
					sb.Append(c);
					continue;
				}
				if (m_pos >= m_text.Length)
				{
					throw fail("unterminated string");
				}
				char e = m_text[m_pos++];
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
						if (m_pos + 4 > m_text.Length || !int.TryParse(m_text.Substring(m_pos, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
						{
							throw fail("bad \\u escape");
						}
						sb.Append((char)code);
						m_pos += 4;
						break;
					default: throw fail("bad escape '\\" + e + "'");
				}
			}
		}

		private double parseNumber()
		{
			int start = m_pos;
			if (peek() == '-')
			{
				++m_pos;
			}
			skipDigits();
			if (peek() == '.')
			{
				++m_pos;
				skipDigits();
			}
			if (peek() == 'e' || peek() == 'E')
			{
				++m_pos;
				if (peek() == '+' || peek() == '-')
				{
					++m_pos;
				}
				skipDigits();
			}
			double number;
			if (!double.TryParse(m_text.Substring(start, m_pos - start), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
			{
				throw fail("bad number");
			}
			return number;
		}

		private void skipDigits()
		{
			while (m_pos < m_text.Length && m_text[m_pos] >= '0' && m_text[m_pos] <= '9')
			{
				++m_pos;
			}
		}

		private void skipSpace()
		{
			while (m_pos < m_text.Length && char.IsWhiteSpace(m_text[m_pos]))
			{
				++m_pos;
			}
		}

		private char peek()
		{
			return m_pos < m_text.Length ? m_text[m_pos] : '\0';
		}

		private void expect(char _c)
		{
			if (peek() != _c)
			{
				throw fail("'" + _c + "' expected");
			}
			++m_pos;
		}

		private void expectWord(string _word)
		{
			if (string.CompareOrdinal(m_text, m_pos, _word, 0, _word.Length) != 0)
			{
				throw fail("'" + _word + "' expected");
			}
			m_pos += _word.Length;
		}

		private FormatException fail(string _what)
		{
			return new FormatException("JSON: " + _what + " at character " + m_pos);
		}
	}
}
