using System;
using Xunit;

// The block kinds of chapter 2 acting by their own code in a plain level each: switches and doors, lasers, mirrors and
// receivers, batteries and antennas, fans and magnets, TNT, triggers, keys, memory blocks and breakable blocks. Most act
// with no input (blocks fall, beams and winds reach their targets, timers run out); the rest by the pad controls: Z
// turns them on, the arrows move the cursor, Space goes or interacts there, C collects.
public class BlockKindsATests
{
	// the pad controls' cursor pushed into the screen's bottom-left cell, then to cell (co, li): a cell is 60/7 frames
	private static string Cursor(int _co, int _li)
	{
		// Both counts aim 0.49 of a cell past the cell's edge, just short of its middle. Cell (2,
		// 1): right = 2.49 * 60 / 7 = 21.3, so 21 frames; up = 1.49 * 60 / 7 = 12.8, so 13 frames.
		int right = (int)Math.Round((_co + 0.49) * 60 / 7);
		int up = (int)Math.Round((_li + 0.49) * 60 / 7);
		// 100 frames of LeftArrow and DownArrow run the cursor into the corner from wherever it
		// was, so every count below starts from the same cell.
		string script = "hold LeftArrow; hold DownArrow; wait 100; release LeftArrow; release DownArrow; hold RightArrow; hold UpArrow";
		// Both arrows are held together, so the shorter one is released first and the other after
		// the difference. For (2, 1), UpArrow is released after 13 frames and RightArrow 8 frames
		// later. The trailing "; " lets the next step follow directly.
		return right < up
			? script + "; wait " + right + "; release RightArrow; wait " + (up - right) + "; release UpArrow; "
			: script + "; wait " + up + "; release UpArrow; wait " + (right - up) + "; release RightArrow; ";
	}

	// opens level N of chapter 2 and runs the script; the dumps, in order, each from the game scene's root
	private static string[] Level(int _level, string _script)
	{
		string output;
		using (Game game = new Game())
		{
			// One click on buttonNextChapter goes from chapter 1 to chapter 2.
			output = game.Run("args -unlock-all; wait 200; click buttonSelect; wait 60; click buttonPlay; wait 300; click buttonNextChapter; wait 300; click level" + _level + "; " + _script + "; quit");
		}
		Assert.Contains("Loading level 'kindsA-" + _level + "'", output);
		// A line starting with "Exception:" fails the test even when every dump looks right.
		Assert.DoesNotContain("\nException:", output);
		// Every dump opens with the root line "main (0, 0)". Part 0 is the output before the first
		// dump and is dropped, so dumps[0] is the first dump.
		return output.Split("\nmain (0, 0)\n")[1..];
	}

	[Fact]
	public void SwitchesPressedByFallingBlocksOrByHandOpenTheirDoors()
	{
		string[] dumps = Level(1, "wait 10; dump; wait 300; dump; key Z; wait 10; " + Cursor(2, 1) + "key Space; wait 200; dump");
		// every door starts closed: its items stand above it
		foreach (string column in new[] { "10.5", "11.5", "13.5" })
			Assert.Contains("DoorItem(Clone) (" + column + ", 5.5)", dumps[0]);
		// the wood fell on the proximity switch, the other wood fell into the ghost switch: both doors opened
		Assert.Contains("Wood(Clone) (7.5, 5.5)", dumps[1]);
		Assert.Contains("m_spriteIconCenter (7.5, 4.5) clip=On", dumps[1]);
		Assert.Contains("Wood(Clone) (8.5, 4.5)", dumps[1]);
		Assert.Contains("m_spriteIconCenter (8.5, 4.5) clip=On", dumps[1]);
		// The prefix leaves y open, so a door at any height still fails the check.
		Assert.DoesNotContain("DoorItem(Clone) (10.5,", dumps[1]);
		Assert.DoesNotContain("DoorItem(Clone) (11.5,", dumps[1]);
		// nothing presses the manual switch until Space on it
		Assert.Contains("DoorItem(Clone) (13.5, 5.5)", dumps[1]);
		// This is checked before Space, so the later On can only come from the press.
		Assert.DoesNotContain("m_spriteIconCenter (5.5, 4.5) clip=On", dumps[1]);
		Assert.Contains("m_spriteIconCenter (5.5, 4.5) clip=On", dumps[2]);
		Assert.DoesNotContain("DoorItem(Clone)", dumps[2]);
	}

