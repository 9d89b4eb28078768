// Kind of input listener pushed on the input manager.
public enum InputListenerType
{
	/// <summary>
	/// First value, so a field never set holds Unknown.
	/// </summary>
	Unknown,
	Menu,
	Button,
}
