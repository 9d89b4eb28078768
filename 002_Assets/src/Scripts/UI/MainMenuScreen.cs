// Screens of the main menu; the first five index MainMenu's screen array.
public enum MainMenuScreen
{
	Title,
	Main,
	Play,
	Gallery,
	Community,
	Unknown,
}
