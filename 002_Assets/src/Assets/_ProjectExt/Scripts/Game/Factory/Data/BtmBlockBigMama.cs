/*
 * Records a large block's material and four stick flags as JSON containing only the values that
 * differ from a prefab, and restores them from such JSON. Fields equal to the prefab are never
 * written. Keys missing on load leave the block's existing values in place. The restored block
 * therefore matches the saved one only when it starts from the prefab's values.
 */
using System;
using Boomlagoon.Json;

namespace Factory.Data
{
    public static class BtmBlockBigMama
    {
        public static JsonObject save(global::BtmBlockBigMama _actor, global::BtmBlockBigMama _prefab)
        {
            JsonObject _obj = new JsonObject();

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

            
            return _obj;
        }

        /// <summary>
        /// Material is read as an int and cast back to eMaterial, and each Stick key is cast to
        /// bool. An empty object leaves the block as it was.
        /// </summary>
        public static void load(global::BtmBlockBigMama _actor, JsonObject _json)
        {
            JsonValue val;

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
