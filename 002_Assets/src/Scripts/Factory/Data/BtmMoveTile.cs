/*
 * Produces the JSON delta between a move tile and its prefab for material and the four stick
 * flags, and applies such a delta back onto a tile.
 */
namespace Factory.Data
{

    using UnityEngine;

    using Boomlagoon.Json;

    public static class BtmMoveTile
    {
        /// <summary>
        /// A key is added only on a mismatch, so a tile equal to its prefab saves as an empty
        /// object.
        /// </summary>
        public static JsonObject save(global::BtmMoveTile _actor, global::BtmMoveTile _prefab)
        {
            var data = new JsonObject();

            if (_actor.Material != _prefab.Material)
            {
                data.Add("Material", _actor.Material);
            }

            if (_actor.StickN != _prefab.StickN)
            {
                data.Add("StickN", _actor.StickN);
            }

            if (_actor.StickS != _prefab.StickS)
            {
                data.Add("StickS", _actor.StickS);
            }

            if (_actor.StickE != _prefab.StickE)
            {
                data.Add("StickE", _actor.StickE);
            }

            if (_actor.StickW != _prefab.StickW)
            {
                data.Add("StickW", _actor.StickW);
            }

            return data;
        }

        /// <summary>
        /// Material comes back as an integer cast to eMaterial and each stick flag as a boolean;
        /// missing keys leave the tile's current values, so it should first hold the prefab's
        /// values.
        /// </summary>
        public static void load(global::BtmMoveTile _actor, JsonObject _json)
        {
            JsonValue field;

            if (_json.TryGetValue("Material", out field))
            {
                _actor.Material = (eMaterial)(int)field;
            }

            if (_json.TryGetValue("StickN", out field))
            {
                _actor.StickN = (bool)field;
            }

            if (_json.TryGetValue("StickS", out field))
            {
                _actor.StickS = (bool)field;
            }

            if (_json.TryGetValue("StickE", out field))
            {
                _actor.StickE = (bool)field;
            }

            if (_json.TryGetValue("StickW", out field))
            {
                _actor.StickW = (bool)field;
            }
        }
    }

}
