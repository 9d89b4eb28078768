using System;
using System.IO;
using UnityEngine;
using Xunit;

// The rules of the game's small types that jobs rest on: the rewind's circular list, the audio preferences,
// the array helpers of the achievements, the pad's axes taken as buttons. The path finder needs a running level
// (BtmMain, the player manager) and is covered through a loaded level.
public class RuleTypesTests
{
	[Fact]
	public void CircularListWrapsOnceFullSoTheRewindCanStartItsKeyFramesAgainAtZero()
	{
		// Capacity 3 with four adds: an index stays valid up to the last add, but it reads the
		// slot at that index modulo the capacity.
		var list = new CircularList<string>(3);
		for (int i = 0; i < 4; i++)
		{
			list.add("frame" + i);
		}

		// the fourth key frame took the slot of the first: the rewind, restarted at key frame 0, reads it there
		Assert.Equal("frame3", list[0]);
		// Index 3 reads slot 3 % 3 = 0, the same entry as index 0; index 4 throws although a slot
		// exists for it.
		Assert.Equal("frame3", list[3]);
		Assert.Equal("frame2", list[2]);
		Assert.Throws<ArgumentOutOfRangeException>(() => list[4]);
	}

	[Fact]
	public void CircularListTruncateDropsTheTailAndTheNextAddTakesThatIndex()
	{
		// the rewind: key frames 0..3 saved, undo loads 3 and truncates at 3, the next key frame is 3 again
		var list = new CircularList<string>(8);
		for (int i = 0; i < 4; i++)
		{
			list.add("key" + i);
		}
		Assert.Equal("key3", list[3]);
		list.truncate(3);
		// truncate(3) keeps indices 0..2 only, so index 3 throws until the next add fills it.
		Assert.Throws<ArgumentOutOfRangeException>(() => list[3]);
		Assert.Equal("key2", list[2]);

		list.add("new3");
		Assert.Equal("new3", list[3]);
		Assert.Throws<ArgumentOutOfRangeException>(() => list[4]);

		// a second undo without a new key frame goes one further back
		list.truncate(2);
		Assert.Throws<ArgumentOutOfRangeException>(() => list[2]);
		Assert.Equal("key1", list[1]);
	}

	static string UniqueKey(string _name)
	{
		// never the player's own save folder; a folder another test chose is kept
		if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("BTM_SAVE_DIR")))
		{
			Environment.SetEnvironmentVariable("BTM_SAVE_DIR", Path.Combine(Path.GetTempPath(), "btm-test-" + Guid.NewGuid().ToString("N")));
		}
		// A new Guid per call gives each pref its own key, so a value left by another test never
		// hides the default.
		return "Test/" + _name + "/" + Guid.NewGuid().ToString("N");
	}

	[Fact]
	public void PreferencesGiveTheirDefaultUntilSetThenTheValueKeptInPlayerPrefs()
	{
		string muteKey = UniqueKey("Mute");
		var mute = new PlayerPrefsUtility.BoolPref(muteKey, true);
		Assert.True(mute);
		mute.value = false;
		Assert.False(mute);
		// The fallback 7 shows the key was written: false is stored as 0, true as 1.
		Assert.Equal(0, PlayerPrefs.GetInt(muteKey, 7));
		mute.value = true;
		Assert.Equal(1, PlayerPrefs.GetInt(muteKey, 7));
		Assert.False(new PlayerPrefsUtility.BoolPref(UniqueKey("Mute"), false));

		string volumeKey = UniqueKey("Volume");
		var volume = new PlayerPrefsUtility.FloatPref(volumeKey, 0.65f);
		Assert.Equal(0.65f, (float)volume);
		volume.value = 0.3f;
		Assert.Equal(0.3f, PlayerPrefs.GetFloat(volumeKey, 1f));
		Assert.Equal(0.3f, (float)new PlayerPrefsUtility.FloatPref(volumeKey, 1f)); // another pref on the same key reads it back
	}

	[Fact]
	public void ArrayHelpersRemoveTheFirstMatchCountAndCompareAPrefix()
	{
		string[] names = { "a", "b", "c", "b" };
		ArrayExtensions.remove(ref names, "b");
		// Only the first "b" is removed; the later one stays.
		Assert.Equal(new[] { "a", "c", "b" }, names);
		string[] before = names;
		ArrayExtensions.remove(ref names, "z");
		// With no match the array is not replaced, so the reference stays the same.
		Assert.Same(before, names);

		Assert.Equal(2, new[] { 1, 2, 3, 4 }.count(i => i % 2 == 0));
		Assert.Equal(0, new int[0].count(i => true));

		// Only the first two elements are compared, so the differing tails don't matter.
		Assert.True(new[] { 1, 2, 3 }.isContentEqual(new[] { 1, 2, 9, 9 }, 2));
		Assert.False(new[] { 1, 2, 3 }.isContentEqual(new[] { 1, 5, 3 }, 3));
		// A count past the shorter array gives false rather than throwing.
		Assert.False(new[] { 1, 2 }.isContentEqual(new[] { 1, 2, 3 }, 3));
	}

	// a pad stick bound as a button (what the controls page takes from a pad): each side of the axis is its own button
	[Fact]
	public void APadAxisPushedPastItsThresholdPressesTheButtonOfItsSideOnly()
	{
		BtmGamepadManager pad = new GameObject("pad").AddComponent<BtmGamepadManager>();
		// Update is non-public, so each call through reflection runs one update of the pad.
		System.Reflection.MethodInfo update = typeof(BtmGamepadManager).GetMethod("Update", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
		EngineLoop.SetAxis("Axis3", -0.8f);
		update.Invoke(pad, null);
		Assert.True(pad.getButtonDown(InputAxisAsButton.Axis3Negative));
		Assert.False(pad.getButton(InputAxisAsButton.Axis3Positive));
		Assert.Equal((KeyCode)InputAxisAsButton.Axis3Negative, pad.anyGamepadInput());
		// 0.3 lies under the threshold that -0.8 passed, so the negative side reports its release
		// and the positive side stays up.
		EngineLoop.SetAxis("Axis3", 0.3f);
		update.Invoke(pad, null);
		Assert.True(pad.getButtonUp(InputAxisAsButton.Axis3Negative));
		Assert.False(pad.getButton(InputAxisAsButton.Axis3Positive));
	}
}
