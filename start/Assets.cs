/*
 * Builds the game's data assets in code from the data folder, from JSON files and level files
 * named in them. GameplayTable creates the table, fills its chapters and achievements, then lets
 * Palettes.Table add the palettes and settings. Chapters makes one music tracklist and one silent
 * ambiance tracklist, shares each across its fields, then builds each chapter from its JSON
 * object. Get marks required keys and throws on a missing one; optional keys go through
 * TryGetValue and keep the field's default when absent. SetField writes non-public serialized
 * fields and is also used by Menus and Palettes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Boomlagoon.Json;
using UnityEngine;

// The game's asset files, built in code: the gameplay table, its palettes and the chapters read from data/.
public static class Assets
{
	public static BtmGameplayTable GameplayTable(string _dataFolder)
	{
		BtmGameplayTable table = ScriptableObject.CreateInstance<BtmGameplayTable>();
		table.m_defaultChapters = Chapters(_dataFolder);
		table.achievements = Achievements(_dataFolder);
		Palettes.Table(table);
		return table;
	}

	// data/chapters.json: the chapters, each with its level files
	public static BtmLevelChapters Chapters(string _dataFolder)
	{
		BtmLevelChapters chapters = ScriptableObject.CreateInstance<BtmLevelChapters>();
		JsonObject json = JsonObject.Parse(File.ReadAllText(Path.Combine(_dataFolder, "chapters.json")));
		JsonArray list = (JsonArray)Get(json, "chapters");
		chapters.Chapters = new BtmLevelChapter[list.Length];
		// the music of the levels: one track, a clip that loops
		AudioNodes track = ScriptableObject.CreateInstance<AudioNodes>();
		track.name = "Level";
		track.type = AudioNodes.Type.BackgroundMusic;
		// The clip is 60 * 44100 = 2,646,000 sample frames at 44100 Hz, so one minute in two
		// channels, not streamed.
		track.nodes = new List<AudioNode> { new AudioNode { type = AudioNode.AudioNodeType.Loop, clips = new[] { AudioClip.Create("Level", 60 * 44100, 2, 44100, false) } } };
		MusicTracklist music = ScriptableObject.CreateInstance<MusicTracklist>();
		music.items = new List<TracklistItem> { new TracklistItem { track = track } };
		chapters.musicTracksForGallery = new[] { new BtmLevelChapters.MusicTrack { name = "Level", track = track } };
		// This one tracklist instance also becomes each chapter's Tracklist below, so a change to
		// it reaches every one of them.
		chapters.DefaultTracklist = chapters.LevelKeyTracklist = music;
		// the ambiance: a silent track of its own (the player makes its track an effect)
		MusicTracklist ambiance = ScriptableObject.CreateInstance<MusicTracklist>();
		AudioNodes silent = ScriptableObject.CreateInstance<AudioNodes>();
		silent.nodes = new List<AudioNode>();
		ambiance.items = new List<TracklistItem> { new TracklistItem { track = silent } };
		// All three ambiance fields hold the same tracklist, whose only track has an empty node
		// list.
		chapters.AmbiantTrackListMeca = chapters.AmbiantTrackListSlime = chapters.AmbiantTrackListWater = ambiance;
		JsonArray maya = (JsonArray)Get(json, "mayaUnlocks");
		chapters.mayaUnlocks = new int[maya.Length];
		// JSON numbers are read as doubles and truncated toward zero by the cast, so 3.9 becomes
		// 3; the same holds for the counts below.
		for (int i = 0; i < maya.Length; i++)
			chapters.mayaUnlocks[i] = (int)(double)maya[i];
		for (int i = 0; i < list.Length; i++)
		{
			JsonObject c = (JsonObject)list[i];
			BtmLevelChapter chapter = new BtmLevelChapter();
			chapter.id = (string)Get(c, "id");
			chapter.title = (string)Get(c, "title");
			// Enum.Parse here is case-sensitive and throws ArgumentException on an unknown name; a
			// missing "type" throws FormatException from Get first.
			chapter.type = (ChapterType)Enum.Parse(typeof(ChapterType), (string)Get(c, "type"));
			JsonValue value;
			if (c.TryGetValue("appear", out value))
				chapter.appearCondition = (ChapterUnlockCondition)Enum.Parse(typeof(ChapterUnlockCondition), (string)value);
			if (c.TryGetValue("appearCount", out value))
				chapter.appearItemCount = (int)(double)value;
			if (c.TryGetValue("unlock", out value))
				chapter.unlockCondition = (ChapterUnlockCondition)Enum.Parse(typeof(ChapterUnlockCondition), (string)value);
			if (c.TryGetValue("unlockCount", out value))
				chapter.unlockItemCount = (int)(double)value;
			if (c.TryGetValue("levelLabelFormat", out value))
				chapter.levelLabelFormat = (string)value;
			if (c.TryGetValue("scene", out value))
				chapter.cinematicScene = new LoadableScene { name = (string)value };
			// A chapter that is neither cinematic nor a letter gets no timeline prefab.
			if (chapter.isCinematic)
				chapter.timelinePrefab = ChapterPrefab<MenuChapterCinematic>(chapter.id);
			else if (chapter.isLetter)
				chapter.timelinePrefab = ChapterPrefab<MenuChapterLetter>(chapter.id);
			// A chapter without "levels" gets empty arrays, not null.
			JsonArray levels = c.TryGetValue("levels", out value) ? (JsonArray)value : new JsonArray();
			chapter.Levels = new TextAsset[levels.Length];
			chapter.FriendlyNames = new string[levels.Length];
			for (int l = 0; l < levels.Length; l++)
			{
				string file = (string)levels[l];
				// Paths are relative to the data folder, and the name drops folder and extension,
				// so "levels/a1.txt" gives "a1". Files with the same base name in different
				// folders end up with the same name.
				chapter.Levels[l] = new TextAsset(File.ReadAllText(Path.Combine(_dataFolder, file))) { name = Path.GetFileNameWithoutExtension(file) };
				chapter.FriendlyNames[l] = chapter.Levels[l].name;
			}
			chapter.Tracklist = music;
			chapters.Chapters[i] = chapter;
		}
		return chapters;
	}

	// data/achievements.json: the id, name and description of each achievement of the table, by its field name
	public static AchievementTable Achievements(string _dataFolder)
	{
		AchievementTable table = ScriptableObject.CreateInstance<AchievementTable>();
		JsonObject json = JsonObject.Parse(File.ReadAllText(Path.Combine(_dataFolder, "achievements.json")));
		// GetFields() returns only public fields. A field of another type, or one without a key in
		// the JSON, keeps its default; JSON keys that match no field are ignored.
		foreach (System.Reflection.FieldInfo f in typeof(AchievementTable).GetFields())
		{
			JsonValue value;
			if (f.FieldType != typeof(AchievementData) || !json.TryGetValue(f.Name, out value))
				continue;
			JsonObject a = (JsonObject)value;
			f.SetValue(table, new AchievementData { id = (string)Get(a, "id"), name = (string)Get(a, "name"), description = (string)Get(a, "description"), iconLocked = new Texture2D(1, 1), iconUnlocked = new Texture2D(1, 1) });
		}
		return table;
	}

	// the keys of the gamepad profile: the keyboard stands in for the pad
	public static BtmInputProfile InputProfile(bool _gamepad)
	{
		BtmInputProfile profile = ScriptableObject.CreateInstance<BtmInputProfile>();
		GamepadMappings m = new GamepadMappings();
		// Without a gamepad the mappings stay as a new GamepadMappings holds them.
		if (_gamepad)
		{
			m.leftThumbLeft.input = KeyCode.LeftArrow;
			m.leftThumbRight.input = KeyCode.RightArrow;
			m.leftThumbDown.input = KeyCode.DownArrow;
			m.leftThumbUp.input = KeyCode.UpArrow;
			m.dpadLeft.input = KeyCode.Keypad4;
			m.dpadRight.input = KeyCode.Keypad6;
			m.A.input = KeyCode.Space;
			m.B.input = KeyCode.X;
			m.X.input = KeyCode.C;
			m.Y.input = KeyCode.Z;
			m.back.input = KeyCode.Backspace;
			m.start.input = KeyCode.Escape;
			m.leftShoulder.input = KeyCode.Q;
			m.rightShoulder.input = KeyCode.E;
			m.leftTrigger.input = KeyCode.A;
			m.rightTrigger.input = KeyCode.D;
		}
		profile.defaultMappings = m;
		return profile;
	}

	// a serialized private field, set as the asset loader does (declared by the class or one of its bases)
	public static void SetField(object _target, string _field, object _value)
	{
		// DeclaredOnly with a walk up the base types is needed because GetField does not return a
		// private field declared by a base class. The most derived declaration wins, and the
		// search stops at the first match.
		for (Type t = _target.GetType(); t != null; t = t.BaseType)
		{
			System.Reflection.FieldInfo f = t.GetField(_field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.DeclaredOnly);
			if (f != null)
			{
				f.SetValue(_target, _value);
				return;
			}
		}
		// Reached only when no type in the chain declares the name.
		throw new MissingFieldException(_target.GetType().Name, _field);
	}

	// the robot or timeline piece of a chapter in the play menu: a prefab
	private static T ChapterPrefab<T>(string _name) where T : Component
	{
		T component = Scene.Prefab(_name).AddComponent<T>();
		Scene.Wire(component, 0);
		return component;
	}

	/// <summary>
	/// A required key: a missing one stops the build with a FormatException such as "missing
	/// 'title'".
	/// </summary>
	public static JsonValue Get(JsonObject _json, string _key)
	{
		JsonValue value;
		if (!_json.TryGetValue(_key, out value))
			throw new FormatException("missing '" + _key + "'");
		return value;
	}
}
