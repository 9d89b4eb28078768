using System;
using Xunit;

// The start as a player runs it: the splash, the game scene, the title screen, then the main menu.
public class StartTests
{
	[Fact]
	public void TheTitleScreenLeadsToTheMainMenuWithItsButtons()
	{
		using (Game game = new Game())
		{
			string output = game.Run("wait 200; dump; click buttonSelect; wait 60; dump; quit");
			Assert.Contains("Start Main", output);
			Assert.DoesNotContain("\nException:", output);
			string[] dumps = output.Split("MainMenu (0, 0)");
			Assert.Equal(3, dumps.Length);
			Assert.Contains("screenTitle (0, 0) focus=Focused", dumps[1]);
			Assert.Contains("screenMain (0, 0) focus=Unfocused", dumps[1]);
			Assert.Contains("screenMain (0, 0) focus=Focused", dumps[2]);
			foreach (string button in new[] { "buttonPlay", "buttonGallery", "buttonCommunity", "buttonOptions", "buttonQuit" })
				Assert.Contains(button, dumps[2]);
			Assert.Contains("OnApplicationQuit", output);
		}
	}
}
