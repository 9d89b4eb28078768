/*
 * Named axis action whose InputAxis list round-trips through JSON and whose axis value is read
 * from Manager.gamepad.
 */
using System;
using System.Collections;
using Boomlagoon.Json;
using UnityEngine;

[Serializable, JsonFactory]
public class InputActionAxis : InputAction
{
    public InputAxis[] inputs;
    public override IList rawInputs => inputs;

    public JsonObject toJson()
    {
        var data = new JsonObject();

        // Inputs are written only when IsNullOrEmpty reports false; name, which comes from
        // InputAction, is always written.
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
            inputs = new InputAxis[length];
            for (int i = 0; i < length; i++)
                inputs[i] = (InputAxis)(int)arrayInputs[i];
        }

        if (_json.TryGetValue("name", out value))
            name = (string)value;
    }

    /// <summary>
    /// Adds the values of all non-None inputs without clamping, so two inputs reading 0.5 and 0.75
    /// give 1.25, and opposite readings can cancel to 0.
    /// </summary>
    public float axis
    {
        get
        {
            BtmGamepadManager gamepad = Manager.gamepad;
            float axisValue = 0f;
            for (int i = 0; i < inputs.Length; i++)
            {
                var input = inputs[i];
                if (input == InputAxis.None)
                    continue;

                axisValue += gamepad.getAxisValue(input);
            }
            return axisValue;
        }
    }
}
