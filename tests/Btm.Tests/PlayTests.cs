using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;

// Playing chapter 1 from the keyboard: the play menu, a move, a collect, a reject, the exit; then the rules they rest on.
// The keyboard stands in for the pad: a pad button (Z, the rewind button) switches the game to its pad controls, the
// arrows move the pad cursor, Space draws a path to the cursor's cell, C collects and X rejects toward the cursor's side.
public class PlayTests
{
	// the play menu, chapter 1, one of its levels, and the pad controls on
	private static string Open(int _level)
	{
		// -unlock-all opens every level. Key Z is the pad button that turns on the pad controls.
		return "args -unlock-all; wait 200; click buttonSelect; wait 60; click buttonPlay; wait 300; click level" + _level + "; wait 300; key Z; wait 10";
	}

	// the pad cursor pushed into the screen's bottom-left cell, then moved to cell (co, li): it runs 12 pixels a frame,
	// and a cell is a seventh of the 720 pixels of the screen's height
	private static string Cursor(int _co, int _li)
	{
		// A cell is 720 / 7 pixels and the cursor runs 12 pixels a frame, so a cell takes 60 / 7
		// frames. The 0.49 aims just short of the cell's middle. For co = 3: 3.49 × 60 / 7 ≈ 29.9,
		// so 30 frames = 360 pixels, inside the cell's 308.6 to 411.4.
		int right = (int)Math.Round((_co + 0.49) * 60 / 7);
		int up = (int)Math.Round((_li + 0.49) * 60 / 7);
		// 100 frames is 1200 pixels, more than the screen's height, so the cursor starts from the
		// corner whatever its position.
		string script = "hold LeftArrow; hold DownArrow; wait 100; release LeftArrow; release DownArrow";
		if (right > 0)
			script += "; hold RightArrow";
		if (up > 0)
			script += "; hold UpArrow";
		int done = 0;
		// Both keys are held together, and the one with fewer frames is released first. Each wait
		// is the difference, so every key is held exactly its frames. For right = 30 and up = 21:
		// wait 21, release UpArrow, wait 9, release RightArrow.
		foreach (var (frames, key) in right <= up ? new[] { (right, "RightArrow"), (up, "UpArrow") } : new[] { (up, "UpArrow"), (right, "RightArrow") })
		{
			// A key with no frames was never held, so it needs no release.
			if (frames <= 0)
				continue;
			script += "; wait " + (frames - done) + "; release " + key;
			done = frames;
		}
		return script;
	}

	private static string Play(string _script)
	{
		using (Game game = new Game())
		{
			// Every play ends with a dump of the final state, which LastDump looks for.
			string output = game.Run(_script + "; dump; quit");
			// Any exception the game logs fails the test.
			Assert.DoesNotContain("\nException:", output);
			return output;
		}
	}

	// the last dump: the game scene's root and what follows it
	private static string LastDump(string _output)
	{
		// Each dump begins with the scene's root line "main (0, 0)". The +1 drops the newline
		// before it.
		int at = _output.LastIndexOf("\nmain (0, 0)\n", StringComparison.Ordinal);
		Assert.True(at >= 0, "no dump");
		return _output.Substring(at + 1);
	}

	// the names and positions of the objects under the first object of that name, e.g. "Wood(Clone) (8.5, 4.5)"
	private static List<string> Under(string _dump, string _parent)
	{
		List<string> result = new List<string>();
		string[] lines = _dump.Split('\n');
		int depth = -1;
		foreach (string line in lines)
		{
			// Depth is the count of leading spaces, and children sit two spaces deeper than their
			// parent.
			int indent = line.Length - line.TrimStart(' ').Length;
			if (depth < 0)
			{
				// Only the first object of that name is read.
				if (line.TrimStart(' ').StartsWith(_parent + " ("))
					depth = indent;
				continue;
			}
			// The subtree ends at a blank line or at a line no deeper than the parent.
			if (line.Trim().Length == 0 || indent <= depth)
				break;
			if (indent == depth + 2)
				result.Add(Regex.Match(line.Trim(), @"^.*?\(-?[0-9.]+, -?[0-9.]+\)").Value);
		}
		return result;
	}

	private static string Psychobot(string _dump)
	{
		// Multiline makes ^ match at each line start, so only an unindented line counts. The
		// result is empty when no such line exists.
		return Regex.Match(_dump, @"^Psychobot - P1 \(([^)]*)\)", RegexOptions.Multiline).Groups[1].Value;
	}

	// the level's blocks: what stands on the physics layer of the screen, but for the ground and the void
	private static List<string> Blocks(string _dump)
	{
		return Under(_dump, "BLT_Physics").FindAll(b => !b.StartsWith("Ground(") && !b.StartsWith("Void"));
	}

	// the blocks the HUD's stack holds (an empty stack is hidden)
	private static List<string> Inventory(string _dump)
	{
		// Only the cloned blocks are kept, with their positions cut off.
		return Under(_dump, "AlimentaryStack").FindAll(b => b.Contains("(Clone)")).ConvertAll(b => b.Substring(0, b.IndexOf(" (")));
	}

