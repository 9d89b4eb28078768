/*
 * Holds a remappable KeyCode for each of 18 Xbox-style controls, saves and loads them as nested
 * JSON objects, and answers pressed, just-down and just-up queries for a given XboxInput. The
 * named fields are the storage, and init groups them into three arrays that anyButton and
 * anyButtonThatChangeControlScheme iterate. fromJson assigns new InputButtonMapping instances, so
 * init has to run after loading, or the arrays keep pointing at the replaced objects. setInput
 * changes the existing objects, so its changes show through the arrays without another init.
 */
using Boomlagoon.Json;
using System;
using UnityEngine;

[Serializable, JsonFactory]
public class GamepadMappings
{
    /// <summary>
    /// This class only copies it to and from JSON; callers decide what it means.
    /// </summary>
    public bool hasData;
    /// <summary>
    /// Each field starts as a fresh mapping whose input is KeyCode.None, so an unassigned control
    /// reads as not pressed.
    /// </summary>
    public InputButtonMapping leftThumbLeft = new InputButtonMapping();
    public InputButtonMapping leftThumbRight = new InputButtonMapping();
    public InputButtonMapping leftThumbDown = new InputButtonMapping();
    public InputButtonMapping leftThumbUp = new InputButtonMapping();
    public InputButtonMapping dpadLeft = new InputButtonMapping();
    public InputButtonMapping dpadRight = new InputButtonMapping();
    public InputButtonMapping dpadDown = new InputButtonMapping();
    public InputButtonMapping dpadUp = new InputButtonMapping();
    public InputButtonMapping A = new InputButtonMapping();
    public InputButtonMapping B = new InputButtonMapping();
    public InputButtonMapping X = new InputButtonMapping();
    public InputButtonMapping Y = new InputButtonMapping();
    public InputButtonMapping back = new InputButtonMapping();
    public InputButtonMapping start = new InputButtonMapping();
    public InputButtonMapping leftShoulder = new InputButtonMapping();
    public InputButtonMapping rightShoulder = new InputButtonMapping();
    public InputButtonMapping leftTrigger = new InputButtonMapping();
    public InputButtonMapping rightTrigger = new InputButtonMapping();
    /// <summary>
    /// Derived views built by init and left out of toJson; they are null until init has run.
    /// </summary>
    public InputButtonMapping[] allMappings { get; private set; }
    public InputButtonMapping[] buttonMappings { get; private set; }
    public InputButtonMapping[] buttonMappingsThatChangeControlScheme { get; private set; }

    public JsonObject toJson()
    {
        var data = new JsonObject();
        data.Add("hasData", hasData);
        // Each mapping goes in through its implicit JsonValue conversion, producing a nested
        // object that holds its input.
        data.Add("leftThumbLeft", leftThumbLeft);
        data.Add("leftThumbRight", leftThumbRight);
        data.Add("leftThumbDown", leftThumbDown);
        data.Add("leftThumbUp", leftThumbUp);
        data.Add("dpadLeft", dpadLeft);
        data.Add("dpadRight", dpadRight);
        data.Add("dpadDown", dpadDown);
        data.Add("dpadUp", dpadUp);
        data.Add("A", A);
        data.Add("B", B);
        data.Add("X", X);
        data.Add("Y", Y);
        data.Add("back", back);
        data.Add("start", start);
        data.Add("leftShoulder", leftShoulder);
        data.Add("rightShoulder", rightShoulder);
        data.Add("leftTrigger", leftTrigger);
        data.Add("rightTrigger", rightTrigger);
        return data;
    }

