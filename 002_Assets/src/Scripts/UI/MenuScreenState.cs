// Focus state of a menu screen.
public enum MenuScreenState
{
	/// <summary>
	/// First value, so a field never set holds Unfocused.
	/// </summary>
	Unfocused,
	Transition,
	Focused,
	FocusedInstant,
}
