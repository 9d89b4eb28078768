using System;
using System.IO;
using System.Linq;
using Boomlagoon.Json;
using UnityEngine;
using Xunit;

// Progress from the start: the level end, the pause menu, the save read back by the next start, the rewind and the
// command-line arguments; then the rules they rest on: chapter and level unlocks, the save's JSON round trip.
// The levels are data/levels/end1.json and end2.json, the chapter "Way out", last of data/chapters.json: flat ground,
// Psychobot at cell (1, 1), the exit at (10, 1).
public class ProgressTests
{
	// the first profile's play menu, turned to the chapter "Way out"
	const string ToWayOut = "wait 200; click buttonSelect; wait 60; click buttonPlay; wait 300; "
		+ "click buttonNextChapter; wait 100; click buttonNextChapter; wait 100; click buttonNextChapter; wait 100; "
		+ "click buttonNextChapter; wait 100; click buttonNextChapter; wait 100";

	// the pad's cursor (a key switches to the pad) to the bottom right cell, the exit; a path drawn there and followed
	const string ToExit = "key Space; wait 10; hold RightArrow; hold DownArrow; wait 150; release RightArrow; release DownArrow; "
		+ "wait 30; hold Space; wait 10; release Space; wait 400";

	// the pad's cursor to the top right cell, then to the top left one, Psychobot flying to each
	const string TwoMoves = "key Space; wait 10; hold RightArrow; hold UpArrow; wait 150; release RightArrow; release UpArrow; "
		+ "wait 30; hold Space; wait 10; release Space; wait 200; "
		+ "hold LeftArrow; wait 150; release LeftArrow; wait 30; hold Space; wait 10; release Space; wait 200";

	[Fact]
	public void TheLevelEndShowsTheResultSavesAndTheNextLevelOpens()
	{
		// One Game for the whole test, so the save stays between the runs and is readable after
		// them.
		using (Game game = new Game())
		{
			// a new profile: the chapter is unlocked from the play menu (its condition is none), its first level opened
			string output = game.Run(ToWayOut + "; click buttonCurrentChapter; wait 300; click level1; wait 300; "
				+ ToExit + "; dump; click buttonNext; wait 300; dump; quit");
			Assert.DoesNotContain("\nException:", output);
			Assert.Contains("unlock chapter chapterEnd", output);
			// Each dump holds one "MonoBehaviourProxy (0, 0)" line: two dumps, three pieces.
			string[] dumps = output.Split("MonoBehaviourProxy (0, 0)");
			Assert.Equal(3, dumps.Length);

			// the result page: the level's title, its buttons; the one achievement granted shown by its popup
			string end = dumps[1].Substring(dumps[1].IndexOf("\nLevelEnd (0, 0)"));
			Assert.Matches("levelTitle \\(.*\\) text=\"4-1 Way out\"", end);
			foreach (string button in new[] { "buttonNext", "buttonRetry", "buttonMainMenu" })
				Assert.Contains(button, end);
			Assert.Contains("ACHIEVEMENT UNLOCKED UNLOCK_ALL_MUSIC_TRACKS", output);
			// The popup's label is two lines below the popup itself.
			Assert.Matches("popup \\(.*\\n.*\\n\\s+label \\(.*\\) text=\"Music lover\"", dumps[1]);

			// next: the second level, the page gone
			Assert.Contains("Loading level 'end2'", output);
			Assert.DoesNotContain("\nLevelEnd (0, 0)", dumps[2]);
			Assert.Contains("text=\"4-2 Way out again\"", dumps[2]);

			// saved: the exit reached, the next level unlocked, the music track and the achievement
			JsonObject save = Save(game);
			// end1's exit was reached. end2 is Played, opened by Next.
			Assert.Equal(new[] { LevelState.ExitReached, LevelState.Played }, LevelStates(save, 0, "chapterEnd"));
			// The save stores enums as numbers, hence the cast through int.
			Assert.Equal(MusicTrackState.Unlocked, (MusicTrackState)(int)Items(Get(Profile(save, 0), "musicTracks"))[0]);
			Assert.True(Completed(save, "unlockAllMusicTracks"));
		}
	}