    public void fromJson(JsonObject _json)
    {

        JsonValue value;

        if (_json.TryGetValue("hasData", out value))
            hasData = (bool)value;

        // A missing key keeps the mapping the field already holds, which on a record from the
        // implicit operator is the initial None mapping. Assigning the JsonValue runs
        // InputButtonMapping's conversion, which builds a new mapping object.
        if (_json.TryGetValue("leftThumbLeft", out value))
            leftThumbLeft = value;

        if (_json.TryGetValue("leftThumbRight", out value))
            leftThumbRight = value;

        if (_json.TryGetValue("leftThumbDown", out value))
            leftThumbDown = value;

        if (_json.TryGetValue("leftThumbUp", out value))
            leftThumbUp = value;

        if (_json.TryGetValue("dpadLeft", out value))
            dpadLeft = value;

        if (_json.TryGetValue("dpadRight", out value))
            dpadRight = value;

        if (_json.TryGetValue("dpadDown", out value))
            dpadDown = value;

        if (_json.TryGetValue("dpadUp", out value))
            dpadUp = value;

        if (_json.TryGetValue("A", out value))
            A = value;

        if (_json.TryGetValue("B", out value))
            B = value;

        if (_json.TryGetValue("X", out value))
            X = value;

        if (_json.TryGetValue("Y", out value))
            Y = value;

        if (_json.TryGetValue("back", out value))
            back = value;

        if (_json.TryGetValue("start", out value))
            start = value;

        if (_json.TryGetValue("leftShoulder", out value))
            leftShoulder = value;

        if (_json.TryGetValue("rightShoulder", out value))
            rightShoulder = value;

        if (_json.TryGetValue("leftTrigger", out value))
            leftTrigger = value;

        if (_json.TryGetValue("rightTrigger", out value))
            rightTrigger = value;

    }

    public static implicit operator JsonValue(GamepadMappings value)
    {
        return new JsonValue(value.toJson());
    }

    /// <summary>
    /// The returned record has no grouped arrays yet; call init on it before reading anyButton or
    /// anyButtonThatChangeControlScheme.
    /// </summary>
    public static implicit operator GamepadMappings(JsonValue value)
    {
        var mappings = new GamepadMappings();
        mappings.fromJson(value.Object);
        return mappings;
    }

    public void init()
    {
        // All 18 controls, in field order.
        allMappings = new[] { leftThumbLeft, leftThumbRight, leftThumbDown, leftThumbUp, dpadLeft, dpadRight, dpadDown, dpadUp, A, B, X, Y, back, start, leftShoulder, rightShoulder, leftTrigger, rightTrigger, };
        // The 14 controls other than the four left-thumb directions.
        buttonMappings = new[] { dpadLeft, dpadRight, dpadDown, dpadUp, A, B, X, Y, back, start, leftShoulder, rightShoulder, leftTrigger, rightTrigger, };
        // Only the six controls A, B, X, Y, back and start.
        buttonMappingsThatChangeControlScheme = new[] { A, B, X, Y, back, start, };
        
    }

    /// <summary>
    /// Left-thumb directions are not listed, so querying them falls to the default and reports
    /// false even when mapped; isJustDown and isJustUp behave the same way.
    /// </summary>
    public bool isPressed(XboxInput _button)
    {
        switch(_button)
        {
            case XboxInput.AxisDpadLeft: return dpadLeft.isPressed;
            case XboxInput.AxisDpadRight: return dpadRight.isPressed;
            case XboxInput.AxisDpadDown: return dpadDown.isPressed;
            case XboxInput.AxisDpadUp: return dpadUp.isPressed;
            case XboxInput.ButtonA: return A.isPressed;
            case XboxInput.ButtonB: return B.isPressed;
            case XboxInput.ButtonX: return X.isPressed;
            case XboxInput.ButtonY: return Y.isPressed;
            case XboxInput.ButtonBack: return back.isPressed;
            case XboxInput.ButtonStart: return start.isPressed;
            case XboxInput.ButtonLeftShoulder: return leftShoulder.isPressed;
            case XboxInput.ButtonRightShoulder: return rightShoulder.isPressed;
            case XboxInput.AxisLeftTrigger: return leftTrigger.isPressed;
            case XboxInput.AxisRightTrigger: return rightTrigger.isPressed;
            default: return false;
        }
    }

