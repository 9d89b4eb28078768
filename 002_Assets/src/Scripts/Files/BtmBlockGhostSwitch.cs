/*
 * Saves a global::BtmBlockGhostSwitch actor as a JsonObject containing only the fields that differ
 * from a prefab, and loads such an object back onto an actor. Its fields include InvisibleVisual,
 * SwitchID, several activation flags, Material and the four Stick flags. Fields equal to the
 * prefab's are omitted, so load only rebuilds the actor fully when the target starts out with the
 * prefab's values.
 */
using Boomlagoon.Json;

namespace Factory.Data
{
    /// <summary>
    /// The name matches the actor type, so the parameters use global::.
    /// </summary>
    public static class BtmBlockGhostSwitch
    {
        public static JsonObject save(global::BtmBlockGhostSwitch _actor, global::BtmBlockGhostSwitch _prefab)
        {
            var json = new JsonObject();
            if (_actor.InvisibleVisual != _prefab.InvisibleVisual) json.Add("InvisibleVisual", _actor.InvisibleVisual);
            if (_actor.SwitchID != _prefab.SwitchID) json.Add("SwitchID", (System.Enum)_actor.SwitchID);
            if (_actor.HideSwitchIdIcon != _prefab.HideSwitchIdIcon) json.Add("HideSwitchIdIcon", _actor.HideSwitchIdIcon);
            if (_actor.ToggleActivation != _prefab.ToggleActivation) json.Add("ToggleActivation", _actor.ToggleActivation);
            if (_actor.AllowLinkFeedback != _prefab.AllowLinkFeedback) json.Add("AllowLinkFeedback", _actor.AllowLinkFeedback);
            // The key here is OneShot, not the field name. load reads the same string, and
            // renaming it on one side only would lose this flag from saved data.
            if (_actor.OneShotActivation != _prefab.OneShotActivation) json.Add("OneShot", _actor.OneShotActivation);
            if (_actor.Material != _prefab.Material) json.Add("Material", (System.Enum)_actor.Material);
            if (_actor.StickN != _prefab.StickN) json.Add("StickN", _actor.StickN);
            if (_actor.StickS != _prefab.StickS) json.Add("StickS", _actor.StickS);
            if (_actor.StickE != _prefab.StickE) json.Add("StickE", _actor.StickE);
            if (_actor.StickW != _prefab.StickW) json.Add("StickW", _actor.StickW);
            return json;
        }
        
        /// <summary>
        /// Each key that is present sets one field, unknown keys are ignored, and fields with no
        /// key keep the actor's current value.
        /// </summary>
        public static void load(global::BtmBlockGhostSwitch _actor, JsonObject _json)
        {
            JsonValue val;
            if (_json.TryGetValue("InvisibleVisual", out val)) _actor.InvisibleVisual = (bool)val;
            // SwitchID is read as an int and cast to the enum nested in global::BtmBlockSwitch.
            if (_json.TryGetValue("SwitchID", out val)) _actor.SwitchID = (global::BtmBlockSwitch.SwitchIconID)(int)val;
            if (_json.TryGetValue("HideSwitchIdIcon", out val)) _actor.HideSwitchIdIcon = (bool)val;
            if (_json.TryGetValue("ToggleActivation", out val)) _actor.ToggleActivation = (bool)val;
            if (_json.TryGetValue("AllowLinkFeedback", out val)) _actor.AllowLinkFeedback = (bool)val;
            if (_json.TryGetValue("OneShot", out val)) _actor.OneShotActivation = (bool)val;
            if (_json.TryGetValue("Material", out val)) _actor.Material = (eMaterial)(int)val;
            if (_json.TryGetValue("StickN", out val)) _actor.StickN = (bool)val;
            if (_json.TryGetValue("StickS", out val)) _actor.StickS = (bool)val;
            if (_json.TryGetValue("StickE", out val)) _actor.StickE = (bool)val;
            if (_json.TryGetValue("StickW", out val)) _actor.StickW = (bool)val;
        }
    }
}
