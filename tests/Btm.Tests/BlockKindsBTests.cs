using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Xunit;

// The block kinds of chapter 3 acting by their own code in a plain level each: slimes and the slime recycler, pipes and
// canons, Big Mama, portals and collectors, materials, the inventory cleaner, cogs and decorations. Each level runs
// from the start: with no input slimes walk, blocks fall and beams reach their targets; with the pad controls (Z turns
// them on, the arrows move the cursor, Space acts at its cell) Psychobot rides pipes, canons and portals.
public class BlockKindsBTests
{
	// opens level N of chapter 3 and runs the script; the dumps of the level, in order
	private static string[] Level(int _level, string _script)
	{
		string output;
		using (Game game = new Game())
		{
			output = game.Run("args -unlock-all; wait 200; click buttonSelect; wait 60; click buttonPlay; wait 300; click buttonNextChapter; wait 100; click buttonNextChapter; wait 300; click level" + _level + "; " + _script + "; quit");
		}
		Assert.Contains("Loading level 'kindsB-" + _level + "'", output);
		Assert.DoesNotContain("\nException:", output);
		string[] parts = output.Split("\nlvl_root (0, 0)\n");
		return parts[1..];
	}

	// the pad controls' cursor (the arrows move it 12 pixels a frame over a screen of 720 pixels and _screenh cells)
	// pushed into the bottom-left cell, then to cell (co, li)
	private static string Cursor(int _co, int _li, int _screenh)
	{
		string script = "hold LeftArrow; hold DownArrow; wait 100; release LeftArrow; release DownArrow";
		int right = (int)Math.Round((_co + 0.49) * 60 / _screenh);
		int up = (int)Math.Round((_li + 0.49) * 60 / _screenh);
		if (right > 0)
			script += "; hold RightArrow; wait " + right + "; release RightArrow";
		if (up > 0)
			script += "; hold UpArrow; wait " + up + "; release UpArrow";
		return script + "; ";
	}

