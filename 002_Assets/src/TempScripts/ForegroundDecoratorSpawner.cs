/*
 * Writes a ForegroundDecoratorSpawner to JSON as a diff against its prefab, and reads such a diff
 * back onto an instance. save and load use the same seven key names. load applies only the keys it
 * finds, so an actor round-trips only when load runs on an instance that already holds the
 * prefab's values.
 */
using UnityEngine; // @SEE BtmLevelDataGenTool::Header
using Boomlagoon.Json;

namespace Factory.Data
{
    /// <summary>
    /// Utility class for converting an instance of `ForegroundDecoratorSpawner` to/from JSON.
    /// </summary>
    public static class ForegroundDecoratorSpawner
    {
        /// <summary>
        /// Compares each field to the prefab and adds a key only where the two differ, so an actor
        /// identical to its prefab yields an empty object. For example, if only Orientation was
        /// changed, the result holds a single "Orientation" entry.
        /// </summary>
        public static JsonObject save(global::ForegroundDecoratorSpawner _actor,
                                      global::ForegroundDecoratorSpawner _prefab)
        {
            var json = new JsonObject();

            if (_actor.ItemID != _prefab.ItemID) {
                json.Add("ItemID", _actor.ItemID);
            }

            if (_actor.Orientation != _prefab.Orientation) {
                json.Add("Orientation", _actor.Orientation);
            }

            if (_actor.Material != _prefab.Material) {
                json.Add("Material", _actor.Material);
            }

            if (_actor.StickN != _prefab.StickN) {
                json.Add("StickN", _actor.StickN);
            }

            if (_actor.StickS != _prefab.StickS) {
                json.Add("StickS", _actor.StickS);
            }

            if (_actor.StickE != _prefab.StickE) {
                json.Add("StickE", _actor.StickE);
            }

            if (_actor.StickW != _prefab.StickW) {
                json.Add("StickW", _actor.StickW);
            }

            return json;
        }

        public static void load(global::ForegroundDecoratorSpawner _actor,
                                JsonObject _json)
        {
            // Shared out slot for every TryGetValue below. Each branch reads it right after its
            // own lookup succeeds.
            JsonValue value;

            if (_json.TryGetValue("ItemID", out value)) {
                _actor.ItemID = (int)value;
            }

            if (_json.TryGetValue("Orientation", out value)) {
                // The value is read as an int and cast to eDirection. C# does not check that the
                // int names a defined member.
                _actor.Orientation = (eDirection)(int)value;
            }

            if (_json.TryGetValue("Material", out value)) {
                _actor.Material = (eMaterial)(int)value;
            }

            if (_json.TryGetValue("StickN", out value)) {
                _actor.StickN = (bool)value;
            }

            if (_json.TryGetValue("StickS", out value)) {
                _actor.StickS = (bool)value;
            }

            if (_json.TryGetValue("StickE", out value)) {
                _actor.StickE = (bool)value;
            }

            if (_json.TryGetValue("StickW", out value)) {
                _actor.StickW = (bool)value;
            }
        }
    }
}
