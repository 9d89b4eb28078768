/*
 * Encodes an inventory-cleaner block as a JSON object of its differences from a prefab and decodes
 * such an object onto a block. save compares the switch icon id and its hide flag, a tick channel
 * with four tick flags, a switch count, direction, the start-closed flag, material and four stick
 * flags. It writes a key only where the actor and prefab disagree. load walks the same key list
 * and assigns each key it finds, leaving fields without a key unchanged. A field added to one
 * method needs the same key and type in the other, or it will not round-trip.
 */
using Boomlagoon.Json;
using UnityEngine;

namespace Factory.Data
{
    public static class BtmBlockInventoryCleaner
    {
        public static JsonObject save( global::BtmBlockInventoryCleaner _actor, global::BtmBlockInventoryCleaner _prefab )
        {
            JsonObject data = new JsonObject();
            
            // SwitchID is a BtmBlockSwitch.SwitchIconID enum, compared by value against the
            // prefab.
            if ( _actor.SwitchID != _prefab.SwitchID )
                data.Add("SwitchID", _actor.SwitchID );
            if ( _actor.HideSwitchIdIcon != _prefab.HideSwitchIdIcon )
                data.Add("HideSwitchIdIcon", _actor.HideSwitchIdIcon );

            // TickChannel is a plain int. Any value that differs from the prefab, including zero
            // or a negative number, is saved as it stands.
            if ( _actor.TickChannel != _prefab.TickChannel )
                data.Add("TickChannel", _actor.TickChannel );
            if ( _actor.Tick1 != _prefab.Tick1 )
                data.Add("Tick1", _actor.Tick1 );
            if ( _actor.Tick2 != _prefab.Tick2 )
                data.Add("Tick2", _actor.Tick2 );
            if ( _actor.Tick3 != _prefab.Tick3 )
                data.Add("Tick3", _actor.Tick3 );
            if ( _actor.Tick4 != _prefab.Tick4 )
                data.Add("Tick4", _actor.Tick4 );

            // SwitchCount is written only when it differs, so an actor with the prefab's count
            // adds no key.
            if ( _actor.SwitchCount != _prefab.SwitchCount )
                data.Add("SwitchCount", _actor.SwitchCount );

            if ( _actor.Direction != _prefab.Direction )
                data.Add("Direction", _actor.Direction );
            if ( _actor.StartClosed != _prefab.StartClosed )
                data.Add("StartClosed", _actor.StartClosed );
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

        public static void load( global::BtmBlockInventoryCleaner _actor, JsonObject _json )
        {
            JsonValue jValue;
            if ( _json.TryGetValue("SwitchID", out jValue) )
                _actor.SwitchID = (global::BtmBlockSwitch.SwitchIconID)(int)jValue;
            if ( _json.TryGetValue("HideSwitchIdIcon", out jValue ))
                _actor.HideSwitchIdIcon = (bool)jValue;

            if ( _json.TryGetValue("TickChannel", out jValue) )
                _actor.TickChannel = (int)jValue;
            if ( _json.TryGetValue("Tick1", out jValue) )
                _actor.Tick1 = (bool)jValue;
            if ( _json.TryGetValue("Tick2", out jValue) )
                _actor.Tick2 = (bool)jValue;
            if ( _json.TryGetValue("Tick3", out jValue) )
                _actor.Tick3 = (bool)jValue;
            if ( _json.TryGetValue("Tick4", out jValue) )
                _actor.Tick4 = (bool)jValue;

            // The count is assigned with no bounds check, so a zero or negative count in the JSON
            // reaches the actor unchanged.
            if ( _json.TryGetValue("SwitchCount", out jValue) )
                _actor.SwitchCount = (int)jValue;

            if ( _json.TryGetValue("Direction", out jValue) )
                _actor.Direction = (eDirection)(int)jValue;
            // StartClosed is restored independently of Direction, and the order of these
            // assignments does not link them.
            if ( _json.TryGetValue("StartClosed", out jValue) )
                _actor.StartClosed = (bool)jValue;
            if ( _json.TryGetValue("Material", out jValue) )
                _actor.Material = (eMaterial)(int)jValue;
            if ( _json.TryGetValue("StickN", out jValue) )
                _actor.StickN = (bool)jValue;
            if ( _json.TryGetValue("StickS", out jValue) )
                _actor.StickS = (bool)jValue;
            if ( _json.TryGetValue("StickE", out jValue) )
                _actor.StickE = (bool)jValue;
            // Any subset of keys is accepted. An empty object leaves the actor exactly as it was.
            if ( _json.TryGetValue("StickW", out jValue) )
                _actor.StickW = (bool)jValue;
                
        }
    }
}
