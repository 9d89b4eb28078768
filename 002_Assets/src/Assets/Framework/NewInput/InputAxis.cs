/*
 * Defines virtual axes and signed axis halves as negative numbers, so they can share an integer
 * space with the non-negative Unity KeyCode values, and converts between these forms.
 * toAxis(KeyCode) tells the two kinds apart by sign and turns a negative key code back into its
 * axis. The index methods turn enum values into small numbers, and the KeyCode extensions query
 * Manager.gamepad after filtering out KeyCode.None.
 */
using System;
using UnityEngine;

// Axes that would normally live in by Input Manager (Edit > Project Settings > Input)
// The input API allows retrieving these values, or listening to raw specific axes and keys
public enum InputAxis
{
    None    = 0,
    /// <summary>
    /// Axis0..Axis9 are -1..-10, which index() maps to 0..9.
    /// </summary>
    Axis0   = -1,
    Axis1   = -2,
    Axis2   = -3,
    Axis3   = -4,
    Axis4   = -5,
    Axis5   = -6,
    Axis6   = -7,
    Axis7   = -8,
    Axis8   = -9,
    Axis9   = -10,
}

// Specialized enumeration containing both keycodes and axes, because axes can be treated as a signed axis
public enum InputAxisAsButton
{
    None                = 0,
    /// <summary>
    /// Negative halves run from -100 (Axis9) down to -109 (Axis0) and positive halves from -110
    /// (Axis0) down to -119 (Axis9), so no value equals an InputAxis value.
    /// </summary>
    Axis9Negative       = -100,
    Axis9Positive       = -111,
    Axis8Negative       = -101,
    Axis8Positive       = -112,
    Axis7Negative       = -102,
    Axis7Positive       = -113,
    Axis6Negative       = -103,
    Axis6Positive       = -114,
    Axis5Negative       = -104,
    Axis5Positive       = -115,
    Axis4Negative       = -105,
    Axis4Positive       = -116,
    Axis3Negative       = -106,
    Axis3Positive       = -117,
    Axis2Negative       = -107,
    Axis2Positive       = -118,
    Axis1Negative       = -108,
    Axis1Positive       = -119,
    Axis0Negative       = -109,
    Axis0Positive       = -110,
}

// General use input utilities for easy extension code and utility methods
public static class InputAxisExtensions
{
    //Cached values for fast access
    public static readonly InputAxis            [] AxisValues           = 
    {
        InputAxis.Axis0,
        InputAxis.Axis1,
        InputAxis.Axis2,
        InputAxis.Axis3,
        InputAxis.Axis4,
        InputAxis.Axis5,
        InputAxis.Axis6,
        InputAxis.Axis7,
        InputAxis.Axis8,
        InputAxis.Axis9,
    };

    /// <summary>
    /// Ordered by axis and, within an axis, negative before positive, not by numeric value.
    /// </summary>
    public static readonly InputAxisAsButton    [] AxisAsButtonValues   = 
    {
        InputAxisAsButton.Axis0Negative,
        InputAxisAsButton.Axis0Positive,
        InputAxisAsButton.Axis1Negative,
        InputAxisAsButton.Axis1Positive,
        InputAxisAsButton.Axis2Negative,
        InputAxisAsButton.Axis2Positive,
        InputAxisAsButton.Axis3Negative,
        InputAxisAsButton.Axis3Positive,
        InputAxisAsButton.Axis4Negative,
        InputAxisAsButton.Axis4Positive,
        InputAxisAsButton.Axis5Negative,
        InputAxisAsButton.Axis5Positive,
        InputAxisAsButton.Axis6Negative,
        InputAxisAsButton.Axis6Positive,
        InputAxisAsButton.Axis7Negative,
        InputAxisAsButton.Axis7Positive,
        InputAxisAsButton.Axis8Negative,
        InputAxisAsButton.Axis8Positive,
        InputAxisAsButton.Axis9Negative,
        InputAxisAsButton.Axis9Positive,
    };

    //Index as string concatenation helper as this one is a key
    public static int index(this InputAxis _axis) 
    {
        // Worked: Axis0 (-1) gives 0, Axis9 (-10) gives 9, None (0) gives -1.
        return -(int)_axis - 1; //None = 0 = -1. Axis0 = -1 = 0, thus, negate -1, check equality and -1 back to compensate the 0-9 index
    }
    
