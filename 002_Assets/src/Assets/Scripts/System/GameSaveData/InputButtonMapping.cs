/*
 * Stores one KeyCode binding, serializes it as an enum number inside a small JSON object, and
 * reports its state through Manager.gamepad.
 */
using Boomlagoon.Json;
using System;
using UnityEngine;

[Serializable, JsonFactory]
public class InputButtonMapping
{
    public KeyCode input;
    
    public JsonObject toJson()
    {
        var data = new JsonObject();
        data.Add("input", (Enum)input);
        return data;
    }

    public void fromJson(JsonObject _json)
    {
        JsonValue value;

        if (_json.TryGetValue("input", out value))
            input = (KeyCode)(int)value;
    }

    public static implicit operator JsonValue(InputButtonMapping value)
    {
        return new JsonValue(value.toJson());
    }

    public static implicit operator InputButtonMapping(JsonValue value)
    {
        var mapping = new InputButtonMapping();
        mapping.fromJson(value.Object);
        return mapping;
    }

    /// <summary>
    /// A None binding short-circuits to false without asking the gamepad manager.
    /// </summary>
    public bool isPressed => input != KeyCode.None && Manager.gamepad.getButton(input);
    public bool isJustDown => input != KeyCode.None && Manager.gamepad.getButtonDown(input);
    public bool isJustUp => input != KeyCode.None && Manager.gamepad.getButtonUp(input);
}
