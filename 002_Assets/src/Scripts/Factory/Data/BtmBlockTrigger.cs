/*
 * Saves and restores a trigger block's event type, camera-shake settings, range size, material and
 * stick flags as a JSON delta against the prefab. save writes a key for each field whose actor
 * value differs, and load writes back each key it finds. Absent keys leave the actor's values
 * alone, so load should run on an actor initialised from the prefab.
 */
namespace Factory.Data
{

    using UnityEngine;

    using Boomlagoon.Json;

    public static class BtmBlockTrigger
    {
        public static JsonObject save(global::BtmBlockTrigger _actor, global::BtmBlockTrigger _prefab)
        {
            var data = new JsonObject();

            // Unlike most keys here, "eventType", "rangeWidth" and "rangeHeight" start in lower
            // case; load looks up the same spellings, so changing the case on one side alone would
            // stop those values from being found on load.
            if (_actor.EventType != _prefab.EventType)
            {
                data.Add("eventType", _actor.EventType);
            }

            if (_actor.CameraShakeX != _prefab.CameraShakeX)
            {
                data.Add("CameraShakeX", _actor.CameraShakeX);
            }

            if (_actor.CameraShakeY != _prefab.CameraShakeY)
            {
                data.Add("CameraShakeY", _actor.CameraShakeY);
            }

            // Example: if only CameraShakeTimeMs changes from the prefab's value to 500, the
            // result is {"CameraShakeTimeMs": 500}.
            if (_actor.CameraShakeTimeMs != _prefab.CameraShakeTimeMs)
            {
                data.Add("CameraShakeTimeMs", _actor.CameraShakeTimeMs);
            }

            if (_actor.RangeWidth != _prefab.RangeWidth)
            {
                data.Add("rangeWidth", _actor.RangeWidth);
            }

            if (_actor.RangeHeight != _prefab.RangeHeight)
            {
                data.Add("rangeHeight", _actor.RangeHeight);
            }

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
        /// The shake and range values are read back as plain integers, while EventType and Material
        /// are read as integers and cast to their enums without a range check.
        /// </summary>
        public static void load(global::BtmBlockTrigger _actor, JsonObject _json)
        {
            JsonValue field;

            // An empty object skips every branch and leaves the actor unchanged.
            if (_json.TryGetValue("eventType", out field))
            {
                _actor.EventType = (TriggerEventType)(int)field;
            }

            if (_json.TryGetValue("CameraShakeX", out field))
            {
                _actor.CameraShakeX = (int)field;
            }

            if (_json.TryGetValue("CameraShakeY", out field))
            {
                _actor.CameraShakeY = (int)field;
            }

            if (_json.TryGetValue("CameraShakeTimeMs", out field))
            {
                _actor.CameraShakeTimeMs = (int)field;
            }

            if (_json.TryGetValue("rangeWidth", out field))
            {
                _actor.RangeWidth = (int)field;
            }

            if (_json.TryGetValue("rangeHeight", out field))
            {
                _actor.RangeHeight = (int)field;
            }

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
