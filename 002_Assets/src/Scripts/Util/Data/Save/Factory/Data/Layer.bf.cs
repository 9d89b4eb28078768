/*
 * Converts a layer between its fields and a Boomlagoon JSON object. The implicit operators wrap
 * toJson and fromJson, so a Layer can be added to or cast from a JsonValue directly, which is how
 * Screen nests its layers.
 */
using System;
using UnityEngine;
using Boomlagoon.Json;


namespace Factory.Data
{
    [System.Serializable]
    [JsonFactoryAttribute]
    public class Layer
    {
        public BtmLayer.eBtmLayerType id; // 1
        public Item[] items; // 2

        /// <summary>
        /// "items" is written only when ArrayExtensions.IsNullOrEmpty returns false, and each item
        /// goes through Item's own JsonValue conversion.
        /// </summary>
        public Boomlagoon.Json.JsonObject toJson()
        {
            Boomlagoon.Json.JsonObject _layer = new Boomlagoon.Json.JsonObject();
            _layer.Add("id", (Enum)this.id); 
            if (!ArrayExtensions.IsNullOrEmpty(this.items)) 
            { 
                Boomlagoon.Json.JsonArray items_json = new Boomlagoon.Json.JsonArray(); 
                for (int _i = 0; _i < items.Length; _i++) 
                { 
                    items_json.Add(items[_i]); 
                } 
                _layer.Add("items", items_json); 
            } 
            return _layer;
        }

        /// <summary>
        /// A missing key leaves its field unchanged, and the enum id is read back as an int before
        /// the enum cast.
        /// </summary>
        public void fromJson(Boomlagoon.Json.JsonObject _json)
        {
			JsonValue _fromJsonSingleObject;
            if (_json.TryGetValue("id", out _fromJsonSingleObject)) { id = (BtmLayer.eBtmLayerType)((int)_fromJsonSingleObject); } 
            if (_json.TryGetValue("items", out _fromJsonSingleObject)) 
            { 
                JsonArray items_json = _fromJsonSingleObject.Array; 
                int items_n = items_json.Length; 
                items = new Item[items_n]; 
                for (int _i = 0; _i < items_n; _i++) 
                { 
                    items[_i] = (Item)items_json[_i]; 
                } 
            } 

        }

        public static implicit operator Boomlagoon.Json.JsonValue(Layer value)
        {
          return new Boomlagoon.Json.JsonValue(value.toJson());
        }

        public static implicit operator Layer(Boomlagoon.Json.JsonValue value)
        {
          Layer result = new Layer();
          result.fromJson(value.Object);
          return result;
        }


    }
}
