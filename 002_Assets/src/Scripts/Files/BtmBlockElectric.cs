/*
 * Writes a global::BtmBlockElectric actor as a JsonObject of the fields that differ from a prefab,
 * and copies such an object back onto an actor. The four Connector flags, Material and the four
 * Stick flags are each written only when they differ. On load, each key that is present sets its
 * field and any other field is left as it was. For this reason the target should start from the
 * prefab's values.
 */
using Boomlagoon.Json;

namespace Factory.Data
{
    /// <summary>
    /// The name is shared with the actor type, so the parameters use global::.
    /// </summary>
    public static class BtmBlockElectric
    {
        public static JsonObject save(global::BtmBlockElectric _actor, global::BtmBlockElectric _prefab)
        {
            var json = new JsonObject();
            // Each flag stands alone, so an actor that differs from its prefab only in ConnectorN
            // gives an object with just that one key.
            if (_actor.ConnectorN != _prefab.ConnectorN) json.Add("ConnectorN", _actor.ConnectorN);
            if (_actor.ConnectorS != _prefab.ConnectorS) json.Add("ConnectorS", _actor.ConnectorS);
            if (_actor.ConnectorW != _prefab.ConnectorW) json.Add("ConnectorW", _actor.ConnectorW);
            if (_actor.ConnectorE != _prefab.ConnectorE) json.Add("ConnectorE", _actor.ConnectorE);
            if (_actor.Material != _prefab.Material) json.Add("Material", (System.Enum)_actor.Material);
            if (_actor.StickN != _prefab.StickN) json.Add("StickN", _actor.StickN);
            if (_actor.StickS != _prefab.StickS) json.Add("StickS", _actor.StickS);
            if (_actor.StickE != _prefab.StickE) json.Add("StickE", _actor.StickE);
            if (_actor.StickW != _prefab.StickW) json.Add("StickW", _actor.StickW);
            return json;
        }
        
        /// <summary>
        /// The keys are looked up with the same strings save writes. If a string differs on either
        /// side, that field silently stays at its current value.
        /// </summary>
        public static void load(global::BtmBlockElectric _actor, JsonObject _json)
        {
            JsonValue val;
            if (_json.TryGetValue("ConnectorN", out val)) _actor.ConnectorN = (bool)val;
            if (_json.TryGetValue("ConnectorS", out val)) _actor.ConnectorS = (bool)val;
            if (_json.TryGetValue("ConnectorW", out val)) _actor.ConnectorW = (bool)val;
            if (_json.TryGetValue("ConnectorE", out val)) _actor.ConnectorE = (bool)val;
            if (_json.TryGetValue("Material", out val)) _actor.Material = (eMaterial)(int)val;
            if (_json.TryGetValue("StickN", out val)) _actor.StickN = (bool)val;
            if (_json.TryGetValue("StickS", out val)) _actor.StickS = (bool)val;
            if (_json.TryGetValue("StickE", out val)) _actor.StickE = (bool)val;
            if (_json.TryGetValue("StickW", out val)) _actor.StickW = (bool)val;
        }
    }
}