	[Fact]
	public void TheLevelEndRetriesTheLevelOrGoesBackToThePlayMenu()
	{
		using (Game game = new Game())
		{
			string output = game.Run("args -unlock-all; " + ToWayOut + "; click level1; wait 300; "
				+ ToExit + "; click buttonRetry; wait 300; " + ToExit + "; click buttonMainMenu; wait 300; dump; click level2; wait 300; quit");
			Assert.DoesNotContain("\nException:", output);
			// Splitting gives one piece more than the matches, hence the - 1.
			Assert.Equal(2, output.Split("Loading level 'end1'").Length - 1);
			Assert.Equal(2, output.Split("scene 'LevelEnd' loaded").Length - 1);
			string menu = output.Substring(output.LastIndexOf("MonoBehaviourProxy (0, 0)"));
			Assert.DoesNotContain("\nLevelEnd (0, 0)", menu);
			Assert.DoesNotContain("Exit(Clone)", menu);
			Assert.Contains("screenPlay (0, 0) focus=Focused", menu);
			// and its buttons answer: the next level opens
			Assert.Contains("Loading level 'end2'", menu);
		}
	}

	[Fact]
	public void EscapePausesTheLevelAndTheInGameMenuResumesRestartsOrGoesBackToTheMenu()
	{
		using (Game game = new Game())
		{
			// ToExit runs while paused: its keys must not reach the level.
			string output = game.Run("args -unlock-all; " + ToWayOut + "; click level1; wait 300; key Escape; wait 100; " + ToExit + "; dump; "
				+ "click buttonResume; wait 100; dump; key Escape; wait 100; click buttonRetry; wait 200; "
				+ "click buttonPause; wait 100; click buttonMainMenu; wait 300; dump; click level2; wait 300; quit");
			Assert.DoesNotContain("\nException:", output);
			string[] dumps = output.Split("MonoBehaviourProxy (0, 0)");
			Assert.Equal(4, dumps.Length);

			// paused: the menu over the level, with the level's title; Psychobot does not move to the exit
			Assert.Contains("\nIngameMenu (0, 0)", dumps[1]);
			Assert.Contains("text=\"4-1 Way out\"", dumps[1].Substring(dumps[1].IndexOf("\nIngameMenu (0, 0)")));
			Assert.Contains("\nPsychobot - P1 (4.5, 4.5)", dumps[1]);
			Assert.DoesNotContain("scene 'LevelEnd'", output);

			// resumed
			Assert.DoesNotContain("\nIngameMenu (0, 0)", dumps[2]);
			Assert.Contains("Exit(Clone)", dumps[2]);

			// restarted, paused by the in-game button, then back to the play menu
			Assert.Equal(2, output.Split("Loading level 'end1'").Length - 1);
			// Three loads: Escape, Escape again, then the pause button.
			Assert.Equal(3, output.Split("scene 'IngameMenu' loaded").Length - 1);
			Assert.DoesNotContain("\nIngameMenu (0, 0)", dumps[3]);
			Assert.DoesNotContain("Exit(Clone)", dumps[3]);
			Assert.Contains("screenPlay (0, 0) focus=Focused", dumps[3]);
			Assert.Contains("Loading level 'end2'", dumps[3]);

			// the pad's Start (Escape) held: the menu opens once and stays open
			output = game.Run("args -unlock-all; " + ToWayOut + "; click level1; wait 300; hold Escape; wait 100; dump; quit");
			// Holding Escape loads the menu once; it does not toggle it each frame.
			Assert.Equal(1, output.Split("scene 'IngameMenu' loaded").Length - 1);
			Assert.Contains("\nIngameMenu (0, 0)", output.Split("MonoBehaviourProxy (0, 0)")[1]);
		}
	}