    public bool isJustDown(XboxInput _button)
    {
        switch (_button)
        {
            case XboxInput.AxisDpadLeft: return dpadLeft.isJustDown;
            case XboxInput.AxisDpadRight: return dpadRight.isJustDown;
            case XboxInput.AxisDpadDown: return dpadDown.isJustDown;
            case XboxInput.AxisDpadUp: return dpadUp.isJustDown;
            case XboxInput.ButtonA: return A.isJustDown;
            case XboxInput.ButtonB: return B.isJustDown;
            case XboxInput.ButtonX: return X.isJustDown;
            case XboxInput.ButtonY: return Y.isJustDown;
            case XboxInput.ButtonBack: return back.isJustDown;
            case XboxInput.ButtonStart: return start.isJustDown;
            case XboxInput.ButtonLeftShoulder: return leftShoulder.isJustDown;
            case XboxInput.ButtonRightShoulder: return rightShoulder.isJustDown;
            case XboxInput.AxisLeftTrigger: return leftTrigger.isJustDown;
            case XboxInput.AxisRightTrigger: return rightTrigger.isJustDown;
            default: return false;
        }
    }

    public bool isJustUp(XboxInput _button)
    {
        switch (_button)
        {
            case XboxInput.AxisDpadLeft: return dpadLeft.isJustUp;
            case XboxInput.AxisDpadRight: return dpadRight.isJustUp;
            case XboxInput.AxisDpadDown: return dpadDown.isJustUp;
            case XboxInput.AxisDpadUp: return dpadUp.isJustUp;
            case XboxInput.ButtonA: return A.isJustUp;
            case XboxInput.ButtonB: return B.isJustUp;
            case XboxInput.ButtonX: return X.isJustUp;
            case XboxInput.ButtonY: return Y.isJustUp;
            case XboxInput.ButtonBack: return back.isJustUp;
            case XboxInput.ButtonStart: return start.isJustUp;
            case XboxInput.ButtonLeftShoulder: return leftShoulder.isJustUp;
            case XboxInput.ButtonRightShoulder: return rightShoulder.isJustUp;
            case XboxInput.AxisLeftTrigger: return leftTrigger.isJustUp;
            case XboxInput.AxisRightTrigger: return rightTrigger.isJustUp;
            default: return false;
        }
    }

    /// <summary>
    /// Unlike the query methods, this also covers the four left-thumb directions. An XboxInput not
    /// listed is ignored.
    /// </summary>
    public void setInput(XboxInput _button, KeyCode _input)
    {
        switch (_button)
        {
            case XboxInput.AxisLeftThumbLeft: leftThumbLeft.input = _input; break;
            case XboxInput.AxisLeftThumbRight: leftThumbRight.input = _input; break;
            case XboxInput.AxisLeftThumbDown: leftThumbDown.input = _input; break;
            case XboxInput.AxisLeftThumbUp: leftThumbUp.input = _input; break;
            case XboxInput.AxisDpadLeft: dpadLeft.input = _input; break;
            case XboxInput.AxisDpadRight: dpadRight.input = _input; break;
            case XboxInput.AxisDpadDown: dpadDown.input = _input; break;
            case XboxInput.AxisDpadUp: dpadUp.input = _input; break;
            case XboxInput.ButtonA: A.input = _input; break;
            case XboxInput.ButtonB: B.input = _input; break;
            case XboxInput.ButtonX: X.input = _input; break;
            case XboxInput.ButtonY: Y.input = _input; break;
            case XboxInput.ButtonBack: back.input = _input; break;
            case XboxInput.ButtonStart: start.input = _input; break;
            case XboxInput.ButtonLeftShoulder: leftShoulder.input = _input; break;
            case XboxInput.ButtonRightShoulder: rightShoulder.input = _input; break;
            case XboxInput.AxisLeftTrigger: leftTrigger.input = _input; break;
            case XboxInput.AxisRightTrigger: rightTrigger.input = _input; break;
            default: break;
        }
    }

    /// <summary>
    /// True as soon as any of the 14 button mappings is held; left-thumb directions never count.
    /// </summary>
    public bool anyButton
    {
        get
        {
            for (int i=0; i<buttonMappings.Length; i++)
            {
                if (buttonMappings[i].isPressed)
                    return true;
            }
            return false;
        }
    }

    /// <summary>
    /// The same scan, restricted to A, B, X, Y, back and start.
    /// </summary>
    public bool anyButtonThatChangeControlScheme
    {
        get
        {
            for (int i = 0; i < buttonMappingsThatChangeControlScheme.Length; i++)
            {
                if (buttonMappingsThatChangeControlScheme[i].isPressed)
                    return true;
            }
            return false;
        }
    }

}
