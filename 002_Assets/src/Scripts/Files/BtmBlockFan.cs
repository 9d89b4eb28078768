/*
 * Converts a global::BtmBlockFan actor to and from a JsonObject listing only the fields that
 * differ from a prefab. save checks each switch, tick, direction, start, material and stick field
 * against the prefab and adds a key only when it differs. load assigns the fields whose keys exist
 * and leaves the rest alone. A saved object is therefore only complete once it is applied on top
 * of the prefab's values.
 */
using Boomlagoon.Json;

namespace Factory.Data
{
    /// <summary>
    /// The name is shared with the actor type, so the parameters use global::.
    /// </summary>
    public static class BtmBlockFan
    {
        public static JsonObject save(global::BtmBlockFan _actor, global::BtmBlockFan _prefab)
        {
            var json = new JsonObject();
            if (_actor.SwitchID != _prefab.SwitchID) json.Add("SwitchID", (System.Enum)_actor.SwitchID);
            if (_actor.HideSwitchIdIcon != _prefab.HideSwitchIdIcon) json.Add("HideSwitchIdIcon", _actor.HideSwitchIdIcon);
            // Integers are stored as doubles. A SwitchCount of 4 becomes 4.0 here and returns as 4
            // through the int cast in load.
            if (_actor.TickChannel != _prefab.TickChannel) json.Add("TickChannel", (double)_actor.TickChannel);
            if (_actor.Tick1 != _prefab.Tick1) json.Add("Tick1", _actor.Tick1);
            if (_actor.Tick2 != _prefab.Tick2) json.Add("Tick2", _actor.Tick2);
            if (_actor.Tick3 != _prefab.Tick3) json.Add("Tick3", _actor.Tick3);
            if (_actor.Tick4 != _prefab.Tick4) json.Add("Tick4", _actor.Tick4);
            if (_actor.SwitchCount != _prefab.SwitchCount) json.Add("SwitchCount", (double)_actor.SwitchCount);
            // Direction, SwitchID and Material are added as System.Enum and read back in load as
            // ints cast to their enum types.
            if (_actor.Direction != _prefab.Direction) json.Add("Direction", (System.Enum)_actor.Direction);
            if (_actor.StartClosed != _prefab.StartClosed) json.Add("StartClosed", _actor.StartClosed);
            if (_actor.Material != _prefab.Material) json.Add("Material", (System.Enum)_actor.Material);
            if (_actor.StickN != _prefab.StickN) json.Add("StickN", _actor.StickN);
            if (_actor.StickS != _prefab.StickS) json.Add("StickS", _actor.StickS);
            if (_actor.StickE != _prefab.StickE) json.Add("StickE", _actor.StickE);
            if (_actor.StickW != _prefab.StickW) json.Add("StickW", _actor.StickW);
            return json;
        }
        
        /// <summary>
        /// Each key present overwrites one field, and any field whose key is missing stays as it
        /// was before the call.
        /// </summary>
        public static void load(global::BtmBlockFan _actor, JsonObject _json)
        {
            JsonValue val;
            // The enum comes from global::BtmBlockSwitch, so the stored numbers depend on that
            // enum's numbering.
            if (_json.TryGetValue("SwitchID", out val)) _actor.SwitchID = (global::BtmBlockSwitch.SwitchIconID)(int)val;
            if (_json.TryGetValue("HideSwitchIdIcon", out val)) _actor.HideSwitchIdIcon = (bool)val;
            if (_json.TryGetValue("TickChannel", out val)) _actor.TickChannel = (int)val;
            if (_json.TryGetValue("Tick1", out val)) _actor.Tick1 = (bool)val;
            if (_json.TryGetValue("Tick2", out val)) _actor.Tick2 = (bool)val;
            if (_json.TryGetValue("Tick3", out val)) _actor.Tick3 = (bool)val;
            if (_json.TryGetValue("Tick4", out val)) _actor.Tick4 = (bool)val;
            if (_json.TryGetValue("SwitchCount", out val)) _actor.SwitchCount = (int)val;
            if (_json.TryGetValue("Direction", out val)) _actor.Direction = (eDirection)(int)val;
            if (_json.TryGetValue("StartClosed", out val)) _actor.StartClosed = (bool)val;
            if (_json.TryGetValue("Material", out val)) _actor.Material = (eMaterial)(int)val;
            if (_json.TryGetValue("StickN", out val)) _actor.StickN = (bool)val;
            if (_json.TryGetValue("StickS", out val)) _actor.StickS = (bool)val;
            if (_json.TryGetValue("StickE", out val)) _actor.StickE = (bool)val;
            if (_json.TryGetValue("StickW", out val)) _actor.StickW = (bool)val;
        }
    }
}
