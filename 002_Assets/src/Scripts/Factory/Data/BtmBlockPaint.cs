/*
 * Stores a paint block's main color, material and four stick flags as a JSON delta from its
 * prefab, and restores them. save adds only the fields that differ. load assigns only the keys
 * present. The color field is saved under a key that reverses its field name, so both methods must
 * keep that exact string.
 */
using Boomlagoon.Json;
using UnityEngine;

namespace Factory.Data
{
    public static class BtmBlockPaint
    {
        public static JsonObject save( global::BtmBlockPaint _actor, global::BtmBlockPaint _prefab )
        {
            JsonObject data = new JsonObject();

            // The color is compared with Color's != operator against the prefab, and written only
            // when that reports a difference.
            if ( _actor.MainColor != _prefab.MainColor )
                data.Add("ColorMain", _actor.MainColor );

            if ( _actor.Material != _prefab.Material )
                data.Add("Material", _actor.Material );
            if ( _actor.StickN != _prefab.StickN )
                data.Add("StickN", _actor.StickN );
            if ( _actor.StickS != _prefab.StickS )
                data.Add("StickS", _actor.StickS );
            if ( _actor.StickE != _prefab.StickE )
                data.Add("StickE", _actor.StickE );
            if ( _actor.StickW != _prefab.StickW )
                data.Add("StickW", _actor.StickW );
            return data;
        }

        public static void load( global::BtmBlockPaint _actor, JsonObject _json )
        {
            JsonValue jValue;
            // "ColorMain" must match the save key. The JsonValue is cast directly to Color.
            if ( _json.TryGetValue("ColorMain", out jValue) )
                _actor.MainColor = (Color)jValue;

            // Material is restored from an int cast. Out-of-range values are still assigned.
            if ( _json.TryGetValue("Material", out jValue) )
                _actor.Material = (eMaterial)(int)jValue;
            if ( _json.TryGetValue("StickN", out jValue) )
                _actor.StickN = (bool)jValue;
            if ( _json.TryGetValue("StickS", out jValue) )
                _actor.StickS = (bool)jValue;
            if ( _json.TryGetValue("StickE", out jValue) )
                _actor.StickE = (bool)jValue;
            // A missing flag key leaves that side's flag at the actor's current value.
            if ( _json.TryGetValue("StickW", out jValue) )
                _actor.StickW = (bool)jValue;
        }
    }
}