	// ---- the jobs

	[Fact]
	public void ThePlayMenuListsChapterOneAndOpensItsFirstLevel()
	{
		// The dump comes before the click on level1, so everything before the loading line is the
		// menu.
		string output = Play("args -unlock-all; wait 200; click buttonSelect; wait 60; click buttonPlay; wait 300; dump; click level1; wait 300");
		int level = output.IndexOf("Loading level 'level1'", StringComparison.Ordinal);
		Assert.True(level > 0);
		string menu = output.Substring(0, level);
		Assert.Contains("text=\"Chapter 1\"", menu);
		for (int i = 1; i <= 5; i++)
			Assert.Matches("levelName \\([^)]*\\) text=\"1-" + i + "\"", menu);
		string dump = LastDump(output);
		Assert.Matches("levelTitle \\(.*\\) text=\"1-1 First steps\"", dump);
		Assert.Equal("4.5, 4.5", Psychobot(dump));
		Assert.Equal(new[] { "Wood(Clone) (8.5, 4.5)" }, Blocks(dump));
		Assert.Empty(Inventory(dump));
	}

	[Fact]
	public void TheKeyboardMovesPsychobotToTheCursorCell()
	{
		// As the asserts show, cell (co, li) lies at world (co + 3.5, li + 3.5) on the first
		// screen: (3, 2) is (6.5, 5.5).
		string output = Play(Open(1) + "; " + Cursor(3, 2) + "; key Space; wait 150");
		Assert.Contains("switch to ControlScheme.Classic", output);
		Assert.Equal("6.5, 5.5", Psychobot(LastDump(output)));
	}

	[Fact]
	public void CollectTakesTheBlockFromTheLevelIntoTheHudStack()
	{
		// Cell (5, 1) is the wood at (8.5, 4.5). A collect leaves Psychobot where he stands.
		string dump = LastDump(Play(Open(1) + "; " + Cursor(5, 1) + "; key C; wait 100"));
		Assert.Empty(Blocks(dump));
		Assert.Equal(new[] { "Wood(Clone)" }, Inventory(dump));
		Assert.Equal("4.5, 4.5", Psychobot(dump));
	}

	[Fact]
	public void RejectPutsTheBlockBackInTheLevelOnTheCursorSide()
	{
		// collected from the east, rejected to the west: it slides to the screen's edge
		string dump = LastDump(Play(Open(2) + "; " + Cursor(3, 1) + "; key C; wait 100; " + Cursor(0, 1) + "; key X; wait 100"));
		// Cell 0 is x = 3.5, the screen's left edge.
		Assert.Contains("Wood(Clone) (3.5, 4.5)", Blocks(dump));
		Assert.Empty(Inventory(dump));
	}

	[Fact]
	public void OnANewProfileChapterTwoStaysHiddenUntilChapterOnesMemoryBlockIsBroughtToTheExit()
	{
		// Each level end's Next opens the following level, and key Z is pressed there again, as in
		// Open.
		string next = "; click buttonNext; wait 300; key Z; wait 10; ";
		// There is no -unlock-all here: a new profile. The first dump, turned to chapter 2, is the
		// one the menu asserts read.
		string output = Play("wait 200; click buttonSelect; wait 60; click buttonPlay; wait 300; click buttonNextChapter; wait 100; dump; "
			+ "click buttonCurrentChapter; wait 100; click buttonPrevChapter; wait 100; click buttonCurrentChapter; wait 200; click level1; wait 300; key Z; wait 10; "
			+ Cursor(5, 1) + "; key C; wait 100; " + Cursor(9, 1) + "; key Space; wait 300" + next
			+ Cursor(3, 1) + "; key C; wait 100; " + Cursor(0, 1) + "; key X; wait 100; " + Cursor(6, 1) + "; key C; wait 100; " + Cursor(9, 1) + "; key Space; wait 300" + next
			+ Cursor(10, 1) + "; hold RightArrow; wait 30; release RightArrow; key Space; wait 200; " + Cursor(7, 3) + "; key Space; wait 150; "
			+ Cursor(8, 3) + "; hold Space; wait 5; hold RightArrow; wait 30; release Space; wait 2; release RightArrow; wait 150; " + Cursor(8, 1) + "; key Space; wait 300" + next
			+ Cursor(5, 1) + "; key C; wait 200; " + Cursor(9, 1) + "; key Space; wait 300" + next
			// level 1-5: its memory block (column 6) collected on the way to the exit
			+ Cursor(4, 1) + "; key C; wait 100; " + Cursor(0, 1) + "; key X; wait 100; " + Cursor(3, 1) + "; key Space; wait 150; "
			+ Cursor(6, 1) + "; key C; wait 100; " + Cursor(7, 1) + "; key C; wait 200; " + Cursor(9, 1) + "; key Space; wait 300; "
			+ "click buttonNext; wait 600; click buttonNextChapter; wait 100; click buttonCurrentChapter; wait 200");
		// hidden with its condition, a memory block: a click does not open it
		string menu = output.Substring(0, output.IndexOf("Loading level 'level1'", StringComparison.Ordinal));
		Assert.Contains("onCurrentChapter 2 : chapter2 (Hidden)", menu);
		// The lazy group crosses indented lines from the hidden robot to its unlock label, whose
		// count is 1.
		Assert.Matches(@"hiddenRobotPrefab\(Clone\) .*\n( +.*\n)*? +unlockLabel .* text=""x 1""", menu);
		Assert.DoesNotContain("unlock chapter chapter2", menu);
		// the five levels played, the memory block brought to the last exit: it shows, then opens on a click
		Assert.Equal(5, Regex.Matches(output, "scene 'LevelEnd' loaded").Count);
		// Searched only after the menu text, so the show comes from the final visit.
		Assert.Contains("show chapter chapter2", output.Substring(menu.Length));
		Assert.Contains("unlock chapter chapter2", output);
	}

