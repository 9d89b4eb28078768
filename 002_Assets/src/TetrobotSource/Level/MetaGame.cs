/*
 * Holds per-level context and fixed campaign numbers. A campaign LevelInfo comes from a chapter
 * and level save and derives its goal. A test LevelInfo takes an explicit goal, context and
 * workshop id, with both indices at -1. LevelInfo also collects pictures and achievements unlocked
 * during the level. MetaGame gathers counts, completion weights and shortcuts to the gameplay
 * table's chapters and block palette.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelInfo
{
	public int chapterIndex = default(int);
	public ChapterSave chapterSave = default(ChapterSave);
	public int levelIndex = default(int);
	public LevelSave levelSave = default(LevelSave);
	public LevelGoal levelGoal = default(LevelGoal);
	public List<int> mayaPicturesUnlocked = new List<int>();
	public int robotPictureUnlocked = -1;
	public List<int> achievementsUnlocked = new List<int>();
	public LevelContext levelContext;
	public ulong workshopId;

	public LevelInfo ()
	{
	}

	// create using the info from the main campaign
	public LevelInfo (int _chapterIndex, ChapterSave _chapterSave, int _levelIndex, LevelSave _levelSave)
	{
		chapterIndex = _chapterIndex;
		chapterSave = _chapterSave;
		levelIndex = _levelIndex;
		levelSave = _levelSave;
		computeGoal();
        levelContext = LevelContext.None;

	}

	// create based on test info
	public LevelInfo (LevelContext _context, LevelGoal _goal, ulong _workshopId)
	{
		chapterIndex = -1;
		levelIndex = -1;
		levelGoal = _goal;
		levelContext = _context;
		workshopId = _workshopId;
	}

	public void computeGoal ()
	{
		// A big mama chapter overrides the level index; otherwise index 5 is the bonus key level,
		// e.g. level 5 gives BonusKey and level 2 gives Normal.
		levelGoal =  chapterSave.isBigMamaChapter ? LevelGoal.BigMama
												  : ((levelIndex == MetaGame.bonusLevelIndex) ? LevelGoal.BonusKey : LevelGoal.Normal);
	}

	public bool isBonusLevel
	{
		get
		{
			return levelGoal == LevelGoal.BonusKey;
		}
	}

	public bool nextIsBonusLevel
	{
		// True at index 4, levelsPerChapter minus 2, the level just before bonus index 5.
		get { return (levelIndex == (MetaGame.levelsPerChapter - 2)); }
	}

	public LevelInfo clone ()
	{
		// The saves stay shared, but both lists are copied, so unlocks added to the copy leave
		// this one unchanged.
		LevelInfo copy = (LevelInfo)MemberwiseClone();
		copy.mayaPicturesUnlocked = new List<int>(mayaPicturesUnlocked);
		copy.achievementsUnlocked = new List<int>(achievementsUnlocked);
		return copy;
	}
}

public static class MetaGame
{
	public const int levelsPerChapter = 6; // number of levels in a chapter (including big mama level and bonus level)
	public const int memoryBlocksPerLevel = 3;

	public const float completionLevelExit = 0.004f;
	public const float completionMemoryBlock = 0.004f;
	public const float completionMemoryBar = 0.004f;
	public const float completionBonusLevelKey = 0.012f;
	public const float completionBigMama = 0.02f;

	public const int normalLevelsPerChapter = 5;
	public const int officialChapterCount = 8;
	public const int bigMamaCount = 3;
	public const int bonusLevelIndex = 5;

	/// <summary>
	/// 5 levels × 8 chapters × 3 blocks gives 120 memory blocks; the bar count below gives 40.
	/// </summary>
	public const int maxMemoryBlockCount = normalLevelsPerChapter * officialChapterCount * memoryBlocksPerLevel;
	public const int maxMemoryBarCount = normalLevelsPerChapter * officialChapterCount;
	public const float completionTotal = 1.0000001f;
	/// <summary>
	/// Traced from the per-item weights: each of 5 levels gives 0.004 exit, 3 × 0.004 memory blocks
	/// and 0.004 bar, 0.1 in all. The bonus level's exit and key add 0.016, for 0.116.
	/// </summary>
	public const float completionChapterNormal = 0.11600001f;
	public const float completionChapterNoBonus = 0.10000001f;
	/// <summary>
	/// 0.02 big mama plus one 0.004 exit; 8 × 0.116 + 3 × 0.024 adds up to the total of 1.
	/// </summary>
	public const float completionChapterBigMama = 0.024f;

	public static BtmLevelChapters table { get { return BtmMain.Instance.GameplayTable.m_defaultChapters; } }
	public static BtmBlockPalette blockPalette { get { return BtmMain.Instance.GameplayTable.m_defaultBlockPalette; } }
}
