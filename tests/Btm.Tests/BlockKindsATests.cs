using System;
using Xunit;

// The block kinds of chapter 2 acting by their own code in a plain level each: switches and doors, lasers, mirrors and
// receivers, batteries and antennas, fans and magnets, TNT and falling memory blocks. Each level runs from the start
// with no input: blocks fall, beams and winds reach their targets, timers run out.
public class BlockKindsATests
{
	// opens level N of chapter 2 and runs the script; the dumps of the level, in order
	private static string[] Level(int _level, string _script, out string _output)
	{
		using (Game game = new Game())
		{
			_output = game.Run("args -unlock-all; wait 200; click buttonSelect; wait 60; click buttonPlay; wait 300; click buttonNextChapter; wait 300; click level" + _level + "; " + _script + "; quit");
		}
		Assert.Contains("Loading level 'kindsA-" + _level + "'", _output);
		Assert.DoesNotContain("\nException:", _output);
		string[] parts = _output.Split("\nlvl_root (0, 0)\n");
		return parts[1..];
	}

	[Fact]
	public void SwitchesPressedByFallingBlocksOpenTheirDoorsAndAnUntouchedSwitchKeepsItsDoorClosed()
	{
		string[] dumps = Level(1, "wait 10; dump; wait 300; dump", out _);
		// every door starts closed: its items stand above it
		foreach (string column in new[] { "10.5", "11.5", "13.5" })
			Assert.Contains("DoorItem(Clone) (" + column + ", 5.5)", dumps[0]);
		// the wood fell on the proximity switch, the other wood fell into the ghost switch: both doors opened
		Assert.Contains("Wood(Clone) (7.5, 5.5)", dumps[1]);
		Assert.Contains("m_spriteIconCenter (7.5, 4.5) clip=On", dumps[1]);
		Assert.Contains("Wood(Clone) (8.5, 4.5)", dumps[1]);
		Assert.Contains("m_spriteIconCenter (8.5, 4.5) clip=On", dumps[1]);
		Assert.DoesNotContain("DoorItem(Clone) (10.5,", dumps[1]);
		Assert.DoesNotContain("DoorItem(Clone) (11.5,", dumps[1]);
		// nobody pressed the manual switch
		Assert.Contains("DoorItem(Clone) (13.5, 5.5)", dumps[1]);
	}

	[Fact]
	public void ALaserTurnedByAMirrorReachesTheReceiverThatOpensTheDoor()
	{
		string[] dumps = Level(2, "wait 10; dump; wait 300; dump", out _);
		Assert.Contains("DoorItem(Clone) (11.5, 5.5)", dumps[0]);
		Assert.Contains("FrontSprite (8.5, 4.5) clip=LeftTopGlass", dumps[1]);
		Assert.Contains("m_linksCentralSprite (8.5, 7.5) clip=On", dumps[1]);
		Assert.DoesNotContain("DoorItem(Clone)", dumps[1]);
	}

	[Fact]
	public void ABatteryChargesItsConnectedNeighbourAndAnAntennaBeamActivatesAReceiver()
	{
		string[] dumps = Level(3, "wait 300; dump", out _);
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
		string[] dumps = Level(4, "wait 300; dump", out _);
		Assert.Contains("LightSprite (4.5, 4.5) clip=light_on", dumps[0]);
		Assert.Contains("Cloud(Clone) (8.5, 4.5)", dumps[0]);
		Assert.Contains("Stone(Clone) (9.5, 4.5)", dumps[0]);
		Assert.Contains("Iron(Clone) (12.5, 4.5)", dumps[0]);
		Assert.Contains("Magnet(Clone) (13.5, 4.5)", dumps[0]);
	}

	[Fact]
	public void ALaserLightsTntThatBlowsUpWithTheWoodBesideItWhileAMemoryBlockFalls()
	{
		string[] dumps = Level(5, "wait 10; dump; wait 300; dump", out _);
		Assert.Contains("TNT(Clone) (9.5, 4.5)", dumps[0]);
		Assert.Contains("Wood(Clone) (10.5, 4.5)", dumps[0]);
		Assert.Contains("Memory1(Clone) (11.5, 7.5)", dumps[0]);
		Assert.DoesNotContain("TNT(Clone)", dumps[1]);
		Assert.DoesNotContain("Wood(Clone)", dumps[1]);
		Assert.Contains("Memory1(Clone) (11.5, 4.5)", dumps[1]);
		Assert.Contains("Key(Clone) (5.5, 4.5)", dumps[1]);
		Assert.Contains("ManualBreak(Clone) (12.5, 4.5)", dumps[1]);
	}
}
