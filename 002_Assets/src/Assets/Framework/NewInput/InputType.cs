// Kind of gamepad input: a button, or one half of an axis.
public enum InputType
{
	Button,
	/// <summary>
	/// Each axis half is its own input, so one axis needs two entries.
	/// </summary>
	AxisPositive,
	AxisNegative,
}
