/*
 * Holds one screen's li and co values and its layers, converting them to and from a Boomlagoon
 * JSON object. Level calls the implicit operators to nest each screen, and this class nests each
 * Layer the same way.
 */
using System;
using UnityEngine;
using Boomlagoon.Json;


namespace Factory.Data
{
    [System.Serializable]
    [JsonFactoryAttribute]
    public class Screen
    {
        public int li; // 1
        public int co; // 2
        public Layer[] layers; // 3

        public Boomlagoon.Json.JsonObject toJson()
        {
            Boomlagoon.Json.JsonObject _screen = new Boomlagoon.Json.JsonObject();
            // The ints are stored as doubles and cast back to int on read.
            _screen.Add("li", (double)this.li); 
            _screen.Add("co", (double)this.co); 
            // The "layers" key is omitted when ArrayExtensions.IsNullOrEmpty returns true, and a
            // later read then leaves layers null.
            if (!ArrayExtensions.IsNullOrEmpty(this.layers)) 
            { 
                Boomlagoon.Json.JsonArray layers_json = new Boomlagoon.Json.JsonArray(); 
                for (int _i = 0; _i < layers.Length; _i++) 
                { 
                    layers_json.Add(layers[_i]); 
                } 
                _screen.Add("layers", layers_json); 
            } 
            return _screen;
        }

        public void fromJson(Boomlagoon.Json.JsonObject _json)
        {
			JsonValue _fromJsonSingleObject;
            if (_json.TryGetValue("li", out _fromJsonSingleObject)) { li = (int)_fromJsonSingleObject; } 
            if (_json.TryGetValue("co", out _fromJsonSingleObject)) { co = (int)_fromJsonSingleObject; } 
            if (_json.TryGetValue("layers", out _fromJsonSingleObject)) 
            { 
                JsonArray layers_json = _fromJsonSingleObject.Array; 
                int layers_n = layers_json.Length; 
                // The array is sized from the JSON, so reading replaces existing layers rather
                // than appending to them.
                layers = new Layer[layers_n]; 
                for (int _i = 0; _i < layers_n; _i++) 
                { 
                    layers[_i] = (Layer)layers_json[_i]; 
                } 
            } 

        }

        public static implicit operator Boomlagoon.Json.JsonValue(Screen value)
        {
          return new Boomlagoon.Json.JsonValue(value.toJson());
        }

        /// <summary>
        /// Each call yields a new Screen whose missing keys stay at their defaults.
        /// </summary>
        public static implicit operator Screen(Boomlagoon.Json.JsonValue value)
        {
          Screen result = new Screen();
          result.fromJson(value.Object);
          return result;
        }


    }
}