    //Index as string concatenation helper as this one is a key
    public static int index(this InputAxisAsButton _axis) 
    {
        // Negative halves give 199 (Axis9Negative) through 208 (Axis0Negative), positive halves
        // 109 (Axis0Positive) through 118 (Axis9Positive). Example: Axis0Negative is -109, so 109
        // - 1 + 100 = 208. None and any unnamed value throw.
        switch(_axis)
        {
        case InputAxisAsButton.Axis9Negative:
        case InputAxisAsButton.Axis8Negative:
        case InputAxisAsButton.Axis7Negative:
        case InputAxisAsButton.Axis6Negative:
        case InputAxisAsButton.Axis5Negative:
        case InputAxisAsButton.Axis4Negative:
        case InputAxisAsButton.Axis3Negative:
        case InputAxisAsButton.Axis2Negative:
        case InputAxisAsButton.Axis1Negative:
        case InputAxisAsButton.Axis0Negative: return -(int)_axis - 1 - -100;
        
        case InputAxisAsButton.Axis9Positive:
        case InputAxisAsButton.Axis8Positive:
        case InputAxisAsButton.Axis7Positive:
        case InputAxisAsButton.Axis6Positive:
        case InputAxisAsButton.Axis5Positive:
        case InputAxisAsButton.Axis4Positive:
        case InputAxisAsButton.Axis3Positive:
        case InputAxisAsButton.Axis2Positive:
        case InputAxisAsButton.Axis1Positive:
        case InputAxisAsButton.Axis0Positive: return -(int)_axis - 1;
        
        default: throw new ArgumentOutOfRangeException("_axis");
        }
    }
    
    public static InputType type(this InputAxisAsButton _axis)
    {
        // Reports only the sign of the half; None and unnamed values throw instead of returning a
        // default.
        switch(_axis)
        {
        case InputAxisAsButton.Axis9Negative:
        case InputAxisAsButton.Axis8Negative:
        case InputAxisAsButton.Axis7Negative:
        case InputAxisAsButton.Axis6Negative:
        case InputAxisAsButton.Axis5Negative:
        case InputAxisAsButton.Axis4Negative:
        case InputAxisAsButton.Axis3Negative:
        case InputAxisAsButton.Axis2Negative:
        case InputAxisAsButton.Axis1Negative:
        case InputAxisAsButton.Axis0Negative: return InputType.AxisNegative;
        
        case InputAxisAsButton.Axis9Positive:
        case InputAxisAsButton.Axis8Positive:
        case InputAxisAsButton.Axis7Positive:
        case InputAxisAsButton.Axis6Positive:
        case InputAxisAsButton.Axis5Positive:
        case InputAxisAsButton.Axis4Positive:
        case InputAxisAsButton.Axis3Positive:
        case InputAxisAsButton.Axis2Positive:
        case InputAxisAsButton.Axis1Positive:
        case InputAxisAsButton.Axis0Positive: return InputType.AxisPositive;
        
        default: throw new ArgumentOutOfRangeException("_axis");
        }
    }

    //Convert an input used as keycode back to the actual axis
    public static InputAxis toAxis(this KeyCode _input) 
    {
        // Zero and positive codes give None; a negative code that is not a named half reaches the
        // default branch of the overload below and throws.
        return _input < 0 ? ((InputAxisAsButton)_input).toAxis() : InputAxis.None; //Anything less than 0, is our Axis-styled keycodes
    }
    
    //Convert an input used as keycode back to the actual axis
    public static InputAxis toAxis(this InputAxisAsButton _input) 
    {
        // Both halves of an axis map to the same InputAxis, so the sign is dropped; None maps to
        // None and any other value throws.
        switch(_input)
        {
        case InputAxisAsButton.None: return InputAxis.None;
        case InputAxisAsButton.Axis0Positive:
        case InputAxisAsButton.Axis0Negative: return InputAxis.Axis0;
        case InputAxisAsButton.Axis1Positive:
        case InputAxisAsButton.Axis1Negative: return InputAxis.Axis1;
        case InputAxisAsButton.Axis2Positive:
        case InputAxisAsButton.Axis2Negative: return InputAxis.Axis2;
        case InputAxisAsButton.Axis3Positive:
        case InputAxisAsButton.Axis3Negative: return InputAxis.Axis3;
        case InputAxisAsButton.Axis4Positive:
        case InputAxisAsButton.Axis4Negative: return InputAxis.Axis4;
        case InputAxisAsButton.Axis5Positive:
        case InputAxisAsButton.Axis5Negative: return InputAxis.Axis5;
        case InputAxisAsButton.Axis6Positive:
        case InputAxisAsButton.Axis6Negative: return InputAxis.Axis6;
        case InputAxisAsButton.Axis7Positive:
        case InputAxisAsButton.Axis7Negative: return InputAxis.Axis7;
        case InputAxisAsButton.Axis8Positive:
        case InputAxisAsButton.Axis8Negative: return InputAxis.Axis8;
        case InputAxisAsButton.Axis9Positive:
        case InputAxisAsButton.Axis9Negative: return InputAxis.Axis9;
        default: throw new ArgumentOutOfRangeException("_input");
        }
    }

    public static bool isPressed(this KeyCode _input)
    {
        // KeyCode.None answers false without querying Manager.gamepad; the two methods below use
        // the same guard.
        return _input != KeyCode.None && Manager.gamepad.getButton(_input);
    }
    
    public static bool isJustDown(this KeyCode _input)
    {
        return _input != KeyCode.None && Manager.gamepad.getButtonDown(_input);
    }
    
    public static bool isJustUp(this KeyCode _input)
    {
        return _input != KeyCode.None && Manager.gamepad.getButtonUp(_input);
    }
}