	[Fact]
	public void TheSaveWrittenOnQuitIsReadBackByTheNextStart()
	{
		using (Game game = new Game())
		{
			// A new profile. The dump before the chapter's click shows the title "???".
			string first = game.Run(ToWayOut + "; dump; click buttonCurrentChapter; wait 300; click level1; wait 300; " + ToExit + "; quit");
			Assert.Contains("creating new GameSave data", first);
			Assert.Matches("\\s title \\(.*\\) text=\"\\?\\?\\?\"", first);

			// the play menu opens on the last chapter played, open, its first level done and the second new
			string second = game.Run("wait 200; click buttonSelect; wait 60; click buttonPlay; wait 300; dump; quit");
			Assert.DoesNotContain("creating new GameSave data", second);
			Assert.DoesNotContain("\nException:", second);
			// Each slice depends on level1, level2 and level3 appearing in that order in the dump.
			string play = second.Substring(second.IndexOf("screenPlay (0, 0) focus=Focused"));
			Assert.Contains("text=\"Way out\"", play);
			string level1 = play.Substring(play.IndexOf("level1 ("), play.IndexOf("level2 (") - play.IndexOf("level1 ("));
			string level2 = play.Substring(play.IndexOf("level2 ("), play.IndexOf("level3 (") - play.IndexOf("level2 ("));
			Assert.Contains("text=\"4-1\"", level1);
			Assert.DoesNotContain("iconNew", level1);
			Assert.Contains("text=\"4-2\"", level2);
			Assert.Contains("iconNew", level2);
		}
	}

	[Fact]
	public void ABrokenSaveFileStartsANewProfile()
	{
		using (Game game = new Game())
		{
			// -unlock-all writes a save where chapterEnd's first exit is reached. Its text is then
			// cut short.
			game.Run("args -unlock-all; wait 200; click buttonSelect; wait 60; quit");
			string path = SavePath(game);
			Assert.Equal(LevelState.ExitReached, LevelStates(Save(game), 0, "chapterEnd")[0]);
			File.WriteAllText(path, "{ \"version\": 1, \"profiles\": [ { broken");

			string output = game.Run("wait 200; click buttonSelect; wait 60; quit");
			// The parse error is logged and a new profile follows, so this test does not require
			// an exception-free output.
			Assert.Contains("Exception: System.FormatException", output);
			Assert.Contains("creating new GameSave data", output);
			// Both Locked: the second run has no -unlock-all, so nothing of the old save survives.
			Assert.Equal(new[] { LevelState.Locked, LevelState.Locked }, LevelStates(Save(game), 0, "chapterEnd"));
		}
	}

	[Fact]
	public void TheRewindKeyUndoesPsychobotsMovesOneByOne()
	{
		using (Game game = new Game())
		{
			string output = game.Run("args -unlock-all; " + ToWayOut + "; click level1; wait 300; " + TwoMoves
				+ "; dump; key Z; wait 60; dump; key Z; wait 60; dump; key Z; wait 60; dump; quit");
			Assert.DoesNotContain("\nException:", output);
			string[] dumps = output.Split("MonoBehaviourProxy (0, 0)");
			Assert.Equal(5, dumps.Length);
			// cells (0, 6), (10, 6), then (1, 1) where it started; nothing older to undo
			Assert.Contains("\nPsychobot - P1 (3.5, 9.5)", dumps[1]);
			Assert.Contains("\nPsychobot - P1 (13.5, 9.5)", dumps[2]);
			Assert.Contains("\nPsychobot - P1 (4.5, 4.5)", dumps[3]);
			// A third rewind at the start changes nothing.
			Assert.Contains("\nPsychobot - P1 (4.5, 4.5)", dumps[4]);
		}
	}

	[Fact]
	public void UnlockAllOpensEveryChapterOfTheFirstProfileOnly()
	{
		using (Game game = new Game())
		{
			string output = game.Run("args -unlock-all; wait 200; click buttonSelect; wait 60; click buttonPlay; wait 300; dump; quit");
			Assert.Contains("unlockAllDebug: 0", output);
			Assert.Matches("\\s title \\(.*\\) text=\"Chapter 1\"", output);
			JsonObject save = Save(game);
			foreach (JsonValue chapter in Items(Get(Profile(save, 0), "chapters")))
				Assert.True((int)Get(chapter.Object, "state") >= (int)ChapterState.Unlocked);
			Assert.All(LevelStates(save, 0, "chapter1"), s => Assert.Equal(LevelState.ExitReached, s));
			// The second profile is left as it was.
			Assert.All(LevelStates(save, 1, "chapter1"), s => Assert.Equal(LevelState.Locked, s));
		}
	}