	// ---- the rules the jobs rest on

	[Fact]
	public void AMoveIsRefusedWhenWallsCloseTheWay()
	{
		// the exit of level 1 lies behind a wall whose gap the wood plugs
		string output = Play(Open(1) + "; " + Cursor(9, 1) + "; key Space; wait 200");
		// A refused move leaves Psychobot in place and reaches no level end.
		Assert.Equal("4.5, 4.5", Psychobot(LastDump(output)));
		Assert.DoesNotContain("scene 'LevelEnd' loaded", output);
	}

	[Fact]
	public void MovesStayOnThePsychobotsScreenAndACanonCarriesHimOntoTheNextOne()
	{
		// level 3 has a second screen on the right: the cursor stops at the first one's edge, and so does the psychobot;
		// the canon above him takes him in and shoots him east over the void into the second screen, against its stones;
		// the camera follows, the second screen becomes the level's, and its exit is in reach
		string output = Play(Open(3) + "; " + Cursor(10, 1) + "; hold RightArrow; wait 30; release RightArrow; key Space; wait 200; dump; "
			+ Cursor(7, 3) + "; key Space; wait 150; " + Cursor(8, 3) + "; hold Space; wait 5; hold RightArrow; wait 30; release Space; wait 2; release RightArrow; wait 150; dump; "
			+ Cursor(8, 1) + "; key Space; wait 300");
		// Two dumps in the script plus the closing one give four pieces. Piece 0 is the output
		// before the first dump.
		string[] dumps = output.Split("\nmain (0, 0)\n");
		Assert.Equal(4, dumps.Length);
		// 13.5 is cell 10, the first screen's last column.
		Assert.Equal("13.5, 4.5", Psychobot(dumps[1]));
		Assert.Contains("mainCamera (8.5, 6.5)", dumps[1]);
		Assert.Contains("\n  screen_0_0 ", dumps[1]);
		Assert.DoesNotContain("screen_1_0", dumps[1]);
		// The camera moves 17 units, from 8.5 to 25.5, one screen to the east.
		Assert.Equal("23.5, 6.5", Psychobot(dumps[2]));
		Assert.Contains("mainCamera (25.5, 6.5)", dumps[2]);
		Assert.Contains("\n  screen_1_0 ", dumps[2]);
		Assert.DoesNotContain("screen_0_0", dumps[2]);
		Assert.Contains("Stone(Clone) (24.5, 6.5)", dumps[2]);
		Assert.Contains("Exit(Clone) (28.5, 4.5)", dumps[2]);
		Assert.Equal("28.5, 4.5", Psychobot(dumps[3]));
		Assert.Contains("scene 'LevelEnd' loaded", output);
	}

	[Fact]
	public void AFullInventoryRefusesACollect()
	{
		// level 2 holds one block: the wood is in, so the stone stays
		string dump = LastDump(Play(Open(2) + "; " + Cursor(3, 1) + "; key C; wait 100; " + Cursor(6, 1) + "; key C; wait 100"));
		Assert.Equal(new[] { "Wood(Clone)" }, Inventory(dump));
		Assert.Equal(new[] { "Stone(Clone) (9.5, 4.5)" }, Blocks(dump));
	}

	[Fact]
	public void BlocksFallWhenTheirSupportIsCollected()
	{
		// level 4: wood, iron, stone and glass stand in a tower; the wood at its foot goes, the rest falls one cell
		string dump = LastDump(Play(Open(4) + "; " + Cursor(5, 1) + "; key C; wait 200"));
		// Each block stands one cell lower than before. The order is the dump's.
		Assert.Equal(new[] { "Iron(Clone) (8.5, 4.5)", "Stone(Clone) (8.5, 5.5)", "Glass(Clone) (8.5, 6.5)" }, Blocks(dump));
		Assert.Equal(new[] { "Wood(Clone)" }, Inventory(dump));
	}
}
