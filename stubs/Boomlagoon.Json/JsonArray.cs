// Stand-in for Boomlagoon's Boomlagoon.Json.JsonArray: an ordered list of JSON values.
using System.Collections.Generic;
using System.Text;

namespace Boomlagoon.Json
{
	public class JsonArray
	{
		private readonly List<JsonValue> m_values = new List<JsonValue>();

		public int Length
		{
			get { return m_values.Count; }
		}

		public JsonValue this[int _index]
		{
			get { return m_values[_index]; }
		}

		public void Add(JsonValue _value)
		{
			m_values.Add(_value ?? new JsonValue());
		}

		internal void write(StringBuilder _sb, bool _pretty, int _indent)
		{
			if (m_values.Count == 0)
			{
				_sb.Append("[]");
				return;
			}
			_sb.Append('[');
			for (int i = 0; i < m_values.Count; ++i)
			{
				if (i > 0)
				{
					_sb.Append(',');
				}
				JsonValue.newLine(_sb, _pretty, _indent + 1);
				m_values[i].write(_sb, _pretty, _indent + 1);
			}
			JsonValue.newLine(_sb, _pretty, _indent);
			_sb.Append(']');
		}
	}
}
