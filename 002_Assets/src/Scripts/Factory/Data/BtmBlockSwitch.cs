/*
 * Converts a switch block's icon identity, activation options, material and stick flags to a JSON
 * object holding only the values that differ from the prefab, and applies such an object back onto
 * an actor. save and load share key names, with OneShotActivation stored under "OneShot". load
 * assigns only the keys that are present and leaves everything else as it was, so the result is
 * correct only when it starts from an actor already holding the prefab's values.
 */
namespace Factory.Data
{

    using UnityEngine;

    using Boomlagoon.Json;

    public static class BtmBlockSwitch
    {
        /// <summary>
        /// Both arguments are read in every comparison, so neither can be null; an actor identical
        /// to its prefab gives an empty object.
        /// </summary>
        public static JsonObject save(global::BtmBlockSwitch _actor, global::BtmBlockSwitch _prefab)
        {
            var data = new JsonObject();

            if (_actor.SwitchID != _prefab.SwitchID)
            {
                data.Add("SwitchID", _actor.SwitchID);
            }

            if (_actor.HideSwitchIdIcon != _prefab.HideSwitchIdIcon)
            {
                data.Add("HideSwitchIdIcon", _actor.HideSwitchIdIcon);
            }

            if (_actor.ToggleActivation != _prefab.ToggleActivation)
            {
                data.Add("ToggleActivation", _actor.ToggleActivation);
            }

            if (_actor.AllowLinkFeedback != _prefab.AllowLinkFeedback)
            {
                data.Add("AllowLinkFeedback", _actor.AllowLinkFeedback);
            }

            // The JSON key is shorter than the field name, and load looks up the same "OneShot"
            // key.
            if (_actor.OneShotActivation != _prefab.OneShotActivation)
            {
                data.Add("OneShot", _actor.OneShotActivation);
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
        /// Each key is looked up on its own, so key order in the JSON is irrelevant and keys it
        /// does not know are ignored.
        /// </summary>
        public static void load(global::BtmBlockSwitch _actor, JsonObject _json)
        {
            JsonValue field;

            if (_json.TryGetValue("SwitchID", out field))
            {
                // SwitchID is read as an integer and cast to the nested icon enum without a range
                // check.
                _actor.SwitchID = (global::BtmBlockSwitch.SwitchIconID)(int)field;
            }

            if (_json.TryGetValue("HideSwitchIdIcon", out field))
            {
                _actor.HideSwitchIdIcon = (bool)field;
            }

            if (_json.TryGetValue("ToggleActivation", out field))
            {
                _actor.ToggleActivation = (bool)field;
            }

            if (_json.TryGetValue("AllowLinkFeedback", out field))
            {
                _actor.AllowLinkFeedback = (bool)field;
            }

            if (_json.TryGetValue("OneShot", out field))
            {
                _actor.OneShotActivation = (bool)field;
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
