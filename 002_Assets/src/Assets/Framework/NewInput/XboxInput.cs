/*
 * Names Xbox pad controls on top of the shared input numbering. Buttons reuse the KeyCode values
 * of JoystickButton0 through JoystickButton9, axes reuse InputAxis values, and XboxInput merges
 * buttons and signed axis halves into one enum whose sign separates the two kinds. The cached
 * arrays list members in a fixed order for iteration, and type() classifies an XboxInput as a
 * button or an axis half. Each to... conversion casts a raw value and keeps it only if it matches
 * a named member, giving None otherwise.
 */
using System;
using UnityEngine;

// Xbox buttons use a virtual axis key code input
public enum XboxButton
{
    None            = 0,
    /// <summary>
    /// Values equal the KeyCode codes, so a cast between XboxButton and KeyCode keeps the button.
    /// </summary>
    A               = (int)KeyCode.JoystickButton0    ,
    B               = (int)KeyCode.JoystickButton1    ,
    X               = (int)KeyCode.JoystickButton2    ,
    Y               = (int)KeyCode.JoystickButton3    ,
    LeftShoulder    = (int)KeyCode.JoystickButton4    ,
    RightShoulder   = (int)KeyCode.JoystickButton5    ,
    Back            = (int)KeyCode.JoystickButton6    ,
    Start           = (int)KeyCode.JoystickButton7    ,
    LeftThumb       = (int)KeyCode.JoystickButton8    ,
    RightThumb      = (int)KeyCode.JoystickButton9    ,
}

// Xbox axes use a [-1, 1] signal, that can be virtualized and accessed as buttons
public enum XboxAxis
{
    None            = 0,
    /// <summary>
    /// Each axis equals one of InputAxis.Axis0 through Axis7; Axis8 and Axis9 have no Xbox name.
    /// </summary>
    LeftThumbX      = (int)InputAxis.Axis0  ,
    LeftThumbY      = (int)InputAxis.Axis1  ,
    RightThumbX     = (int)InputAxis.Axis2  ,
    RightThumbY     = (int)InputAxis.Axis3  ,
    DpadX           = (int)InputAxis.Axis4  ,
    DpadY           = (int)InputAxis.Axis5  ,
    LeftTrigger     = (int)InputAxis.Axis6  ,
    RightTrigger    = (int)InputAxis.Axis7  ,
}

// Virtual axis as button, and buttons all together
public enum XboxInput
{
    None                    = 0,

    //ButtonA               
    ButtonA                 = (int)XboxButton.A                ,
    ButtonB                 = (int)XboxButton.B                ,
    ButtonX                 = (int)XboxButton.X                ,
    ButtonY                 = (int)XboxButton.Y                ,

    ButtonLeftShoulder      = (int)XboxButton.LeftShoulder     ,
    ButtonRightShoulder     = (int)XboxButton.RightShoulder    ,

    ButtonBack              = (int)XboxButton.Back             ,
    ButtonStart             = (int)XboxButton.Start            ,

    ButtonLeftThumb         = (int)XboxButton.LeftThumb        ,
    ButtonRightThumb        = (int)XboxButton.RightThumb       ,
    
    //Axes As Button
    //LeftThumbX
    AxisLeftThumbLeft       = (int)InputAxisAsButton.Axis0Negative ,
    AxisLeftThumbRight      = (int)InputAxisAsButton.Axis0Positive ,

    //LeftThumbY
    AxisLeftThumbDown       = (int)InputAxisAsButton.Axis1Negative ,
    AxisLeftThumbUp         = (int)InputAxisAsButton.Axis1Positive ,

    //RightThumbX
    AxisRightThumbLeft      = (int)InputAxisAsButton.Axis2Negative ,
    AxisRightThumbRight     = (int)InputAxisAsButton.Axis2Positive ,

    //RightThumbY
    AxisRightThumbDown      = (int)InputAxisAsButton.Axis3Negative ,
    AxisRightThumbUp        = (int)InputAxisAsButton.Axis3Positive ,

    //DpadX
    AxisDpadLeft            = (int)InputAxisAsButton.Axis4Negative ,
    AxisDpadRight           = (int)InputAxisAsButton.Axis4Positive ,

    //DpadY
    AxisDpadDown            = (int)InputAxisAsButton.Axis5Negative ,
    /// <summary>
    /// Below, each trigger is represented only by the positive half of its axis, Axis6 or Axis7; no
    /// member names a negative trigger half.
    /// </summary>
    AxisDpadUp              = (int)InputAxisAsButton.Axis5Positive ,

    //AxisLeftTrigger
    AxisLeftTrigger         = (int)InputAxisAsButton.Axis6Positive ,

    //AxisRightTrigger
    AxisRightTrigger        = (int)InputAxisAsButton.Axis7Positive ,
}   

