/*
 * Named button action bound to several KeyCodes and serialized the same way as InputActionAxis.
 * Its pressed, just-down and just-up states are combined across all bound keys through
 * Manager.gamepad, skipping None entries.
 */
using System;
using System.Collections;
using Boomlagoon.Json;
using UnityEngine;

[Serializable, JsonFactory]
public class InputActionButton : InputAction
{
    public KeyCode[] inputs;
    public override IList rawInputs => inputs;

    public JsonObject toJson()
    {
        var data = new JsonObject();

        if (!inputs.IsNullOrEmpty())
        {
            var arrayInputs = new JsonArray();
            for (int i = 0; i < inputs.Length; i++)
                arrayInputs.Add((Enum)inputs[i]);

            data.Add("inputs", arrayInputs);
        }

        data.Add("name", name);
        return data;
    }

    public void fromJson(JsonObject _json)
    {
        JsonValue value;

        if (_json.TryGetValue("inputs", out value))
        {
            var arrayInputs = value.Array;
            int length = arrayInputs.Length;
            inputs = new KeyCode[length];
            for (int i = 0; i < length; i++)
                inputs[i] = (KeyCode)(int)arrayInputs[i];
        }
        
        if (_json.TryGetValue("name", out value))
            name = (string)value;
    }

    /// <summary>
    /// True if any non-None key is held.
    /// </summary>
    public bool isPressed
    {
        get
        {
            BtmGamepadManager gamepad = Manager.gamepad;
            for (int i=0; i<inputs.Length; i++)
            {
                KeyCode input = inputs[i];
                if (input == KeyCode.None)
                    continue;

                if(gamepad.getButton(input))
                    return true;
            }
            return false;
        }
    }

    /// <summary>
    /// True only when some key went down this frame and no other bound key was already being held.
    /// With keys A and B, pressing A while B is held reports false. A key that went down this frame
    /// is caught by the first test and never reaches the getButton check.
    /// </summary>
    public bool isJustDown
    {
        get
        {
            BtmGamepadManager gamepad = Manager.gamepad;
            bool down = false;
            for (int i = 0; i < inputs.Length; i++)
            {
                KeyCode input = inputs[i];
                if (input == KeyCode.None)
                    continue;

                if (gamepad.getButtonDown(input))
                    down = true;
                else if (gamepad.getButton(input))
                    return false;
            }
            return down;
        }
    }

    /// <summary>
    /// Mirrors isJustDown: true when some key was released this frame and no other bound key is
    /// still held.
    /// </summary>
    public bool isJustUp
    {
        get
        {
            BtmGamepadManager gamepad = Manager.gamepad;
            bool up = false;
            for (int i = 0; i < inputs.Length; i++)
            {
                KeyCode input = inputs[i];
                if (input == KeyCode.None)
                    continue;
                if (gamepad.getButtonUp(input))
                    up = true;
                else if (gamepad.getButton(input))
                    return false;
            }
            return up;
        }
    }
}
