/*
 * Saves and restores a battery block's charge settings, toggle frequency, four connector flags,
 * material and four stick flags as a JSON delta against a prefab. save writes a key only for a
 * field that differs from the prefab's. load assigns only the fields whose keys it finds, so
 * untouched fields keep the target's current values. Both methods must use identical key strings,
 * because a key written under one spelling and read under another is simply ignored.
 */
using System;
using Boomlagoon.Json;

namespace Factory.Data
{
    public static class BtmBlockBattery
    {
        /// <summary>
        /// Compares twelve fields with the prefab and writes each one that differs. ToggleFreq is
        /// compared with exact float inequality, so even a tiny difference is stored. The
        /// StartsCharged property is written under the key "StartCharged", and load reads that same
        /// spelling.
        /// </summary>
        public static JsonObject save(global::BtmBlockBattery _actor, global::BtmBlockBattery _prefab)
        {
            JsonObject _obj = new JsonObject();

            // StartsCharged
            if(_actor.StartsCharged != _prefab.StartsCharged)
                _obj.Add("StartCharged", (JsonValue)_actor.StartsCharged);
            
            // CanBeUncharged
            if(_actor.CanBeUncharged != _prefab.CanBeUncharged)
                _obj.Add("CanBeUncharged", (JsonValue)_actor.CanBeUncharged);
            
            // ToggleFreq
            if(_actor.ToggleFreq != _prefab.ToggleFreq)
                _obj.Add("ToggleFreq", (JsonValue)_actor.ToggleFreq);
            
            // ConnectorN
            if(_actor.ConnectorN != _prefab.ConnectorN)
                _obj.Add("ConnectorN", (JsonValue)_actor.ConnectorN);
            
            // ConnectorS
            if(_actor.ConnectorS != _prefab.ConnectorS)
                _obj.Add("ConnectorS", (JsonValue)_actor.ConnectorS);
            
            // ConnectorW
            if(_actor.ConnectorW != _prefab.ConnectorW)
                _obj.Add("ConnectorW", (JsonValue)_actor.ConnectorW);
            
            // ConnectorE
            if(_actor.ConnectorE != _prefab.ConnectorE)
                _obj.Add("ConnectorE", (JsonValue)_actor.ConnectorE);
            
            // Material
            if(_actor.Material != _prefab.Material)
                _obj.Add("Material", (JsonValue)(Enum)_actor.Material);
            
            // StickN
            if(_actor.StickN != _prefab.StickN)
                _obj.Add("StickN", (JsonValue)_actor.StickN);
            
            // StickS
            if(_actor.StickS != _prefab.StickS)
                _obj.Add("StickS", (JsonValue)_actor.StickS);
            
            // StickE
            if(_actor.StickE != _prefab.StickE)
                _obj.Add("StickE", (JsonValue)_actor.StickE);
            
            // StickW
            if(_actor.StickW != _prefab.StickW)
                _obj.Add("StickW", (JsonValue)_actor.StickW);

            
            // A battery equal to its prefab in every compared field returns an empty object, not
            // null.
            return _obj;
        }

        /// <summary>
        /// Each present key overwrites one field. Connector and Stick flags and the two charge
        /// flags are cast to bool, ToggleFreq to float, and Material is read as an int and cast to
        /// eMaterial. Missing keys leave their fields unchanged, so an empty object changes
        /// nothing.
        /// </summary>
        public static void load(global::BtmBlockBattery _actor, JsonObject _json)
        {
            JsonValue val;

            // StartsCharged
            if(_json.TryGetValue("StartCharged", out val))
                _actor.StartsCharged = (bool)val;

            // CanBeUncharged
            if(_json.TryGetValue("CanBeUncharged", out val))
                _actor.CanBeUncharged = (bool)val;

            // ToggleFreq
            if(_json.TryGetValue("ToggleFreq", out val))
                _actor.ToggleFreq = (float)val;

            // ConnectorN
            if(_json.TryGetValue("ConnectorN", out val))
                _actor.ConnectorN = (bool)val;

            // ConnectorS
            if(_json.TryGetValue("ConnectorS", out val))
                _actor.ConnectorS = (bool)val;

            // ConnectorW
            if(_json.TryGetValue("ConnectorW", out val))
                _actor.ConnectorW = (bool)val;

            // ConnectorE
            if(_json.TryGetValue("ConnectorE", out val))
                _actor.ConnectorE = (bool)val;

            // Material
            if(_json.TryGetValue("Material", out val))
                _actor.Material = (eMaterial)(int)val;

            // StickN
            if(_json.TryGetValue("StickN", out val))
                _actor.StickN = (bool)val;

            // StickS
            if(_json.TryGetValue("StickS", out val))
                _actor.StickS = (bool)val;

            // StickE
            if(_json.TryGetValue("StickE", out val))
                _actor.StickE = (bool)val;

            // StickW
            if(_json.TryGetValue("StickW", out val))
                _actor.StickW = (bool)val;
        }
    }
}