	[Fact]
	public void ALaserTurnedByAMirrorReachesTheReceiverThatOpensTheDoor()
	{
		string[] dumps = Level(2, "wait 10; dump; wait 300; dump");
		Assert.Contains("DoorItem(Clone) (11.5, 5.5)", dumps[0]);
		Assert.Contains("FrontSprite (8.5, 4.5) clip=LeftTopGlass", dumps[1]);
		Assert.Contains("m_linksCentralSprite (8.5, 7.5) clip=On", dumps[1]);
		Assert.DoesNotContain("DoorItem(Clone)", dumps[1]);
	}

	[Fact]
	public void ABatteryChargesItsConnectedNeighbourAndAnAntennaBeamActivatesAReceiver()
	{
		string[] dumps = Level(3, "wait 300; dump");
		// the second battery starts uncharged and is charged through the first one's connector; the lone one stays off
		Assert.Contains("m_ledC (6.5, 4.5) clip=On", dumps[0]);
		Assert.Contains("m_ledC (5.5, 6.5) clip=Off", dumps[0]);
		// the antenna's electric beam reaches the receiver above it, which opens the door
		Assert.Contains("m_linksCentralSprite (9.5, 7.5) clip=On", dumps[0]);
		Assert.DoesNotContain("DoorItem(Clone)", dumps[0]);
	}

	[Fact]
	public void AFanBlowsACloudAgainstAStoneAndAMagnetPullsIronToItself()
	{
		string[] dumps = Level(4, "wait 300; dump");
		Assert.Contains("LightSprite (4.5, 4.5) clip=light_on", dumps[0]);
		Assert.Contains("Cloud(Clone) (8.5, 4.5)", dumps[0]);
		Assert.Contains("Stone(Clone) (9.5, 4.5)", dumps[0]);
		Assert.Contains("Iron(Clone) (12.5, 4.5)", dumps[0]);
		Assert.Contains("Magnet(Clone) (13.5, 4.5)", dumps[0]);
	}

	[Fact]
	public void TntLitByALaserBlowsUpATriggerShakesTheCameraKeyAndMemoryAreCollectedABlockBreaksByHand()
	{
		string[] dumps = Level(5, "wait 10; dump; wait 300; dump; key Z; wait 10; " + Cursor(1, 1) + "key Space; wait 40; dump; "
			+ Cursor(2, 1) + "key C; wait 100; " + Cursor(3, 1) + "key C; wait 100; " + Cursor(5, 1) + "key Space; wait 100; dump");
		Assert.Contains("TNT(Clone) (11.5, 4.5)", dumps[0]);
		Assert.Contains("Wood(Clone) (10.5, 4.5)", dumps[0]);
		Assert.Contains("Memory1(Clone) (6.5, 7.5)", dumps[0]);
		// the laser lit the TNT, which blew up with the wood beside it; the memory block fell
		Assert.DoesNotContain("TNT(Clone)", dumps[1]);
		Assert.DoesNotContain("Wood(Clone)", dumps[1]);
		Assert.Contains("Memory1(Clone) (6.5, 4.5)", dumps[1]);
		// Psychobot stepped on the trigger: the camera shakes off the screen's centre
		Assert.Contains("mainCamera (8.5, 6.5)", dumps[1]);
		Assert.Contains("Psychobot - P1 (4.5, 4.5)", dumps[2]);
		// The camera rests at (8.5, 6.5); it is away from there 40 frames after the step.
		Assert.DoesNotContain("mainCamera (8.5, 6.5)", dumps[2]);
		// the key and the memory block went into the HUD's stack, the breakable block broke
		string hud = dumps[3].Substring(dumps[3].IndexOf("InventoryRoot", StringComparison.Ordinal));
		Assert.Contains("Key(Clone)", hud.Substring(0, hud.IndexOf("lvl_root", StringComparison.Ordinal)));
		Assert.Contains("Memory1(Clone)", hud.Substring(0, hud.IndexOf("lvl_root", StringComparison.Ordinal)));
		Assert.DoesNotContain("ManualBreak(Clone)", dumps[3]);
	}
}
