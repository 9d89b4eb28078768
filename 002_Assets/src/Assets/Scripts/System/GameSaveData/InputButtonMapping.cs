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

    public bool isPressed => input != KeyCode.None && Manager.gamepad.getButton(input);
    public bool isJustDown => input != KeyCode.None && Manager.gamepad.getButtonDown(input);
    public bool isJustUp => input != KeyCode.None && Manager.gamepad.getButtonUp(input);
}
