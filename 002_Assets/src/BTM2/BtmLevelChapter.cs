/*
 * Describes one entry of the chapter list: its type, id, title, the conditions for appearing and
 * unlocking with their item counts, and game-only data such as level files, names, music and robot
 * prefabs. The DependsOn and VisibleOn attributes name the bool properties below as strings, so
 * those strings must match the property names. Helpers fetch levels by index, format labels, find
 * a level's index and build a short summary string.
 */
using UnityEngine;
using System;

[Serializable]
public class BtmLevelChapter
{
    public ChapterType type;
    public string id;
    public string title;

    public ChapterUnlockCondition appearCondition;
    /// <summary>
    /// The count field pairs with the private property named here, which is true only for
    /// count-based conditions.
    /// </summary>
    [DependsOn("appearsWithItemCount")]
    public int appearItemCount;

    public ChapterUnlockCondition unlockCondition;
    [DependsOn("unlocksWithItemCount")]
    public int unlockItemCount;

    [VisibleOn("isGame")]
    public TextAsset[] Levels;
    [VisibleOn("isGame")]
    public string[] FriendlyNames;
    [VisibleOn("isGame")]
    public MusicTracklist Tracklist;
    [VisibleOn("isGame")]
    public MenuChapter brokenRobotPrefab;
    [VisibleOn("isGame")]
    public MenuChapter solvedRobotPrefab;

    [VisibleOnNot("isGame")]
    public MenuChapter timelinePrefab;
    [VisibleOn("isCinematic")]
    public LoadableScene cinematicScene;

    /// <summary>
    /// It is formatted with the 1-based level number, so index 0 gives "1-1".
    /// </summary>
    [VisibleOn("isGame")]
    public string levelLabelFormat = "1-{0}";

    public bool isGame {
        get { return this.type == ChapterType.Game; }
    }

    public bool isGameWithKey {
        // A chapter counts as keyed only if it is a game with exactly six levels. This drives the
        // key ordering in BtmLevelChapters.findChapterWithKeyIndex.
        get { return this.isGame && this.Levels.Length == 6; }
    }

    public bool isCinematic {
        get { return this.type == ChapterType.Cinematic; }
    }

    public bool isLetter {
        get { return this.type == ChapterType.Letter; }
    }

	private bool appearsWithItemCount
	{
		get { return this.appearCondition.usesItemCount(); }
	}

	private bool unlocksWithItemCount
	{
		get { return this.unlockCondition.usesItemCount(); }
	}
	
	public TextAsset GetLevel(int _index)
    {
        // Out-of-range indexes return null here, while getLevelTitle indexes without a check and
        // throws.
        if ((_index < 0) || (_index >= this.Levels.Length))
        {
            return null;
        }

        return this.Levels[_index];
	}

	public string getLevelTitle(int _index)
	{
		TextAsset levelFile = this.Levels[_index];
		return BtmLevelFactory.readLevelTitle(levelFile);
	}
	
	public string getLevelLabelFormatName(int _index)
	{
		return string.Format(levelLabelFormat, _index+1);
	}
	
	public int findLevelIndex(BtmLevel _level)
	{
		// Matches the level's package file by asset and returns -1 when the chapter does not hold
		// it.
		return Array.IndexOf(Levels, _level.packageFile);
	}

    public override string ToString()
    {
        return "{0} : {1} ({2} | {3})".format(
            this.id,
            this.title,
            toString(this.appearCondition, this.appearItemCount),
            toString(this.unlockCondition, this.unlockItemCount)
			);
    }

    /// <summary>
    /// MemoryBlockCount with 12 gives "12b" and BonusKeyCount with 3 gives "3k". Any condition
    /// without a case throws, so new enum values need one.
    /// </summary>
    private static string toString(ChapterUnlockCondition _condition, int _itemCount)
    {
        switch(_condition)
        {
            case ChapterUnlockCondition.None:
                return "-";
            case ChapterUnlockCondition.MemoryBlockCount:
                return _itemCount + "b";
            case ChapterUnlockCondition.BonusKeyCount:
                return _itemCount + "k";
            case ChapterUnlockCondition.Completion100Percent:
                return "100%";
            case ChapterUnlockCondition.IntroViewed:
                return "intro";
            default:
                throw new ArgumentOutOfRangeException("_condition");
        }
    }
}

public static class ChapterUnlockConditionExtensions
{
    /// <summary>
    /// Only MemoryBlockCount and BonusKeyCount use an item count, and every other condition returns
    /// false.
    /// </summary>
    public static bool usesItemCount(this ChapterUnlockCondition _this)
    {
        switch (_this)
        {
            case ChapterUnlockCondition.MemoryBlockCount:
            case ChapterUnlockCondition.BonusKeyCount:
                return true;
        }

        return false;
    }
}
