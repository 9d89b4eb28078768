using Boomlagoon.Json;
using UnityEngine;

namespace Factory.Data
{
    // A colour as a JSON object { "r", "g", "b", "a" }.
    public static class ColorJson
    {
        public static JsonObject toJson(this Color _color)
        {
            var data = new JsonObject();
            data.Add("r", (double)_color.r);
            data.Add("g", (double)_color.g);
            data.Add("b", (double)_color.b);
            data.Add("a", (double)_color.a);
            return data;
        }

        public static Color fromJson(JsonValue _value)
        {
            JsonObject json = _value.Object;
            return new Color(channel(json, "r"), channel(json, "g"), channel(json, "b"), channel(json, "a"));
        }

        // a missing channel is full
        private static float channel(JsonObject _json, string _key)
        {
            JsonValue value;
            return _json.TryGetValue(_key, out value) ? (float)(double)value : 1f;
        }
    }
}
