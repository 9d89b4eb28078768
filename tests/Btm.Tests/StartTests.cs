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

	[Fact]
	public void AnAudioVolumeSetInTheOptionsIsReadBackByTheNextStart()
	{
		using (Game game = new Game())
		{
			string output = game.Run("wait 200; click buttonSelect; wait 60; click buttonOptions; wait 60; set musicVolume 0.3; quit");
			Assert.DoesNotContain("set:", output);
			output = game.Run("wait 200; click buttonSelect; wait 60; click buttonOptions; wait 60; dump; quit");
			Assert.DoesNotContain("\nException:", output);
			Assert.Contains("pageAudio (0, 0)", output);
			Assert.Matches(@"\n +musicVolume \(.*\) value=0.3\n", output);
		}
	}

	[Fact]
	public void TestWwwListsTheLevelServerAndDownloadsItsFirstLevel()
	{
		using (Game game = new Game())
		{
			string server = System.IO.Path.Combine(game.saveFolder, "server");
			System.IO.Directory.CreateDirectory(server);
			System.IO.File.WriteAllText(System.IO.Path.Combine(server, "first level.xml"), "<level/>");
			System.IO.File.WriteAllText(System.IO.Path.Combine(server, "notes.txt"), "");
			string output = game.Run("wait 5; add TestWWW; wait 2; key UpArrow; wait 10; quit");
			Assert.Contains("Trying to download the level: http://studio.example/TAC/Levels/first%20level.xml", output);
			string written = System.IO.Path.Combine(game.saveFolder, ".config", "Tetrobot and Co", "levels", "first level.xml");
			// BtmUtil.GetBytes writes the string's UTF-16 characters
			Assert.Equal("<level/>", System.IO.File.ReadAllText(written, System.Text.Encoding.Unicode).Trim());
		}
	}

	[Fact]
	public void TheGalleryOpensOnTheFaceblocksAndItsBackButtonReturnsToTheMainMenu()
	{
		using (Game game = new Game())
		{
			string output = game.Run("wait 200; click buttonSelect; wait 60; click buttonGallery; wait 120; dump; click buttonBack; wait 60; dump; quit");
			Assert.DoesNotContain("\nException:", output);
			string[] dumps = output.Split("MainMenu (0, 0)");
			Assert.Equal(3, dumps.Length);
			Assert.Matches("screenGallery \\(0, 0\\) focus=Focused\\n\\s+tabBlock ", dumps[1]);
			Assert.Contains("screenMain (0, 0) focus=Focused", dumps[2]);
			Assert.Contains("screenGallery (0, 0) focus=Unfocused", dumps[2]);
		}
	}
}
