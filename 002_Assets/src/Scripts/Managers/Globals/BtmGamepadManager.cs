/*
 * Polls ten gamepad axes in every Update and turns each into button-like state: held while the
 * value is beyond plus or minus AxisThreshold, plus one-frame down and up edges measured against
 * the previous frame. The query overloads for InputAxis, XboxAxis, XboxInput, InputAxisAsButton
 * and KeyCode read these same arrays, so their results change only after Update has run. KeyCode
 * and XboxInput values are routed either to Unity's key input or to an axis direction. Once the
 * arrays are refreshed, Update lets the input manager's gamepad profile update, so the profile
 * reads this frame's values. Awake and OnEnable register the instance as Manager.gamepad.
 */
using System;
using UnityEngine;

public class BtmGamepadManager : MonoBehaviour
{
    public const int AxisCount = 10;
    public const float AxisThreshold = 0.5f;
    public const int NegativeAxisOffset = -100;

    /// <summary>
    /// Raw axis values from the previous and the current Update, indexed by index() of the axis
    /// enums.
    /// </summary>
    private readonly float[] prevAxisValues = new float[AxisCount];
    private readonly float[] axisValues = new float[AxisCount];

    /// <summary>
    /// For each axis: beyond the threshold now, crossed it this frame, or left it this frame.
    /// </summary>
    private readonly bool[] axis = new bool[AxisCount];
    private readonly bool[] axisDown = new bool[AxisCount];
    private readonly bool[] axisUp = new bool[AxisCount];

    protected void Awake()
    {
        Manager.gamepad = this;
    }

    protected void OnEnable()
    {
        Manager.gamepad = this;
    }

    protected void Update()
    {
        // The previous values are saved before reading so that getButtonUp can still tell which
        // side an axis was on after it drops back under the threshold.
        for (int i = 0; i < AxisCount; i++)
        {
            prevAxisValues[i] = axisValues[i];
        }

        // Reads input axes named Axis0 to Axis9, which must exist in the project's input settings
        // or Input.GetAxis throws.
        axisValues[InputAxis.Axis0.index()] = Input.GetAxis("Axis0");
        axisValues[InputAxis.Axis1.index()] = Input.GetAxis("Axis1");
        axisValues[InputAxis.Axis2.index()] = Input.GetAxis("Axis2");
        axisValues[InputAxis.Axis3.index()] = Input.GetAxis("Axis3");
        axisValues[InputAxis.Axis4.index()] = Input.GetAxis("Axis4");
        axisValues[InputAxis.Axis5.index()] = Input.GetAxis("Axis5");
        axisValues[InputAxis.Axis6.index()] = Input.GetAxis("Axis6");
        axisValues[InputAxis.Axis7.index()] = Input.GetAxis("Axis7");
        axisValues[InputAxis.Axis8.index()] = Input.GetAxis("Axis8");
        axisValues[InputAxis.Axis9.index()] = Input.GetAxis("Axis9");

        for (int i = 0; i < AxisCount; i++)
        {
            // The comparison is strict in both directions, so with the 0.5 threshold a value of
            // exactly 0.5 or -0.5 counts as released. An axis moving from 0.3 to -0.7 sets axis
            // and axisDown this frame; moving from -0.7 to 0.2 on the next frame sets axisUp.
            bool isAxisDown = axisValues[i] > AxisThreshold || axisValues[i] < -AxisThreshold;
            axisDown[i] = !axis[i] && isAxisDown;
            axisUp[i] = axis[i] && !isAxisDown;
            axis[i] = isAxisDown;
        }

        if (Manager.input)
        {
            Manager.input.gamepadProfile.update();
        }
    }

    public float getPrevAxisValue(InputAxis _axis)
    {
        return prevAxisValues[_axis.index()];
    }

    public float getAxisValue(InputAxis _axis)
    {
        return axisValues[_axis.index()];
    }

    public bool getAxis(InputAxis _axis)
    {
        return axis[_axis.index()];
    }

    public bool getAxisDown(InputAxis _axis)
    {
        return axisDown[_axis.index()];
    }

    public bool getAxisUp(InputAxis _axis)
    {
        return axisUp[_axis.index()];
    }


