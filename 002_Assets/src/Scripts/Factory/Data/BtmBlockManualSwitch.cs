/*
 * Saves a manual-switch block as the fields that differ from its prefab and reads them back. The
 * fields are the switch icon id and its hide flag, three activation settings (toggle, link
 * feedback and one-shot), material and four stick flags. Each key is written only on a difference
 * and assigned only when present. One key does not match its field name, so renaming either side
 * requires changing both methods.
 */
using Boomlagoon.Json;
using UnityEngine;

namespace Factory.Data
{
    public static class BtmBlockManualSwitch
    {
        public static JsonObject save( global::BtmBlockManualSwitch _actor, global::BtmBlockManualSwitch _prefab )
        {
            JsonObject data = new JsonObject();
            
            // SwitchIconID is an enum from BtmBlockSwitch, compared by value to the prefab's.
            if ( _actor.SwitchID != _prefab.SwitchID )
                data.Add("SwitchID", _actor.SwitchID );
            if ( _actor.HideSwitchIdIcon != _prefab.HideSwitchIdIcon )
                data.Add("HideSwitchIdIcon", _actor.HideSwitchIdIcon );
            // ToggleActivation, AllowLinkFeedback and OneShotActivation are compared and saved
            // separately. No combination of them is checked here.
            if ( _actor.ToggleActivation != _prefab.ToggleActivation )
                data.Add("ToggleActivation", _actor.ToggleActivation );
            if ( _actor.AllowLinkFeedback != _prefab.AllowLinkFeedback )
                data.Add("AllowLinkFeedback", _actor.AllowLinkFeedback );
            // OneShotActivation is stored under the shorter key "OneShot", which load must read
            // with the same string.
            if ( _actor.OneShotActivation != _prefab.OneShotActivation )
                data.Add("OneShot", _actor.OneShotActivation );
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

        public static void load( global::BtmBlockManualSwitch _actor, JsonObject _json )
        {
            JsonValue jValue;
            if ( _json.TryGetValue("SwitchID", out jValue) )
                _actor.SwitchID = (global::BtmBlockSwitch.SwitchIconID)(int)jValue;
            if ( _json.TryGetValue("HideSwitchIdIcon", out jValue ))
                _actor.HideSwitchIdIcon = (bool)jValue;
                
            if ( _json.TryGetValue("ToggleActivation", out jValue) )
                _actor.ToggleActivation = (bool)jValue;
            if ( _json.TryGetValue("AllowLinkFeedback", out jValue) )
                _actor.AllowLinkFeedback = (bool)jValue;
            // The key here is "OneShot", not the field name, and it matches what save writes.
            if ( _json.TryGetValue("OneShot", out jValue) )
                _actor.OneShotActivation = (bool)jValue;
                
            if ( _json.TryGetValue("Material", out jValue) )
                _actor.Material = (eMaterial)(int)jValue;
            if ( _json.TryGetValue("StickN", out jValue) )
                _actor.StickN = (bool)jValue;
            if ( _json.TryGetValue("StickS", out jValue) )
                _actor.StickS = (bool)jValue;
            if ( _json.TryGetValue("StickE", out jValue) )
                _actor.StickE = (bool)jValue;
            // Absent keys leave the actor as it was, so partial JSON updates only the listed
            // fields.
            if ( _json.TryGetValue("StickW", out jValue) )
                _actor.StickW = (bool)jValue;
        }
    }
}
