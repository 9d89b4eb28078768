/*
 * Converts an OrientedBlockWithSwitchElectricBase to and from a JSON diff against its prefab,
 * covering the switch, tick, direction, start-state, Material and Stick fields. save emits only
 * the keys whose values differ from the prefab, and load assigns only the keys present, leaving
 * every other field as the instance already has it. The fifteen key strings are shared between the
 * two methods, so renaming one side without the other makes that field silently stop loading.
 */
using UnityEngine; // @SEE BtmLevelDataGenTool::Header
using Boomlagoon.Json;

namespace Factory.Data
{
    /// <summary>
    /// Utility class for converting an instance of `OrientedBlockWithSwitchElectricBase` to/from JSON.
    /// </summary>
    public static class OrientedBlockWithSwitchElectricBase
    {
        /// <summary>
        /// With fifteen independent comparisons, the output ranges from an empty object (the actor
        /// equals the prefab) to all fifteen keys. For example, take an actor whose SwitchCount is
        /// 3 and Tick2 is true, against a prefab with 1 and false, and everything else equal. It
        /// yields just a Tick2 entry and a SwitchCount entry.
        /// </summary>
        public static JsonObject save(global::OrientedBlockWithSwitchElectricBase _actor,
                                      global::OrientedBlockWithSwitchElectricBase _prefab)
        {
            var json = new JsonObject();

            if (_actor.SwitchID != _prefab.SwitchID) {
                json.Add("SwitchID", _actor.SwitchID);
            }

            if (_actor.HideSwitchIdIcon != _prefab.HideSwitchIdIcon) {
                json.Add("HideSwitchIdIcon", _actor.HideSwitchIdIcon);
            }

            if (_actor.TickChannel != _prefab.TickChannel) {
                json.Add("TickChannel", _actor.TickChannel);
            }

            if (_actor.Tick1 != _prefab.Tick1) {
                json.Add("Tick1", _actor.Tick1);
            }

            if (_actor.Tick2 != _prefab.Tick2) {
                json.Add("Tick2", _actor.Tick2);
            }

            if (_actor.Tick3 != _prefab.Tick3) {
                json.Add("Tick3", _actor.Tick3);
            }

            if (_actor.Tick4 != _prefab.Tick4) {
                json.Add("Tick4", _actor.Tick4);
            }

            if (_actor.SwitchCount != _prefab.SwitchCount) {
                json.Add("SwitchCount", _actor.SwitchCount);
            }

            if (_actor.Direction != _prefab.Direction) {
                json.Add("Direction", _actor.Direction);
            }

            if (_actor.StartClosed != _prefab.StartClosed) {
                json.Add("StartClosed", _actor.StartClosed);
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

        public static void load(global::OrientedBlockWithSwitchElectricBase _actor,
                                JsonObject _json)
        {
            JsonValue value;

            // SwitchID is read as an int and cast to the nested BtmBlockSwitch.SwitchIconID enum.
            // A number that names no member still casts without error.
            if (_json.TryGetValue("SwitchID", out value)) {
                _actor.SwitchID = (global::BtmBlockSwitch.SwitchIconID)(int)value;
            }

            if (_json.TryGetValue("HideSwitchIdIcon", out value)) {
                _actor.HideSwitchIdIcon = (bool)value;
            }

            // TickChannel is a plain int, so it skips the extra enum cast that the typed fields go
            // through.
            if (_json.TryGetValue("TickChannel", out value)) {
                _actor.TickChannel = (int)value;
            }

            if (_json.TryGetValue("Tick1", out value)) {
                _actor.Tick1 = (bool)value;
            }

            if (_json.TryGetValue("Tick2", out value)) {
                _actor.Tick2 = (bool)value;
            }

            if (_json.TryGetValue("Tick3", out value)) {
                _actor.Tick3 = (bool)value;
            }

            if (_json.TryGetValue("Tick4", out value)) {
                _actor.Tick4 = (bool)value;
            }

            if (_json.TryGetValue("SwitchCount", out value)) {
                _actor.SwitchCount = (int)value;
            }

            // Direction is read as an int and cast to eDirection, the same enum
            // ForegroundDecoratorSpawner uses for Orientation.
            if (_json.TryGetValue("Direction", out value)) {
                _actor.Direction = (eDirection)(int)value;
            }

            // StartClosed is restored only if it was saved, which happens only when it differed
            // from the prefab at save time.
            if (_json.TryGetValue("StartClosed", out value)) {
                _actor.StartClosed = (bool)value;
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