	[Fact]
	public void ClearAchievementsTakesBackTheAchievementsOfTheSave()
	{
		using (Game game = new Game())
		{
			game.Run("args -unlock-all; " + ToWayOut + "; click level1; wait 300; " + ToExit + "; quit");
			Assert.True(Completed(Save(game), "unlockAllFaceblocks"));

			string output = game.Run("args -clear-achievements; wait 200; quit");
			Assert.Contains("clearing achievements...", output);
			// All four are cleared, not only the one completed.
			foreach (string name in new[] { "unlockAllFaceblocks", "unlockAllMayaPictures", "unlockAllMusicTracks", "repairRobot4" })
				Assert.False(Completed(Save(game), name));
			// the progress stays
			Assert.Equal(LevelState.ExitReached, LevelStates(Save(game), 0, "chapterEnd")[0]);
		}
	}

	[Fact]
	public void SafeModeSetsTheScreenSizeAndLeavesTheSavedQualityAside()
	{
		using (Game game = new Game())
		{
			string output = game.Run("args -safe -screen-width 800 -screen-height 600; wait 200; click buttonSelect; wait 60; dump; quit");
			Assert.DoesNotContain("\nException:", output);
			Assert.Contains("safe mode: True", output);
			Assert.Contains("force width to 800", output);
			Assert.Contains("force height to 600", output);
			// Safe mode skips applying the saved quality level.
			Assert.DoesNotContain("apply quality level", output);
			// the mouse still finds the buttons on the smaller screen
			Assert.Contains("screenMain (0, 0) focus=Focused", output);
		}

		// A new Game, so a new save and no arguments: the quality level is applied.
		using (Game game = new Game())
			Assert.Contains("apply quality level '0'", game.Run("wait 10; quit"));
	}

	// The rules: chapters appear, unlock and are repaired by the counts of the whole profile.

	[Fact]
	public void AChapterAppearsThenUnlocksByItsConditionsAndIsRepairedAtFifteenMemoryBlocks()
	{
		// It appears at 3 memory blocks and unlocks with 1 bonus key. Only the first count, and
		// later the last argument, take part here.
		ChapterSave chapter = Chapter(ChapterType.Game, 5, ChapterUnlockCondition.MemoryBlockCount, 3, ChapterUnlockCondition.BonusKeyCount, 1);
		// Two blocks are too few even with the last argument true.
		chapter.checkUnlock(2, 0, 0f, true);
		Assert.Equal(ChapterState.Hidden, chapter.state);
		chapter.checkUnlock(3, 0, 0f, false);
		Assert.Equal(ChapterState.Locked, chapter.state);

		// No bonus key: refused. One key unlocks the chapter and opens its first level only.
		Assert.False(chapter.unlockIfConditionMet(3, 0, 0f, true));
		Assert.Equal(ChapterState.Locked, chapter.state);
		Assert.True(chapter.unlockIfConditionMet(3, 1, 0f, false));
		Assert.Equal(ChapterState.Unlocked, chapter.state);
		Assert.Equal(new[] { LevelState.Unlocked, LevelState.Locked, LevelState.Locked, LevelState.Locked, LevelState.Locked }, chapter.levels.Select(l => l.state));

		// fourteen blocks of its own: still unlocked; fifteen: repaired
		for (int i = 0; i < 14; i++)
			chapter.levels[i / 3].memoryBlockUnlocks[i % 3] = true;
		// Both the passed count and the chapter's own flags stand at 14. At 617 both are 15.
		chapter.checkUnlock(14, 1, 0f, false);
		Assert.Equal(ChapterState.Unlocked, chapter.state);
		chapter.levels[4].memoryBlockUnlocks[2] = true;
		chapter.checkUnlock(15, 1, 0f, false);
		Assert.Equal(ChapterState.Repaired, chapter.state);
	}

