/*
 * Converts a proximity-switch block to and from a JSON object that holds only the settings where
 * it differs from a reference prefab. save compares the placed actor with the prefab field by
 * field and writes a key only when the values differ, so an unchanged block yields an empty
 * object. load reads back each key that is present and assigns it onto an actor, leaving any field
 * whose key is absent untouched. A faithful round trip therefore needs load to start from an actor
 * that already holds the same prefab's values, and both methods must agree on every key name.
 */
namespace Factory.Data
{

    using UnityEngine;

    using Boomlagoon.Json;

    public static class BtmBlockProximitySwitch
    {
        /// <summary>
        /// Builds a new object on each call, and both arguments are read in every comparison, so
        /// neither may be null. Example: if only ActivableE differs (actor true, prefab false), the
        /// result is {"E": true}.
        /// </summary>
        public static JsonObject save(global::BtmBlockProximitySwitch _actor, global::BtmBlockProximitySwitch _prefab)
        {
            var data = new JsonObject();

            // The four activable flags are stored under the one-letter keys N, S, E and W rather
            // than their field names; load looks up the same short keys, so a change here must be
            // mirrored there.
            if (_actor.ActivableN != _prefab.ActivableN)
            {
                data.Add("N", _actor.ActivableN);
            }

            if (_actor.ActivableS != _prefab.ActivableS)
            {
                data.Add("S", _actor.ActivableS);
            }

            if (_actor.ActivableE != _prefab.ActivableE)
            {
                data.Add("E", _actor.ActivableE);
            }

            if (_actor.ActivableW != _prefab.ActivableW)
            {
                data.Add("W", _actor.ActivableW);
            }

            if (_actor.ToggleActivationSenseN != _prefab.ToggleActivationSenseN)
            {
                data.Add("ToggleActivationSenseN", _actor.ToggleActivationSenseN);
            }

            if (_actor.ToggleActivationSenseS != _prefab.ToggleActivationSenseS)
            {
                data.Add("ToggleActivationSenseS", _actor.ToggleActivationSenseS);
            }

            if (_actor.ToggleActivationSenseE != _prefab.ToggleActivationSenseE)
            {
                data.Add("ToggleActivationSenseE", _actor.ToggleActivationSenseE);
            }

            if (_actor.ToggleActivationSenseW != _prefab.ToggleActivationSenseW)
            {
                data.Add("ToggleActivationSenseW", _actor.ToggleActivationSenseW);
            }

            // Activator and SwitchID are enums; load reads them back as integers and casts, so
            // their stored value must stay numeric.
            if (_actor.Activator != _prefab.Activator)
            {
                data.Add("Activator", _actor.Activator);
            }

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

            // The key is "OneShot", not the field name OneShotActivation, matching the lookup in
            // load.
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
        /// Applies only the keys found in _json, so an empty object changes nothing and a key
        /// spelled differently from save's is silently ignored. Each key is looked up on its own,
        /// so the order of keys in the JSON does not matter.
        /// </summary>
        public static void load(global::BtmBlockProximitySwitch _actor, JsonObject _json)
        {
            // One holder is shared by every lookup; each branch reads it only after its own
            // TryGetValue succeeds, so a value left over from an earlier key is never assigned.
            JsonValue field;

            if (_json.TryGetValue("N", out field))
            {
                _actor.ActivableN = (bool)field;
            }

            if (_json.TryGetValue("S", out field))
            {
                _actor.ActivableS = (bool)field;
            }

            if (_json.TryGetValue("E", out field))
            {
                _actor.ActivableE = (bool)field;
            }

            if (_json.TryGetValue("W", out field))
            {
                _actor.ActivableW = (bool)field;
            }

            if (_json.TryGetValue("ToggleActivationSenseN", out field))
            {
                _actor.ToggleActivationSenseN = (bool)field;
            }

            if (_json.TryGetValue("ToggleActivationSenseS", out field))
            {
                _actor.ToggleActivationSenseS = (bool)field;
            }

            if (_json.TryGetValue("ToggleActivationSenseE", out field))
            {
                _actor.ToggleActivationSenseE = (bool)field;
            }

            if (_json.TryGetValue("ToggleActivationSenseW", out field))
            {
                _actor.ToggleActivationSenseW = (bool)field;
            }

            if (_json.TryGetValue("Activator", out field))
            {
                // Enum values go through an int cast first; a C# cast to an enum does not check
                // the range, so an integer with no named member is still assigned.
                _actor.Activator = (BtmBlockPalette.PaletteSlot)(int)field;
            }

            if (_json.TryGetValue("SwitchID", out field))
            {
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