    /// <summary>
    /// An axis-as-button is pressed when its axis is held and the value lies on the matching side
    /// of zero, so an axis pushed negative does not press the positive button.
    /// </summary>
    public bool getButton(InputAxisAsButton _axis)
    {
        switch (_axis.type())
        {
            case InputType.AxisPositive:
            {
                var axisPlus = _axis.toAxis();
                return getAxis(axisPlus) && getAxisValue(axisPlus) > 0f;
            }
            case InputType.AxisNegative:
            {
                var axisMinus = _axis.toAxis();
                return getAxis(axisMinus) && getAxisValue(axisMinus) < 0f;
            }
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    public bool getButtonDown(InputAxisAsButton _axis)
    {
        switch (_axis.type())
        {
            case InputType.AxisPositive:
            {
                var axisPlus = _axis.toAxis();
                return getAxisDown(axisPlus) && getAxisValue(axisPlus) > 0f;
            }
            case InputType.AxisNegative:
            {
                var axisMinus = _axis.toAxis();
                return getAxisDown(axisMinus) && getAxisValue(axisMinus) < 0f;
            }
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Uses the sign of the previous value, because in the release frame the current value is
    /// already within the threshold and may sit on either side of zero.
    /// </summary>
    public bool getButtonUp(InputAxisAsButton _axis)
    {
        switch (_axis.type())
        {
            case InputType.AxisPositive:
            {
                var axisPlus = _axis.toAxis();
                return getAxisUp(axisPlus) && getPrevAxisValue(axisPlus) > 0f;
            }
            case InputType.AxisNegative:
            {
                var axisMinus = _axis.toAxis();
                return getAxisUp(axisMinus) && getPrevAxisValue(axisMinus) < 0f;
            }
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Negative codes are not treated as Unity keys here; they are reinterpreted as
    /// InputAxisAsButton values. Zero and positive codes go to Input.GetKey and its variants.
    /// </summary>
    public bool getButton(KeyCode _input)
    {
        return (_input < 0) ? getButton((InputAxisAsButton) _input) : Input.GetKey(_input);
    }

    public bool getButtonDown(KeyCode _input)
    {
        return (_input < 0) ? getButtonDown((InputAxisAsButton) _input) : Input.GetKeyDown(_input);
    }

    public bool getButtonUp(KeyCode _input)
    {
        return (_input < 0) ? getButtonUp((InputAxisAsButton) _input) : Input.GetKeyUp(_input);
    }

    public float getAxisValue(XboxAxis _axis)
    {
        return axisValues[_axis.index()];
    }

    public bool getAxis(XboxAxis _axis)
    {
        return axis[_axis.index()];
    }

    public bool getAxisDown(XboxAxis _axis)
    {
        return axisDown[_axis.index()];
    }

    public bool getAxisUp(XboxAxis _axis)
    {
        return axisUp[_axis.index()];
    }

    /// <summary>
    /// Xbox buttons are cast straight to KeyCode, so their enum values serve directly as Unity key
    /// codes.
    /// </summary>
    public bool getButton(XboxButton _button)
    {
        return Input.GetKey((KeyCode) _button);
    }

    public bool getButtonDown(XboxButton _button)
    {
        return Input.GetKeyDown((KeyCode) _button);
    }

    public bool getButtonUp(XboxButton _button)
    {
        return Input.GetKeyUp((KeyCode) _button);
    }

    /// <summary>
    /// Only axis-type inputs are valid here; the assertion reports any other input, and the lookup
    /// goes through axisIndex() rather than index().
    /// </summary>
    public float getAxisValue(XboxInput _axis)
    {
        DebugExt.AssertError(_axis.isAxis(), _axis + " is not an axis!");
        return axisValues[_axis.axisIndex()];
    }

    public bool getAxis(XboxInput _axis)
    {
        DebugExt.AssertError(_axis.isAxis(), _axis + " is not an axis!");
        return axis[_axis.axisIndex()];
    }

    public bool getAxisDown(XboxInput _axis)
    {
        DebugExt.AssertError(_axis.isAxis(), _axis + " is not an axis!");
        return axisDown[_axis.axisIndex()];
    }

    public bool getAxisUp(XboxInput _axis)
    {
        DebugExt.AssertError(_axis.isAxis(), _axis + " is not an axis!");
        return axisUp[_axis.axisIndex()];
    }

    /// <summary>
    /// Buttons go to Unity key input, and positive axis inputs are cast directly to InputAxis.
    /// Negative axis inputs are stored offset by NegativeAxisOffset, so subtracting -100 recovers
    /// the axis: a value of -97 becomes InputAxis value 3.
    /// </summary>
    public bool getButton(XboxInput _input)
    {
        switch (_input.type())
        {
            case InputType.Button:
                return getButton((XboxButton) _input);
            case InputType.AxisPositive:
            {
                var axisPlus = (InputAxis) _input;
                return getAxis(axisPlus) && getAxisValue(axisPlus) > 0f;
            }
            case InputType.AxisNegative:
            {
                var axisMinus = (InputAxis) ((int) _input - NegativeAxisOffset);
                return getAxis(axisMinus) && getAxisValue(axisMinus) < 0f;
            }
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    public bool getButtonDown(XboxInput _input)
    {
        switch (_input.type())
        {
            case InputType.Button:
                return getButtonDown((XboxButton) _input);
            case InputType.AxisPositive:
            {
                var axisPlus = (InputAxis) _input;
                return getAxisDown(axisPlus) && getAxisValue(axisPlus) > 0f;
            }
            case InputType.AxisNegative:
            {
                var axisMinus = (InputAxis) ((int) _input - NegativeAxisOffset);
                return getAxisDown(axisMinus) && getAxisValue(axisMinus) < 0f;
            }
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    public bool getButtonUp(XboxInput _input)
    {
        switch (_input.type())
        {
            case InputType.Button:
                return getButtonUp((XboxButton) _input);
            case InputType.AxisPositive:
            {
                var axisPlus = (InputAxis) _input;
                return getAxisUp(axisPlus) && getPrevAxisValue(axisPlus) > 0f;
            }
            case InputType.AxisNegative:
            {
                var axisMinus = (InputAxis) ((int) _input - NegativeAxisOffset);
                return getAxisUp(axisMinus) && getPrevAxisValue(axisMinus) < 0f;
            }
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Scans InputAxis values 9 down to 1 and returns the first whose down edge fired this frame,
    /// or None if there is none.
    /// </summary>
    public InputAxis anyGamepadAxis()
    {
        for (int i = AxisCount - 1; i > 0; i--)
        {
            var inputAxis = (InputAxis) i;
            if (getAxisDown(inputAxis))
                return inputAxis;
        }

        return InputAxis.None;
    }

    /// <summary>
    /// Tries the 2 * AxisCount = 20 entries of AxisAsButtonValues from last to first and returns
    /// the first one pressed this frame, or None.
    /// </summary>
    public InputAxisAsButton anyGamepadAxisAsButton()
    {
        for (int i = 2 * AxisCount - 1; i >= 0; i--)
        {
            InputAxisAsButton axisAsButton = InputAxisExtensions.AxisAsButtonValues[i];
            if (getButtonDown(axisAsButton))
                return axisAsButton;
        }
        return InputAxisAsButton.None;
    }

    public KeyCode anyGamepadButton()
    {
        return InputUtility.anyGamepadButton();
    }

    /// <summary>
    /// Axis directions take precedence over buttons. The axis-as-button result is cast to KeyCode
    /// so callers can hold either kind of input in one value.
    /// </summary>
    public KeyCode anyGamepadInput()
    {
        InputAxisAsButton axisAsButton = anyGamepadAxisAsButton();
        if (axisAsButton != InputAxisAsButton.None)
            return (KeyCode) axisAsButton;

        return anyGamepadButton();
    }

    /// <summary>
    /// Unlike the scans above, the Xbox scans report inputs that are held, not only those pressed
    /// this frame, and return the first match in the order of the value tables.
    /// </summary>
    public XboxAxis anyXboxAxis()
    {
        for (int i = 0; i < XboxInputExtensions.AxisValues.Length; i++)
        {
            XboxAxis xboxAxis = XboxInputExtensions.AxisValues[i];
            if (getAxis(xboxAxis))
                return xboxAxis;
        }

        return XboxAxis.None;
    }

    public XboxButton anyXboxButton()
    {
        for (int i = 0; i < XboxInputExtensions.ButtonValues.Length; i++)
        {
            XboxButton xboxButton = XboxInputExtensions.ButtonValues[i];
            if (getButton(xboxButton))
                return xboxButton;
        }

        return XboxButton.None;
    }
}