	[Fact]
	public void CinematicsOpenAsSoonAsTheyAppearAndTheLastChapterNeedsAFullCompletion()
	{
		ChapterSave cinematic = Chapter(ChapterType.Cinematic, 0, ChapterUnlockCondition.IntroViewed, 0, ChapterUnlockCondition.None, 0);
		// A false last argument keeps a cinematic hidden whatever the counts. A true one unlocks
		// it at once, skipping Locked.
		cinematic.checkUnlock(99, 9, 1f, false);
		Assert.Equal(ChapterState.Hidden, cinematic.state);
		cinematic.checkUnlock(0, 0, 0f, true);
		Assert.Equal(ChapterState.Unlocked, cinematic.state);

		ChapterSave last = Chapter(ChapterType.Game, 1, ChapterUnlockCondition.None, 0, ChapterUnlockCondition.Completion100Percent, 0);
		last.checkUnlock(0, 0, 0f, false);
		Assert.Equal(ChapterState.Locked, last.state);
		// 0.99 completion is refused, however high the counts.
		Assert.False(last.unlockIfConditionMet(120, 8, 0.99f, true));
		Assert.True(last.unlockIfConditionMet(0, 0, 1f, false));
		// a one level chapter is Big Mama's: never repaired by blocks
		last.checkUnlock(120, 8, 1f, true);
		Assert.Equal(ChapterState.Unlocked, last.state);
	}

	[Fact]
	public void LevelsOpenOneAfterTheOtherUpToTheFirstExitNotReached()
	{
		ChapterSave chapter = Chapter(ChapterType.Game, 4, ChapterUnlockCondition.None, 0, ChapterUnlockCondition.None, 0);
		chapter.state = ChapterState.Unlocked;
		chapter.levels[0].state = LevelState.ExitReached;
		chapter.levels[1].state = LevelState.ExitReached;
		chapter.levels[3].state = LevelState.ExitReached;
		chapter.levels[3].memoryBlockUnlocks[0] = true;
		// Levels open in turn up to the first one not reached. Level 3, past that gap, is locked
		// again and its memory block dropped.
		chapter.sanityCheck();
		Assert.Equal(new[] { LevelState.ExitReached, LevelState.ExitReached, LevelState.Unlocked, LevelState.Locked }, chapter.levels.Select(l => l.state));
		Assert.Equal(0, chapter.levels[3].memoryBlockCount);

		// a locked chapter keeps nothing open
		chapter.state = ChapterState.Locked;
		chapter.sanityCheck();
		Assert.All(chapter.levels, l => Assert.Equal(LevelState.Locked, l.state));
	}

	// The rules: the save's JSON round trip.

	[Fact]
	public void ASavedChapterGivesItsProgressToTheLevelsStillInTheChapter()
	{
		ChapterSave saved = Chapter(ChapterType.Game, 3, ChapterUnlockCondition.None, 0, ChapterUnlockCondition.None, 0);
		saved.state = ChapterState.Repaired;
		saved.levels[0].state = LevelState.ExitReached;
		saved.levels[0].memoryBlockUnlocks = new[] { true, true };
		saved.levels[2].state = LevelState.Played;
		saved.levels[2].id = "removed";

		// the chapter of the game now: levels game1, game2, game3, game4 ("game3" is new, the saved "removed" is gone)
		ChapterSave chapter = Chapter(ChapterType.Game, 4, ChapterUnlockCondition.None, 0, ChapterUnlockCondition.None, 0);
		// Through text and back, so the parse is exercised too. Levels are matched by id:
		// "removed" has no match, and game2 to game4 take no saved state.
		chapter.synchronize(new JsonValue(JsonObject.Parse(saved.toJson().ToString())));
		Assert.Equal(ChapterState.Repaired, chapter.state);
		Assert.Equal(new[] { LevelState.ExitReached, LevelState.Locked, LevelState.Locked, LevelState.Locked }, chapter.levels.Select(l => l.state));
		// The saved two flags fill the first two of the level's three. The third stays false.
		Assert.Equal(new[] { true, true, false }, chapter.levels[0].memoryBlockUnlocks);
	}

