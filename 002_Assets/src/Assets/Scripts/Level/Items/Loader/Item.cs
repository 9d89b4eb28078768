/*
 * Turns a placed actor into a JSON-ready record and back. The constructor captures the actor's
 * palette slot, its li and co shifted by caller offsets, and the parameters from TypeFactory.save.
 * toJson and fromJson, or the implicit JsonValue operators, carry that record through the
 * Boomlagoon Json layer, and load later pushes the stored parameters onto an actor.
 */
using UnityEngine;
using Boomlagoon.Json;
using System;

namespace Factory.Data
{
    [Serializable, JsonFactory]
    public class Item
    {
        public BtmBlockPalette.PaletteSlot id;
        public int li;
        public int co;
        public JsonObject actor;
        
        public Item()
        {
        }

        /// <summary>
        /// The stored li and co are the actor's global values plus the offsets, so an offset of 2
        /// on an actor at li 5 stores 7.
        /// </summary>
        public Item(ActorBase _actor, int _liOffset, int _coOffset)
        {
            id = (BtmBlockPalette.PaletteSlot)_actor.ID;

            li = _actor.GlobalLiID + _liOffset;
            co = _actor.GlobalCoID + _coOffset;
            actor = TypeFactory.save(_actor, _actor.Prefab);
        }
        
        public JsonObject toJson()
        {
            var data = new JsonObject();
            data.Add("id", (Enum)id);
            data.Add("li", (double)li);
            data.Add("co", (double)co);
            data.Add("actor", actor);
            return data;
        }

        /// <summary>
        /// Keys absent from the object leave the matching field as it was; id arrives as a number
        /// and is cast back to the enum through int.
        /// </summary>
        public void fromJson(JsonObject _json)
        {
            JsonValue value;

            if (_json.TryGetValue("id", out value))
                id = (BtmBlockPalette.PaletteSlot)(int)value;

            if (_json.TryGetValue("li", out value))
                li = (int)value;

            if (_json.TryGetValue("co", out value))
                co = (int)value;

            if (_json.TryGetValue("actor", out value))
                actor = (JsonObject)value;
        }

        public static implicit operator JsonValue(Item value)
        {
            return new JsonValue(value.toJson());
        }

        public static implicit operator Item(JsonValue value)
        {
            var item = new Item();
            item.fromJson(value.Object);
            return item;
        }

        public void load(ActorBase _actor)
        {
            // Parameters are applied first so that OnParamLoaded runs against the loaded values.
            TypeFactory.load(_actor, actor);
            _actor.OnParamLoaded();
        }
    }
}