	// the x of each actor of that name on the level's layers, in dump order
	private static List<float> Xs(string _dump, string _name)
	{
		List<float> xs = new List<float>();
		foreach (Match m in Regex.Matches(_dump, "\n      " + Regex.Escape(_name) + @" \((-?[0-9.]+), "))
			xs.Add(float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture));
		return xs;
	}

	[Fact]
	public void ASlimeWalksIntoTheRecyclerAndComesOutAsABlockWhileSlimeBlocksAndSlimeGroundStick()
	{
		string[] dumps = Level(1, "wait 60; dump; wait 420; dump");
		// the slime walks away from its cell; the slime block falls from the top along the stones
		Assert.Single(Xs(dumps[0], "Slime(Clone)"));
		Assert.NotEqual(9.5f, Xs(dumps[0], "Slime(Clone)")[0]);
		// the slime is gone into the recycler, thrown out west as a slime block; the other block hangs on the stone beside it
		Assert.Empty(Xs(dumps[1], "Slime(Clone)"));
		Assert.Contains("SlimeBlock(Clone) (5.5, 4.5)", dumps[1]);
		Assert.Contains("SlimeBlock(Clone) (12.5, 6.5)", dumps[1]);
		// the stone splashed with slime on its top carries the slime decoration; the wood fallen on slime ground sticks
		Assert.Matches(@"Stone\(Clone\) \(11.5, 6.5\)\n +visual \(11.5, 6.5\) sprite=0\n +SlimeStick\(Clone\)", dumps[1]);
		Assert.Contains("Wood(Clone) (13.5, 4.5)", dumps[1]);
		Assert.Contains("    BLT_Foreground1 (0, 0)\n    SlimeStick(Clone) (13.68, 3.84)", dumps[1]);
	}

	[Fact]
	public void TheRewindToAMoveMadeWhileTheRecyclerTransformsKeepsTheTransformTimeLeft()
	{
		// Psychobot steps one cell east some frames after the slime went into the recycler, the block comes out, then Z
		string[] dumps = Level(1, "key Z; wait 10; " + Cursor(1, 1, 7) + "wait 94; key Space; wait 70; key Z; wait 10; dump; wait 26; dump");
		// back in its cell with the slime still inside the recycler, which throws it out in the time left, not a whole transform later
		Assert.Contains("\nPsychobot - P1 (3.5, 4.5)", dumps[0]);
		Assert.DoesNotContain("SlimeBlock(Clone) (5.5, 4.5)", dumps[0]);
		Assert.Contains("SlimeBlock(Clone) (5.5, 4.5)", dumps[1]);
	}

	[Fact]
	public void PipesBetweenTwoEntrancesLightUpAndAHangingCanonTakesInTheWoodFallingOnItsMouth()
	{
		string script = "wait 10; dump";
		for (int i = 0; i < 20; i++)
			script += "; wait 5; dump";
		string[] dumps = Level(2, script + "; wait 100; dump");
		// both entrances (turned to open north) are lit, the pipes under the floor bend up to them
		Assert.Contains("visual (6.5, 4.5) clip=west_on", dumps[0]);
		Assert.Contains("visual (10.5, 4.5) clip=west_on", dumps[0]);
		Assert.Contains("AnimSprite (6.5, 3.5) clip=ru", dumps[0]);
		Assert.Contains("AnimSprite (8.5, 3.5) clip=lr", dumps[0]);
		Assert.Contains("AnimSprite (10.5, 3.5) clip=lu", dumps[0]);
		Assert.Single(Xs(dumps[0], "Wood(Clone)"));
		// the wood is drawn in under the canon's shield, then held inside
		Assert.Contains(dumps, d => Regex.IsMatch(d, @"Wood\(Clone\) \(13.5, [0-9.]+\)\n +visual .*\n +AttractShield\(Clone\) .*\n +ShieldTransform .*\n +ShieldCanon "));
		Assert.Empty(Xs(dumps[dumps.Length - 1], "Wood(Clone)"));
		Assert.Contains("Canon(Clone) (13.5, 6.5)", dumps[dumps.Length - 1]);
	}

	[Fact]
	public void PsychobotGoesThroughThePipesIntoACanonThatShootsHimNorthThenTheOtherCanonShootsItsWood()
	{
		string[] dumps = Level(2, "wait 300; key Z; wait 10; " + Cursor(3, 1, 7) + "key Space; wait 100; dump; "
			+ Cursor(8, 1, 7) + "key Space; wait 100; dump; "
			+ Cursor(9, 1, 7) + "hold Space; wait 5; hold UpArrow; wait 30; release Space; wait 2; release UpArrow; wait 100; dump; "
			+ Cursor(10, 3, 7) + "hold Space; wait 5; release Space; wait 15; dump");
		// in at the pipe entrance of column 3, out above the one of column 7
		Assert.Contains("\nPsychobot - P1 (10.5, 5.5)", dumps[0]);
		// beside the canon's mouth, drawn inside, then shot up to the top row
		Assert.Contains("\nPsychobot - P1 (12.5, 4.5)", dumps[1]);
		Assert.Contains("\nPsychobot - P1 (12.5, 9.5)", dumps[2]);
		// the wood inside the other canon is shot up to the top row under the canon's shield
		Assert.Contains("Wood(Clone) (13.5, 9.5)", dumps[3]);
		Assert.Contains("\nCanonShield(Clone) (13.5, 9.5)", dumps[3]);
	}

	[Fact]
	public void BigMamaEatsTheWoodsFallingOnHerAndOpensAnEyeForEachWhileTheSlimeMamaWalks()
	{
		string[] dumps = Level(3, "wait 20; dump; wait 300; dump");
		Assert.Equal(2, Xs(dumps[0], "Wood(Clone)").Count);
		Assert.DoesNotContain("eyeIn", dumps[0]);
		Assert.Empty(Xs(dumps[1], "Wood(Clone)"));
		Assert.Equal(2, Regex.Matches(dumps[1], @"\n +eyeIn ").Count);
		Assert.NotEqual(Xs(dumps[0], "SlimeMama(Clone)")[0], Xs(dumps[1], "SlimeMama(Clone)")[0]);
	}

	[Fact]
	public void PortalsMoveAFallingWoodAndAWalkingSlimeToTheirLinksAndACollectorFilledRevealsTheExit()
	{
		string script = "wait 5; dump";
		for (int i = 0; i < 30; i++)
			script += "; wait 5; dump";
		string[] dumps = Level(4, script);
		string last = dumps[dumps.Length - 1];
		// the wood fell into the portal at column 2 and came out of the one at column 5
		Assert.Contains("Wood(Clone) (5.5, 9.5)", dumps[0]);
		Assert.Contains("Wood(Clone) (8.5, 4.5)", last);
		Assert.DoesNotContain("Wood(Clone) (5.5,", last);
		// the slime walking east onto the portal at column 14 comes out at column 11
		bool jumped = false;
		for (int i = 1; i < dumps.Length; i++)
			jumped |= Xs(dumps[i - 1], "Slime(Clone)")[0] > 17f && Xs(dumps[i], "Slime(Clone)")[0] == 14.5f;
		Assert.True(jumped);
		// the collector took the wood above it and gave way to the exit
		Assert.Contains("BlockCollector(Clone) (10.5, 5.5)", dumps[0]);
		Assert.DoesNotContain("BlockCollector(Clone)", last);
		Assert.Contains("Exit(Clone) (10.5, 5.5)", last);
	}

	[Fact]
	public void PsychobotMovedOntoHisPortalComesOutOfTheLinkedOne()
	{
		string[] dumps = Level(4, "wait 300; key Z; wait 10; dump; " + Cursor(0, 1, 9) + "key Space; wait 60; dump");
		Assert.Contains("\nPsychobot - P1 (3.5, 5.5)", dumps[0]);
		Assert.Contains("\nPsychobot - P1 (7.5, 4.5)", dumps[1]);
	}

	[Fact]
	public void LasersTurnSandToGlassAndIceToCloudTheCleanerTakesAFallenWoodAndTheDecorationsShow()
	{
		string[] dumps = Level(5, "wait 5; dump; wait 300; dump");
		Assert.Contains("Wood(Clone) (7.5, 4.5)", dumps[0]);
		Assert.Contains("Wood(Clone) (15.5, 9.5)", dumps[0]);
		// the beam went through the sand turned to glass and burnt the wood; the ice above it, now a cloud, stays up
		Assert.Contains("Sand(Clone) (5.5, 4.5)", dumps[1]);
		Assert.DoesNotContain("Wood(Clone) (7.5,", dumps[1]);
		Assert.Contains("Ice(Clone) (7.5, 5.5)", dumps[1]);
		// the inventory cleaner's beam took the wood once it stood in it
		Assert.DoesNotContain("Wood(Clone)", dumps[1]);
		// the charged battery turns the cogs of its connector; the decorator spawner shows the item the level picks
		Assert.Matches(@"Battery\(Clone\) \(13.5, 4.5\)\n +visual \(13.5, 4.5\) sprite=0\n +Cogs\(Clone\)", dumps[1]);
		Assert.Contains("m_ledC (13.5, 4.5) clip=On", dumps[1]);
		Assert.Matches(@"Decorator1x1Spawner\(Clone\) \(17.5, 11.5\)\n( +.*\n)* +Decoration1\(Clone\) \(17.7, 11.3\)", dumps[1]);
	}

	[Fact]
	public void APaintBlockBreaksWhenThePadCursorPressesIt()
	{
		string[] dumps = Level(5, "wait 300; key Z; wait 10; dump; " + Cursor(8, 1, 9) + "key Space; wait 30; dump");
		Assert.Contains("Paint(Clone) (11.5, 4.5)", dumps[0]);
		Assert.DoesNotContain("Paint(Clone)", dumps[1]);
		Assert.Contains("\nPsychobot - P1 (3.5, 6.5)", dumps[1]);
	}

	// a paint block's colour is written to its level JSON and read back from the text
	[Fact]
	public void APaintBlocksColourComesBackFromTheLevelText()
	{
		BtmBlockPaint prefab = NewPaint(), painted = NewPaint(), loaded = NewPaint();
		painted.MainColor = new UnityEngine.Color(0.25f, 0.5f, 0.75f, 0.5f);
		Factory.Data.BtmBlockPaint.load(loaded, Boomlagoon.Json.JsonObject.Parse(Factory.Data.BtmBlockPaint.save(painted, prefab).ToString()));
		Assert.Equal(painted.MainColor, loaded.MainColor);
	}

	// a paint block as the palette's prefab holds it
	private static BtmBlockPaint NewPaint()
	{
		UnityEngine.GameObject go = new UnityEngine.GameObject("paint");
		BtmBlockPaint paint = (BtmBlockPaint)Palettes.NewActor(go, typeof(BtmBlockPaint), eMaterial.None);
		Scene.Wire(go);
		return paint;
	}
}
