// How the player controls the game: mouse/touch or gamepad/keyboard.
public enum ControlScheme
{
	/// <summary>
	/// First value, so a field never set holds Touch.
	/// </summary>
	Touch,
	Classic,
}
