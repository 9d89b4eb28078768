/*
 * Converts a global::BtmBlockDoorItem actor to and from a JsonObject holding only the fields that
 * differ from a prefab: Material and the four Stick flags. save skips every field equal to the
 * prefab's, and load sets only the fields whose keys are present.
 */
using Boomlagoon.Json;

namespace Factory.Data
{
    public static class BtmBlockDoorItem
    {
        public static JsonObject save(global::BtmBlockDoorItem _actor, global::BtmBlockDoorItem _prefab)
        {
            var json = new JsonObject();
            if (_actor.Material != _prefab.Material) json.Add("Material", (System.Enum)_actor.Material);
            if (_actor.StickN != _prefab.StickN) json.Add("StickN", _actor.StickN);
            if (_actor.StickS != _prefab.StickS) json.Add("StickS", _actor.StickS);
            if (_actor.StickE != _prefab.StickE) json.Add("StickE", _actor.StickE);
            if (_actor.StickW != _prefab.StickW) json.Add("StickW", _actor.StickW);
            return json;
        }
        
        /// <summary>
        /// Material is read back through an int cast to eMaterial. A missing key leaves the field
        /// unchanged.
        /// </summary>
        public static void load(global::BtmBlockDoorItem _actor, JsonObject _json)
        {
            JsonValue val;
            if (_json.TryGetValue("Material", out val)) _actor.Material = (eMaterial)(int)val;
            if (_json.TryGetValue("StickN", out val)) _actor.StickN = (bool)val;
            if (_json.TryGetValue("StickS", out val)) _actor.StickS = (bool)val;
            if (_json.TryGetValue("StickE", out val)) _actor.StickE = (bool)val;
            if (_json.TryGetValue("StickW", out val)) _actor.StickW = (bool)val;
        }
    }
}