	[Fact]
	public void AchievementsKeepTheirCompletionInTheSaveAndTheirNamesFromTheTable()
	{
		AchievementTable table = ScriptableObject.CreateInstance<AchievementTable>();
		// Every AchievementData field gets its field name as id and name.
		foreach (System.Reflection.FieldInfo f in typeof(AchievementTable).GetFields())
			if (f.FieldType == typeof(AchievementData))
				f.SetValue(table, new AchievementData { id = f.Name, name = f.Name });
		table.useRewind25Times.name = "Second thoughts";
		AchievementProfile profile = new AchievementProfile();
		profile.init();
		profile.useRewind25Times.completed = true;

		// Assigning a JsonValue to an AchievementProfile requires an implicit conversion between
		// them.
		AchievementProfile back = new JsonValue(JsonObject.Parse(profile.toJson().ToString()));
		// Completion comes from the save, names from the table.
		back.init(table);
		Assert.True(back.useRewind25Times.completed);
		Assert.Equal("Second thoughts", back.useRewind25Times.name);
		Assert.Equal(1, back.unlockedCount);
		// the Steam group is not an achievement of the game's list
		Assert.Equal(29, back.achievements.Length);
		Assert.DoesNotContain(back.joinTheSteamGroup, back.achievements);
	}

	// a chapter of that kind with its levels "<id>1".."<id>N"
	static ChapterSave Chapter(ChapterType _type, int _levels, ChapterUnlockCondition _appear, int _appearCount, ChapterUnlockCondition _unlock, int _unlockCount)
	{
		// Level names are id + number, such as "game1", and synchronize matches levels by these
		// names.
		string id = _type == ChapterType.Game ? "game" : "intro";
		BtmLevelChapter game = new BtmLevelChapter { id = id, type = _type, appearCondition = _appear, appearItemCount = _appearCount, unlockCondition = _unlock, unlockItemCount = _unlockCount };
		// Only the name is read here; the content "{}" is empty JSON.
		game.Levels = Enumerable.Range(1, _levels).Select(i => new TextAsset("{}") { name = id + i }).ToArray();
		ChapterSave chapter = new ChapterSave();
		chapter.init(game);
		return chapter;
	}

	// the save file the game wrote in the game's save folder
	static string SavePath(Game _game)
	{
		// Single: exactly one save file anywhere under the folder, or the call throws.
		return Directory.GetFiles(_game.saveFolder, "tetrobot.sav", SearchOption.AllDirectories).Single();
	}

	static JsonObject Save(Game _game)
	{
		return JsonObject.Parse(File.ReadAllText(SavePath(_game)));
	}

	static JsonObject Profile(JsonObject _save, int _index)
	{
		return Items(Get(_save, "profiles"))[_index].Object;
	}

	static LevelState[] LevelStates(JsonObject _save, int _profile, string _chapter)
	{
		foreach (JsonValue chapter in Items(Get(Profile(_save, _profile), "chapters")))
			if ((string)Get(chapter.Object, "id") == _chapter)
				return Items(Get(chapter.Object, "levels")).Select(l => (LevelState)(int)Get(l.Object, "state")).ToArray();
		throw new ArgumentException(_chapter);
	}

	static bool Completed(JsonObject _save, string _achievement)
	{
		return (bool)Get(Get(Get(_save, "achievements").Object, _achievement).Object, "completed");
	}

	static JsonValue Get(JsonObject _json, string _key)
	{
		JsonValue value;
		// A missing key fails with the key's name as the message.
		Assert.True(_json.TryGetValue(_key, out value), _key);
		return value;
	}

	static JsonValue[] Items(JsonValue _array)
	{
		// Copied into an array so callers can index it and use LINQ on it.
		return Enumerable.Range(0, _array.Array.Length).Select(i => _array.Array[i]).ToArray();
	}
}
