// Stand-in for Boomlagoon's Boomlagoon.Json.JsonValue: one JSON value (string, number, object, array, boolean or null).
using System;
using System.Globalization;
using System.Text;

namespace Boomlagoon.Json
{
	public class JsonValue
	{
		private string m_str;
		private double m_number;
		private bool m_boolean;
		private JsonObject m_object;
		private JsonArray m_array;

		public JsonValueType Type { get; private set; }

		public JsonObject Object
		{
			get { return Type == JsonValueType.Object ? m_object : null; }
		}

		public JsonArray Array
		{
			get { return Type == JsonValueType.Array ? m_array : null; }
		}

		internal JsonValue()
		{
			Type = JsonValueType.Null;
		}

		public JsonValue(string _str)
		{
			m_str = _str;
			Type = _str == null ? JsonValueType.Null : JsonValueType.String;
		}

		public JsonValue(double _number)
		{
			m_number = _number;
			Type = JsonValueType.Number;
		}

		public JsonValue(bool _boolean)
		{
			m_boolean = _boolean;
			Type = JsonValueType.Boolean;
		}

		public JsonValue(JsonObject _object)
		{
			m_object = _object;
			Type = _object == null ? JsonValueType.Null : JsonValueType.Object;
		}

		public JsonValue(JsonArray _array)
		{
			m_array = _array;
			Type = _array == null ? JsonValueType.Null : JsonValueType.Array;
		}

		// An enum is kept as its number.
		public JsonValue(Enum _enum)
		{
			m_number = Convert.ToDouble(_enum, CultureInfo.InvariantCulture);
			Type = JsonValueType.Number;
		}

		public JsonValue(JsonValue _other)
		{
			Type = _other.Type;
			m_str = _other.m_str;
			m_number = _other.m_number;
			m_boolean = _other.m_boolean;
			m_object = _other.m_object;
			m_array = _other.m_array;
		}

		public static implicit operator JsonValue(string _str) { return new JsonValue(_str); }
		public static implicit operator JsonValue(double _number) { return new JsonValue(_number); }
		public static implicit operator JsonValue(bool _boolean) { return new JsonValue(_boolean); }
		public static implicit operator JsonValue(JsonObject _object) { return new JsonValue(_object); }
		public static implicit operator JsonValue(JsonArray _array) { return new JsonValue(_array); }
		public static implicit operator JsonValue(Enum _enum) { return new JsonValue(_enum); }

		public static explicit operator string(JsonValue _value)
		{
			if (_value == null || _value.Type == JsonValueType.Null)
			{
				return null;
			}
			return _value.Type == JsonValueType.String ? _value.m_str : _value.ToString();
		}

		public static implicit operator double(JsonValue _value)
		{
			return _value.expect(JsonValueType.Number).m_number;
		}

		public static implicit operator bool(JsonValue _value)
		{
			return _value.expect(JsonValueType.Boolean).m_boolean;
		}

		// a colour is an object of its channels; a missing channel is full
		public static implicit operator JsonValue(UnityEngine.Color _color)
		{
			JsonObject json = new JsonObject();
			json.Add("r", _color.r);
			json.Add("g", _color.g);
			json.Add("b", _color.b);
			json.Add("a", _color.a);
			return json;
		}

		public static explicit operator UnityEngine.Color(JsonValue _value)
		{
			JsonObject json = _value.expect(JsonValueType.Object).m_object;
			float channel(string _key) => json.TryGetValue(_key, out JsonValue value) ? (float)(double)value : 1f;
			return new UnityEngine.Color(channel("r"), channel("g"), channel("b"), channel("a"));
		}

		public static explicit operator JsonObject(JsonValue _value)
		{
			return _value == null ? null : _value.Object;
		}

		public static explicit operator JsonArray(JsonValue _value)
		{
			return _value == null ? null : _value.Array;
		}

		private JsonValue expect(JsonValueType _type)
		{
			if (Type != _type)
			{
				throw new InvalidCastException("JSON value is " + Type + ", not " + _type);
			}
			return this;
		}

		public override string ToString()
		{
			var sb = new StringBuilder();
			write(sb, false, 0);
			return sb.ToString();
		}

		internal void write(StringBuilder _sb, bool _pretty, int _indent)
		{
			switch (Type)
			{
				case JsonValueType.String: writeString(_sb, m_str); break;
				case JsonValueType.Number: writeNumber(_sb, m_number); break;
				case JsonValueType.Boolean: _sb.Append(m_boolean ? "true" : "false"); break;
				case JsonValueType.Object: m_object.write(_sb, _pretty, _indent); break;
				case JsonValueType.Array: m_array.write(_sb, _pretty, _indent); break;
				default: _sb.Append("null"); break;
			}
		}

		private static void writeNumber(StringBuilder _sb, double _number)
		{
			// JSON has no NaN or infinity
			if (double.IsNaN(_number) || double.IsInfinity(_number))
			{
				_sb.Append('0');
			}
			else if (_number == Math.Floor(_number) && Math.Abs(_number) < 1e15)
			{
				_sb.Append(((long)_number).ToString(CultureInfo.InvariantCulture));
			}
			else
			{
				_sb.Append(_number.ToString("R", CultureInfo.InvariantCulture));
			}
		}

		internal static void writeString(StringBuilder _sb, string _str)
		{
			_sb.Append('"');
			foreach (char c in _str)
			{
				switch (c)
				{
					case '"': _sb.Append("\\\""); break;
					case '\\': _sb.Append("\\\\"); break;
					case '\n': _sb.Append("\\n"); break;
					case '\r': _sb.Append("\\r"); break;
					case '\t': _sb.Append("\\t"); break;
					case '\b': _sb.Append("\\b"); break;
					case '\f': _sb.Append("\\f"); break;
					default:
						if (c < ' ')
						{
							_sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
						}
						else
						{
							_sb.Append(c);
						}
						break;
				}
			}
			_sb.Append('"');
		}

		internal static void newLine(StringBuilder _sb, bool _pretty, int _indent)
		{
			if (_pretty)
			{
				_sb.Append('\n').Append('\t', _indent);
			}
		}
	}
}