// Extension methods and xbox input utilities
public static class XboxInputExtensions
{
    //Cached values for fast access
    public static readonly XboxButton[] ButtonValues = new XboxButton[]
    {
        XboxButton.A                ,
        XboxButton.B                ,
        XboxButton.X                ,
        XboxButton.Y                ,
        XboxButton.LeftShoulder     ,
        XboxButton.RightShoulder    ,
        XboxButton.Back             ,
        XboxButton.Start            ,
        XboxButton.LeftThumb        ,
        XboxButton.RightThumb       ,
    };

    /// <summary>
    /// The eight axes in numeric order, Axis0 through Axis7.
    /// </summary>
    public static readonly XboxAxis[] AxisValues = new XboxAxis[] 
    {
        XboxAxis.LeftThumbX     ,
        XboxAxis.LeftThumbY     ,
        XboxAxis.RightThumbX    ,
        XboxAxis.RightThumbY    ,
        XboxAxis.DpadX          ,
        XboxAxis.DpadY          ,
        XboxAxis.LeftTrigger    ,
        XboxAxis.RightTrigger   ,
    };

    /// <summary>
    /// Fourteen halves: negative then positive for each stick axis and d-pad axis, then the two
    /// positive-only triggers.
    /// </summary>
    public static readonly XboxInput[] AxisAsButtonValues = new XboxInput[] 
    {
        XboxInput.AxisLeftThumbLeft      ,
        XboxInput.AxisLeftThumbRight     ,
        XboxInput.AxisLeftThumbDown      ,
        XboxInput.AxisLeftThumbUp        ,
        XboxInput.AxisRightThumbLeft     ,
        XboxInput.AxisRightThumbRight    ,
        XboxInput.AxisRightThumbDown     ,
        XboxInput.AxisRightThumbUp       ,
        XboxInput.AxisDpadLeft           ,
        XboxInput.AxisDpadRight          ,
        XboxInput.AxisDpadDown           ,
        XboxInput.AxisDpadUp             ,
        XboxInput.AxisLeftTrigger        ,
        XboxInput.AxisRightTrigger       ,
    }; 
    
    /// <summary>
    /// All 24 named inputs, the 10 buttons followed by the 14 halves in the same order as
    /// AxisAsButtonValues; None is left out.
    /// </summary>
    public static readonly XboxInput[] InputValues = new XboxInput[] 
    {
        XboxInput.ButtonA               ,
        XboxInput.ButtonB               ,
        XboxInput.ButtonX               ,
        XboxInput.ButtonY               ,
        XboxInput.ButtonLeftShoulder    ,
        XboxInput.ButtonRightShoulder   ,
        XboxInput.ButtonBack            ,
        XboxInput.ButtonStart           ,
        XboxInput.ButtonLeftThumb       ,
        XboxInput.ButtonRightThumb      ,
        
        XboxInput.AxisLeftThumbLeft     ,
        XboxInput.AxisLeftThumbRight    ,
        XboxInput.AxisLeftThumbDown     ,
        XboxInput.AxisLeftThumbUp       ,
        XboxInput.AxisRightThumbLeft    ,
        XboxInput.AxisRightThumbRight   ,
        XboxInput.AxisRightThumbDown    ,
        XboxInput.AxisRightThumbUp      ,
        XboxInput.AxisDpadLeft          ,
        XboxInput.AxisDpadRight         ,
        XboxInput.AxisDpadDown          ,
        XboxInput.AxisDpadUp            ,
        XboxInput.AxisLeftTrigger       ,
        XboxInput.AxisRightTrigger      ,
    };

    // Obtain whether an input is a button or axis
    public static InputType type(this XboxInput _input) 
    {
        // Buttons give Button; up and right halves and both triggers give AxisPositive; down and
        // left halves give AxisNegative; None and unnamed values throw.
        switch(_input)
        {
            case XboxInput.ButtonA               : 
            case XboxInput.ButtonB               : 
            case XboxInput.ButtonX               : 
            case XboxInput.ButtonY               : 
            case XboxInput.ButtonLeftShoulder    : 
            case XboxInput.ButtonRightShoulder   : 
            case XboxInput.ButtonBack            : 
            case XboxInput.ButtonStart           : 
            case XboxInput.ButtonLeftThumb       : 
            case XboxInput.ButtonRightThumb      : return InputType.Button;
            
            case XboxInput.AxisRightTrigger      :
            case XboxInput.AxisLeftTrigger       :
            case XboxInput.AxisDpadUp            :
            case XboxInput.AxisDpadRight         :
            case XboxInput.AxisRightThumbUp      :
            case XboxInput.AxisRightThumbRight   :
            case XboxInput.AxisLeftThumbUp       :
            case XboxInput.AxisLeftThumbRight    :     return InputType.AxisPositive;
            
            case XboxInput.AxisDpadDown          :
            case XboxInput.AxisDpadLeft          :
            case XboxInput.AxisRightThumbDown    :
            case XboxInput.AxisRightThumbLeft    :
            case XboxInput.AxisLeftThumbDown     :
            case XboxInput.AxisLeftThumbLeft     :      return InputType.AxisNegative;
            default : throw new ArgumentOutOfRangeException("_input");
        }
    }

