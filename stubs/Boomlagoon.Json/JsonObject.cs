// Stand-in for Boomlagoon's Boomlagoon.Json.JsonObject: a JSON object (named values, kept in the order added), read and written as JSON text.
using System.Collections.Generic;
using System.Text;

namespace Boomlagoon.Json
{
	public class JsonObject
	{
		private readonly List<string> m_keys = new List<string>();
		private readonly Dictionary<string, JsonValue> m_values = new Dictionary<string, JsonValue>();

		// Adding a name twice replaces its value.
		public void Add(string _key, JsonValue _value)
		{
			if (!m_values.ContainsKey(_key))
			{
				m_keys.Add(_key);
			}
			m_values[_key] = _value ?? new JsonValue();
		}

		public bool TryGetValue(string _key, out JsonValue _value)
		{
			return m_values.TryGetValue(_key, out _value);
		}

		// Reads a JSON text whose top value is an object; throws FormatException on bad text.
		public static JsonObject Parse(string _text)
		{
			return new JsonParser(_text).parseDocument();
		}

		public override string ToString()
		{
			return ToString(false);
		}

		public string ToString(bool _pretty)
		{
			var sb = new StringBuilder();
			write(sb, _pretty, 0);
			return sb.ToString();
		}

		internal void write(StringBuilder _sb, bool _pretty, int _indent)
		{
			if (m_keys.Count == 0)
			{
				_sb.Append("{}");
				return;
			}
			_sb.Append('{');
			for (int i = 0; i < m_keys.Count; ++i)
			{
				if (i > 0)
				{
					_sb.Append(',');
				}
				JsonValue.newLine(_sb, _pretty, _indent + 1);
				JsonValue.writeString(_sb, m_keys[i]);
				_sb.Append(_pretty ? ": " : ":");
				m_values[m_keys[i]].write(_sb, _pretty, _indent + 1);
			}
			JsonValue.newLine(_sb, _pretty, _indent);
			_sb.Append('}');
		}
	}
}
