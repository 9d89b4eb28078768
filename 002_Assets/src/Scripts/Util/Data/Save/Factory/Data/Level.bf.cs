/*
 * Serializes a whole level to and from a Boomlagoon JSON object. toJson writes every scalar field
 * under its own name, storing ints as doubles and enums through an Enum cast, then nests the
 * screens array, where each Screen converts itself and in turn its layers. fromJson reverses this
 * key by key. The implicit operators let a Level be placed in or cast from a JsonValue, so the
 * tree of Level, Screen, Layer and Item is written and read by one recursive chain of conversions.
 */
using System;
using UnityEngine;
using Boomlagoon.Json;


namespace Factory.Data
{
    [System.Serializable]
    [JsonFactoryAttribute]
    public class Level
    {
        public ulong workshopId; // 1
        public string title; // 2
        public string description; // 3
        public LevelGoal goal; // 4
        public int customBackgroundMusicID; // 5
        public int screenw; // 6
        public int screenh; // 7
        public int voidw; // 8
        public int voidh; // 9
        public BtmBlockPalette.PaletteSlot groundSkin; // 10
        public int subGroundSkin; // 11
        public int editScrLi; // 12
        public int editScrCo; // 13
        public int inventorySize; // 14
        /// <summary>
        /// Defaults to -1. Because fromJson assigns only the keys it finds, a level read from JSON
        /// without "movePar" keeps -1 rather than 0.
        /// </summary>
        public int movePar = -1; // 15
        public int version; // 16
        public Screen[] screens; // 17

        public Boomlagoon.Json.JsonObject toJson()
        {
            Boomlagoon.Json.JsonObject _level = new Boomlagoon.Json.JsonObject();
            _level.Add("workshopId", this.workshopId); 
            _level.Add("title", (string)this.title); 
            _level.Add("description", (string)this.description); 
            // Enums are written through the Enum conversion and read back by casting the value to
            // int, so the stored form has to convert to int when goal and groundSkin are read.
            _level.Add("goal", (Enum)this.goal); 
            _level.Add("customBackgroundMusicID", (double)this.customBackgroundMusicID); 
            _level.Add("screenw", (double)this.screenw); 
            _level.Add("screenh", (double)this.screenh); 
            _level.Add("voidw", (double)this.voidw); 
            _level.Add("voidh", (double)this.voidh); 
            _level.Add("groundSkin", (Enum)this.groundSkin); 
            _level.Add("subGroundSkin", (double)this.subGroundSkin); 
            _level.Add("editScrLi", (double)this.editScrLi); 
            _level.Add("editScrCo", (double)this.editScrCo); 
            _level.Add("inventorySize", (double)this.inventorySize); 
            _level.Add("movePar", (double)this.movePar); 
            _level.Add("version", (double)this.version); 
            // No "screens" key is written when ArrayExtensions.IsNullOrEmpty returns true. Reading
            // such JSON leaves screens null on a freshly built level, so an empty array comes back
            // as null.
            if (!ArrayExtensions.IsNullOrEmpty(this.screens)) 
            { 
                Boomlagoon.Json.JsonArray screens_json = new Boomlagoon.Json.JsonArray(); 
                for (int _i = 0; _i < screens.Length; _i++) 
                { 
                    screens_json.Add(screens[_i]); 
                } 
                _level.Add("screens", screens_json); 
            } 
            return _level;
        }

        /// <summary>
        /// Assigns only the keys present and never clears the others, so calling it on an existing
        /// level merges the JSON over the current values instead of replacing them.
        /// </summary>
        public void fromJson(Boomlagoon.Json.JsonObject _json)
        {
			JsonValue _fromJsonSingleObject;
            if (_json.TryGetValue("workshopId", out _fromJsonSingleObject)) { workshopId = (ulong)_fromJsonSingleObject; } 
            if (_json.TryGetValue("title", out _fromJsonSingleObject)) { title = (string)_fromJsonSingleObject; } 
            if (_json.TryGetValue("description", out _fromJsonSingleObject)) { description = (string)_fromJsonSingleObject; } 
            if (_json.TryGetValue("goal", out _fromJsonSingleObject)) { goal = (LevelGoal)((int)_fromJsonSingleObject); } 
            if (_json.TryGetValue("customBackgroundMusicID", out _fromJsonSingleObject)) { customBackgroundMusicID = (int)_fromJsonSingleObject; } 
            if (_json.TryGetValue("screenw", out _fromJsonSingleObject)) { screenw = (int)_fromJsonSingleObject; } 
            if (_json.TryGetValue("screenh", out _fromJsonSingleObject)) { screenh = (int)_fromJsonSingleObject; } 
            if (_json.TryGetValue("voidw", out _fromJsonSingleObject)) { voidw = (int)_fromJsonSingleObject; } 
            if (_json.TryGetValue("voidh", out _fromJsonSingleObject)) { voidh = (int)_fromJsonSingleObject; } 
            if (_json.TryGetValue("groundSkin", out _fromJsonSingleObject)) { groundSkin = (BtmBlockPalette.PaletteSlot)((int)_fromJsonSingleObject); } 
            if (_json.TryGetValue("subGroundSkin", out _fromJsonSingleObject)) { subGroundSkin = (int)_fromJsonSingleObject; } 
            if (_json.TryGetValue("editScrLi", out _fromJsonSingleObject)) { editScrLi = (int)_fromJsonSingleObject; } 
            if (_json.TryGetValue("editScrCo", out _fromJsonSingleObject)) { editScrCo = (int)_fromJsonSingleObject; } 
            if (_json.TryGetValue("inventorySize", out _fromJsonSingleObject)) { inventorySize = (int)_fromJsonSingleObject; } 
            if (_json.TryGetValue("movePar", out _fromJsonSingleObject)) { movePar = (int)_fromJsonSingleObject; } 
            if (_json.TryGetValue("version", out _fromJsonSingleObject)) { version = (int)_fromJsonSingleObject; } 
            if (_json.TryGetValue("screens", out _fromJsonSingleObject)) 
            { 
                JsonArray screens_json = _fromJsonSingleObject.Array; 
                int screens_n = screens_json.Length; 
                // A new array sized to the JSON array replaces any previous screens. Each element
                // is built through Screen's implicit operator, which creates a fresh Screen per
                // entry.
                screens = new Screen[screens_n]; 
                for (int _i = 0; _i < screens_n; _i++) 
                { 
                    screens[_i] = (Screen)screens_json[_i]; 
                } 
            } 

        }

        public static implicit operator Boomlagoon.Json.JsonValue(Level value)
        {
          return new Boomlagoon.Json.JsonValue(value.toJson());
        }

        /// <summary>
        /// Starts from new Level(), so any field missing from value.Object takes its initializer,
        /// for example movePar -1, workshopId 0 and title null.
        /// </summary>
        public static implicit operator Level(Boomlagoon.Json.JsonValue value)
        {
          Level result = new Level();
          result.fromJson(value.Object);
          return result;
        }


    }
}