    // Obtain whether an input is a button
    public static bool isButton(this XboxInput _input) 
    {
        // Goes through type(), so None throws here instead of returning false; the same holds for
        // isAxis.
        return _input.type() == InputType.Button;
    }
    
    // Obtain whether an input is an axis, when a button it works as an analogic (-1 or 1)
    public static bool isAxis(this XboxInput _input) 
    {
        return _input.type() != InputType.Button;
    }
    
    //Index as string concatenation helper as this one is a key
    public static int index(this XboxAxis _axis) 
    {
        // Example: LeftThumbX (-1) gives 0 and RightTrigger (-8) gives 7; None gives -1.
        return -(int)_axis - 1; //None = 0 = -1. Axis0 = -1 = 0, thus, negate -1, check equality and -1 back to compensate the 0-9 index
    }
    
    //Index as string concatenation helper as this one is a key
    public static int axisIndex(this XboxInput _axis) 
    {
        // Applies the same negation to an axis-half value: AxisLeftThumbLeft (-109) gives 108 and
        // AxisLeftThumbRight (-110) gives 109. Button members have non-negative values and so give
        // negative results.
        return -(int)_axis - 1;
    }

    // XBOX XTYPING HELPERS
    
    public static XboxButton toXboxButton(this KeyCode _key) 
    {
        // Keeps the cast value only if it is one of the ten named buttons; KeyCode.None and any
        // other key give None.
        switch((XboxButton)_key)
        {
            case XboxButton.A            : return XboxButton.A;
            case XboxButton.B            : return XboxButton.B;
            case XboxButton.X            : return XboxButton.X;
            case XboxButton.Y            : return XboxButton.Y;
            case XboxButton.LeftShoulder : return XboxButton.LeftShoulder;
            case XboxButton.RightShoulder: return XboxButton.RightShoulder;
            case XboxButton.Back         : return XboxButton.Back;
            case XboxButton.Start        : return XboxButton.Start;
            case XboxButton.LeftThumb    : return XboxButton.LeftThumb;
            case XboxButton.RightThumb   : return XboxButton.RightThumb;
            default:                       return XboxButton.None;
        }
    }
    
    public static XboxAxis toXboxAxis(this InputAxis _axis) 
    {
        // Axis0 through Axis7 keep their value; Axis8, Axis9 and None give None.
        switch((XboxAxis)_axis)
        {
            case XboxAxis.LeftThumbX    : return XboxAxis.LeftThumbX ;
            case XboxAxis.LeftThumbY    : return XboxAxis.LeftThumbY ;
            case XboxAxis.RightThumbX   : return XboxAxis.RightThumbX;
            case XboxAxis.RightThumbY   : return XboxAxis.RightThumbY;
            case XboxAxis.DpadX         : return XboxAxis.DpadX      ;
            case XboxAxis.DpadY         : return XboxAxis.DpadY      ;
            case XboxAxis.LeftTrigger   : return XboxAxis.LeftTrigger ;
            case XboxAxis.RightTrigger  : return XboxAxis.RightTrigger;
            default: return XboxAxis.None;
        }
    }
    
    public static XboxInput toXboxInput(this InputAxisAsButton _axis) 
    {
        // Keeps only the fourteen halves named in XboxInput; the negative halves of Axis6 and
        // Axis7, both halves of Axis8 and Axis9, and None give None.
        switch((XboxInput)_axis)
        {
            case XboxInput.AxisLeftThumbLeft     : return XboxInput.AxisLeftThumbLeft  ;
            case XboxInput.AxisLeftThumbRight    : return XboxInput.AxisLeftThumbRight ;
            case XboxInput.AxisLeftThumbDown     : return XboxInput.AxisLeftThumbDown  ;
            case XboxInput.AxisLeftThumbUp       : return XboxInput.AxisLeftThumbUp    ;
            case XboxInput.AxisRightThumbLeft    : return XboxInput.AxisRightThumbLeft ;
            case XboxInput.AxisRightThumbRight   : return XboxInput.AxisRightThumbRight;
            case XboxInput.AxisRightThumbDown    : return XboxInput.AxisRightThumbDown ;
            case XboxInput.AxisRightThumbUp      : return XboxInput.AxisRightThumbUp   ;
            case XboxInput.AxisDpadLeft          : return XboxInput.AxisDpadLeft       ;
            case XboxInput.AxisDpadRight         : return XboxInput.AxisDpadRight      ;
            case XboxInput.AxisDpadDown          : return XboxInput.AxisDpadDown       ;
            case XboxInput.AxisDpadUp            : return XboxInput.AxisDpadUp         ;
            case XboxInput.AxisLeftTrigger       : return XboxInput.AxisLeftTrigger    ;
            case XboxInput.AxisRightTrigger      : return XboxInput.AxisRightTrigger   ;
            default: return XboxInput.None;
        }
    }
}
