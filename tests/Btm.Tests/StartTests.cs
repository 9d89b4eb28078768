/*
 * Drives the game as a whole through Game, which runs a script of semicolon-separated commands
 * (wait, click, key, set, args, add, dump, quit) and returns its log as one string that each test
 * searches. A dump prints the scene tree, one object per line with its name, a pair in parentheses
 * and fields such as focus, value or text, indented under its parent. Where one Game runs twice,
 * the second run is the next start and reads back what the first saved. Splitting the log on a
 * root name counts dumps: two dumps give three parts, and part 0 is the log before the first.
 */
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
			// Part 1 holds the dump taken on the title screen, part 2 the one taken after the
			// click, so a third dump or a missing one fails here.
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
			// The settings are only changed here; whether they were kept is checked in the second
			// run below.
			string output = game.Run("wait 200; click buttonSelect; wait 60; click buttonOptions; wait 60; set musicVolume 0.3; quit");
			// The first run must log no "set:" line from its set command before the second run is
			// trusted to read the value back.
			Assert.DoesNotContain("set:", output);
			output = game.Run("wait 200; click buttonSelect; wait 60; click buttonOptions; wait 60; dump; quit");
			Assert.DoesNotContain("\nException:", output);
			Assert.Contains("pageAudio (0, 0)", output);
			// The newline on both sides makes the value exactly 0.3, so a line such as value=0.35
			// does not match.
			Assert.Matches(@"\n +musicVolume \(.*\) value=0.3\n", output);
		}
	}

	[Fact]
	public void TheCreditsOfTheChapterListPlayToTheirEndAndUnload()
	{
		using (Game game = new Game())
		{
			// Without -unlock-all the later chapters would stay locked; the four buttonNextChapter
			// clicks move to the chapter whose buttonCurrentChapter starts the credits.
			string output = game.Run("args -unlock-all; wait 200; click buttonSelect; wait 60; click buttonPlay; wait 300; "
				+ "click buttonNextChapter; wait 100; click buttonNextChapter; wait 100; click buttonNextChapter; wait 100; "
				+ "click buttonNextChapter; wait 100; click buttonCurrentChapter; wait 400; dump; quit");
			Assert.DoesNotContain("\nException:", output);
			Assert.Contains("scene 'Credits' activating", output);
			Assert.Contains("onSequenceFinished cinematic", output);
			// Only the text from the last dump's root onward is kept; if that root never appears,
			// LastIndexOf gives -1 and Substring throws, failing the test.
			string dump = output.Substring(output.LastIndexOf("MonoBehaviourProxy (0, 0)"));
			// The leading newline matches Credits only as a root of the tree, so the check is that
			// its scene was unloaded.
			Assert.DoesNotContain("\nCredits (0, 0)", dump);
			Assert.Contains("screenPlay (0, 0) focus=Focused", dump);
		}
	}

	/// <summary>
	/// The shared prefix that brings a fresh start from the title screen to the options screen.
	/// </summary>
	const string ToOptions = "wait 200; click buttonSelect; wait 60; click buttonOptions; wait 60";

	[Fact]
	public void TheGraphicsLanguageAndControlsOptionsAreReadBackByTheNextStart()
	{
		using (Game game = new Game())
		{
			// The graphics pages are confirmed with applyButton; the language and controls
			// settings are set without it and must still be saved by quit.
			string output = game.Run(ToOptions + "; click buttonNextPage; wait 30; set qualitySlider 1; set vsyncCheckbox true; click applyButton; "
				+ "click buttonNextPage; wait 30; set ratioPopup 4:3; set resolutionPopup 1024 x 768; set fullscreen true; click applyButton; "
				+ "click buttonNextPage; wait 30; set languagePopup French; click buttonNextPage; wait 30; set disableGamepadCheckbox true; quit");
			Assert.DoesNotContain("set:", output);
			output = game.Run(ToOptions + "; click buttonNextPage; wait 30; dump; click buttonNextPage; wait 30; dump; "
				+ "click buttonNextPage; wait 30; dump; click buttonNextPage; wait 30; dump; quit");
			Assert.DoesNotContain("\nException:", output);
			// These are regular expressions, so the parentheses of each dump line are escaped.
			foreach (string kept in new[] { "qualityLabel \\(.*\\) text=\"Custom\"", "vsyncCheckbox \\(.*\\) value=True", "resolutionPopup \\(.*\\) value=\"1024 x 768\"",
				"fullscreen \\(.*\\) value=True", "languagePopup \\(.*\\) value=\"French\"", "disableGamepadCheckbox \\(.*\\) value=True" })
				Assert.Matches(kept, output);
		}
	}

	[Fact]
	public void TheCheatOfTheOptionsUnlocksTheLevelsOfTheProfile()
	{
		using (Game game = new Game())
		{
			// buttonPrevPage from the first options page reaches the page holding unlockAll;
			// buttonBack returns to the main menu before opening the chapter list.
			string output = game.Run(ToOptions + "; click buttonPrevPage; wait 30; click unlockAll; click buttonBack; wait 60; click buttonPlay; wait 300; dump; quit");
			Assert.Contains("unlock all", output);
			Assert.Matches("levelName \\(.*\\) text=\"1-5\"", output);
		}
	}

	[Fact]
	public void AButtonBoundInTheControlsPageDrivesTheMenusAfterTheNextStart()
	{
		using (Game game = new Game())
		{
			// the pad's eighteen inputs asked in turn: A, the ninth, on Return, the right shoulder, the sixteenth, on P
			string keys = string.Join("; ", Array.ConvertAll("A B C D E F G H Return J K L M N O P Q R".Split(' '), k => "key " + k));
			// Two buttonPrevPage clicks reach the controls page, and the keys are then fed in the
			// order the pad's inputs are asked.
			string output = game.Run(ToOptions + "; click buttonPrevPage; wait 30; click buttonPrevPage; wait 30; click buttonConfigure; wait 2; " + keys + "; wait 5; quit");
			// 13 is Unity's KeyCode value of Return.
			Assert.Contains("ButtonA --> 13", output);
			// Return switches to the pad, P turns the gallery to its next tab
			output = game.Run("wait 200; click buttonSelect; wait 60; click buttonGallery; wait 120; key Return; wait 5; key P; wait 30; dump; quit");
			Assert.Contains("switch to ControlScheme.Classic", output);
			// tabMaya must be the first child listed under the focused gallery screen.
			Assert.Matches("screenGallery \\(0, 0\\) focus=Focused\\n\\s+tabMaya ", output);
		}
	}

	[Fact]
	public void TestWwwListsTheLevelServerAndDownloadsItsFirstLevel()
	{
		using (Game game = new Game())
		{
			// The server folder lives in this Game's save folder and holds one XML level and one
			// text file beside it.
			string server = System.IO.Path.Combine(game.saveFolder, "server");
			System.IO.Directory.CreateDirectory(server);
			System.IO.File.WriteAllText(System.IO.Path.Combine(server, "first level.xml"), "<level/>");
			System.IO.File.WriteAllText(System.IO.Path.Combine(server, "notes.txt"), "");
			string output = game.Run("wait 5; add TestWWW; wait 2; key UpArrow; wait 10; quit");
			Assert.Contains("Trying to download the level: http://studio.example/TAC/Levels/first%20level.xml", output);
			// The downloaded level is written under the save folder's .config path, in its levels
			// folder.
			string written = System.IO.Path.Combine(game.saveFolder, ".config", "Tetrobot and Co", "levels", "first level.xml");
			// BtmUtil.GetBytes writes the string's UTF-16 characters
			Assert.Equal("<level/>", System.IO.File.ReadAllText(written, System.Text.Encoding.Unicode).Trim());
		}
	}

	[Fact]
	public void TestLevelSwitherLoadsTheGameSceneAloneOnAClick()
	{
		using (Game game = new Game())
		{
			string output = game.Run("args -unlock-all; wait 200; click buttonSelect; wait 60; click buttonPlay; wait 300; click level1; wait 300; add TestLevelSwither; wait 2; key Mouse0; wait 60; dump; quit");
			Assert.DoesNotContain("\nException:", output);
			// the scenes loaded so far go with the level and the switcher; the game scene starts again
			string[] starts = output.Split("Start Main");
			Assert.Equal(3, starts.Length);
			// lvl_root must stand alone on a line at the root of the tree.
			Assert.Contains("\nlvl_root (0, 0)\n", starts[2]);
			Assert.DoesNotContain("screen_0_0", starts[2]);
			Assert.DoesNotContain("TestLevelSwither", starts[2]);
		}
	}

	[Fact]
	public void TheGalleryOpensOnTheFaceblocksTurnsItsPagesOnThePadAndItsBackButtonReturnsToTheMainMenu()
	{
		using (Game game = new Game())
		{
			string output = game.Run("wait 200; click buttonSelect; wait 60; click buttonGallery; wait 120; key Z; key Keypad6; wait 60; dump; click buttonBack; wait 60; dump; quit");
			Assert.DoesNotContain("\nException:", output);
			string[] dumps = output.Split("MainMenu (0, 0)");
			Assert.Equal(3, dumps.Length);
			// tabBlock must be the first child listed under the focused gallery screen.
			Assert.Matches("screenGallery \\(0, 0\\) focus=Focused\\n\\s+tabBlock ", dumps[1]);
			// the pad's right on the cross turns to the next spread
			Assert.Contains("text=\"- 3 / ", dumps[1]);
			Assert.Contains("screenMain (0, 0) focus=Focused", dumps[2]);
			Assert.Contains("screenGallery (0, 0) focus=Unfocused", dumps[2]);
		}
	}

	[Fact]
	public void GalleryEntriesAreLockedOnANewProfileAndUnlockedByTheSaveWhereAMusicSlotPlaysItsTrack()
	{
		const string ToGallery = "wait 200; click buttonSelect; wait 60; click buttonGallery; wait 120";
		// A profile started without -unlock-all, so every gallery entry is still locked.
		using (Game game = new Game())
		{
			string output = game.Run(ToGallery + "; dump; click buttonMusic; wait 60; dump; quit");
			// The first entry under tabBlock must show its locked child.
			Assert.Matches("tabBlock \\(0, 0\\)\\n\\s+\\w+ \\(0, 0\\)\\n\\s+locked ", output);
			Assert.Matches("track1 \\(.*\\n\\s+label \\(.*\\) text=\"\\?\\?\\?\"", output);
		}
		using (Game game = new Game())
		{
			// A second Game, started with -unlock-all, visits the robot tab and plays the first
			// music slot.
			string output = game.Run("args -unlock-all; " + ToGallery + "; dump; click buttonRobot; wait 60; dump; click buttonMusic; wait 60; click buttonPlay; wait 60; dump; quit");
			Assert.DoesNotContain("\nException:", output);
			Assert.Matches("tabBlock \\(0, 0\\)\\n\\s+\\w+ \\(0, 0\\)\\n\\s+unlocked ", output);
			// Chapter 1 shows as repaired with all 15 of its 15 memory blocks.
			Assert.Matches("chapter1 \\(0, 0\\)\\n\\s+repaired .*\\n\\s+memoryBlockCountLabel \\(.*\\) text=\"15 / 15\"", output);
			Assert.Contains("play track Level", output);
			Assert.Contains("music (0, 0) playing=Level", output);
		}
	}
}
