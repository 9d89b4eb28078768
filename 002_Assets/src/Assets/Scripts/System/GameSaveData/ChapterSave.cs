/*
 * Keeps one chapter's save state (its progression state, per-level saves and three flags) and
 * moves it to and from JSON. init binds the record to a BtmLevelChapter asset and builds fresh
 * level saves, and synchronize then copies progress from a previously loaded record, matching
 * levels by id. checkUnlock, unlockIfConditionMet and sanityCheck advance or correct the state
 * from totals the caller supplies. completion, memoryBlockCount and memoryBarCount aggregate the
 * level saves. gameChapter is not serialized, so a record built only by fromJson has none until
 * init runs, and members that read it need init first.
 */
using Boomlagoon.Json;
using System;
using UnityEngine;

[Serializable, JsonFactory]
public class ChapterSave
{
    public string id;
    public ChapterState state;
    [VisibleOn("isGame", false)] public LevelSave[] levels;
    [VisibleOn("isGame", false)] public bool bonusKeyFound;
    [VisibleOn("isGame", false)] public bool bigMamaBeaten;
    [VisibleOn("isGame", false)] public bool bonusLevelUnlockAnimViewed;

    public JsonObject toJson()
    {
        var data = new JsonObject();
        data.Add("id", id);
        data.Add("state", (Enum)state);

        // levels
        if (!levels.IsNullOrEmpty())
        {
            var arrayLevel = new JsonArray();
            for (int i = 0; i < levels.Length; i++)
                arrayLevel.Add(levels[i]);

            // The levels key is written only when IsNullOrEmpty reports false, so reading the
            // result back with fromJson leaves levels as it was.
            data.Add("levels", arrayLevel);
        }

        data.Add("bonusKeyFound", bonusKeyFound);
        data.Add("bigMamaBeaten", bigMamaBeaten);
        data.Add("bonusLevelUnlockAnimViewed", bonusLevelUnlockAnimViewed);
        return data;
    }

    public void fromJson(JsonObject _json)
    {
        JsonValue value;

        if (_json.TryGetValue("id", out value))
            id = (string)value;

        // State is stored as its enum number and cast back through int.
        if (_json.TryGetValue("state", out value))
            state = (ChapterState)(int)value;

        // A present levels array replaces the whole array, with one LevelSave converted from each
        // entry; an absent key keeps the current array.
        if (_json.TryGetValue("levels", out value))
        {
            var arrayLevels = value.Array;
            int length = arrayLevels.Length;
            levels = new LevelSave[length];
            for (int i = 0; i < length; i++)
                levels[i] = arrayLevels[i];
        }

        if (_json.TryGetValue("bonusKeyFound", out value))
            bonusKeyFound = (bool)value;

        if (_json.TryGetValue("bigMamaBeaten", out value))
            bigMamaBeaten = (bool)value;

        if (_json.TryGetValue("bonusLevelUnlockAnimViewed", out value))
            bonusLevelUnlockAnimViewed = (bool)value;
    }

    public static implicit operator JsonValue(ChapterSave value)
    {
        return new JsonValue(value.toJson());
    }

    public static implicit operator ChapterSave(JsonValue value)
    {
        var chapter = new ChapterSave();
        chapter.fromJson(value.Object);
        return chapter;
    }

    /// <summary>
    /// Set only by init and never serialized; it stays null on records made by fromJson or the
    /// implicit operator.
    /// </summary>
    public BtmLevelChapter gameChapter { get; private set; }
    bool isGame => gameChapter.type == ChapterType.Game;
    bool isCinematic => gameChapter.type == ChapterType.Cinematic;
    bool isLetter => gameChapter.type == ChapterType.Letter;

    /// <summary>
    /// Array.Find returns null when no level has the id, which synchronize uses to skip levels the
    /// older record lacks.
    /// </summary>
    public LevelSave getLevel(string _idLevel)
    {
        return System.Array.Find(levels, l => l.id == _idLevel);
    }

    /// <summary>
    /// Returns -1 when no level has the id.
    /// </summary>
    public int getLevelIndex(string _idLevel)
    {
        return System.Array.FindIndex(levels, l => l.id == _idLevel);
    }

    /// <summary>
    /// Hidden becomes Locked once the appear condition holds, and cinematic and letter chapters go
    /// on to Unlocked in the same call. Unlocked becomes Repaired when the levels together hold 15
    /// memory blocks. Locked and Repaired are left alone here; Locked is handled by
    /// unlockIfConditionMet.
    /// </summary>
    public void checkUnlock(int _totalMemoryBlockCount, int _totalBonusKeyCount, float _totalCompletion, bool _introViewed)
    {
        switch (state)
        {
            case ChapterState.Hidden:
                bool appearConditionMet = conditionMet(
                    gameChapter.appearCondition, gameChapter.appearItemCount,
                    _totalMemoryBlockCount, _totalBonusKeyCount, _totalCompletion, _introViewed);
                if (appearConditionMet)
                {
                    Debug.Log("show chapter " + id);
                    state = ChapterState.Locked;
                    switch (gameChapter.type)
                    {
                        case ChapterType.Cinematic:
                        case ChapterType.Letter:
                            // auto unlock if required
                            state = ChapterState.Unlocked;
                            break;
                    }
                }
                break;

            case ChapterState.Locked:
                break;

            case ChapterState.Unlocked:
                // A single-level chapter never reaches Repaired through this method.
                if (isBigMamaChapter)
                    return; //clause

                // Example: levels holding 5, 5 and 4 blocks sum to 14 and stay Unlocked; one more
                // block makes 15 and the chapter becomes Repaired.
                if (memoryBlockCount >= 15)
                {
                    Debug.Log("repaired chapter " + id);
                    state = ChapterState.Repaired;
                }
                break;

            case ChapterState.Repaired:
                break;

            // Any state value outside the four handled ones throws.
            default: throw new ArgumentOutOfRangeException();
        }

    }

    /// <summary>
    /// Returns true only when this call turns a Locked chapter into Unlocked. Any other state trips
    /// the assert and returns false without change.
    /// </summary>
    public bool unlockIfConditionMet(int _totalMemoryBlockCount, int _totalBonusKeyCount, float _totalCompletion, bool _introViewed)
    {
        DebugExt.AssertError(state == ChapterState.Locked, "only call this on locked chapters");
        if (state != ChapterState.Locked)
            return false;

        if (!conditionMet(
            gameChapter.unlockCondition, gameChapter.unlockItemCount,
            _totalMemoryBlockCount, _totalBonusKeyCount, _totalCompletion, _introViewed))
        {
            return false;
        }

        Debug.Log("unlock chapter " + id);
        state = ChapterState.Unlocked;
        // Only the first level is unlocked here; sanityCheck opens later ones as each
        // predecessor's exit is reached.
        if (levels.Length > 0)
        {
            levels[0].unlock();
        }
        return true;
    }

    /// <summary>
    /// Shared by the appear and unlock checks. Count conditions pass on equality, so a
    /// MemoryBlockCount condition of 10 holds at a total of 10 but not at 9, and
    /// Completion100Percent needs a total completion of at least 1.
    /// </summary>
    static bool conditionMet(ChapterUnlockCondition _condition, int _conditionItemCount,
            int _totalMemoryBlockCount, int _totalBonusKeyCount, float _totalCompletion, bool _introViewed)
    {
        switch (_condition)
        {
            case ChapterUnlockCondition.None:
                return true;

            case ChapterUnlockCondition.MemoryBlockCount:
                return _totalMemoryBlockCount >= _conditionItemCount;

            case ChapterUnlockCondition.BonusKeyCount:
                return _totalBonusKeyCount >= _conditionItemCount;

            case ChapterUnlockCondition.Completion100Percent:
                return _totalCompletion >= 1f;

            case ChapterUnlockCondition.IntroViewed:
                return _introViewed;

            default:
                // A condition value not listed throws rather than counting as met.
                throw new ArgumentOutOfRangeException("_condition");
        }
    }

    /// <summary>
    /// A bonus level exists exactly when the chapter has six levels, and it is always the one at
    /// index 5.
    /// </summary>
    public bool hasBonusLevel => levels.Length == 6;
    public bool isBonusLevelUnlocked => levels.Length == 6 && levels[5].isUnlocked;
    public LevelSave bonusLevel => levels.Length == 6 ? levels[5] : null;
    /// <summary>
    /// Single-level chapters take the isBigMamaChapter branches in completion, checkUnlock and
    /// unlockAll_debug.
    /// </summary>
    public bool isBigMamaChapter => levels.Length == 1;

    /// <summary>
    /// For a single-level chapter this equals the 0.004 plus 0.02 that the completion getter can
    /// add.
    /// </summary>
    public float maxCompletion => isBigMamaChapter ?
        0.024f :
        (hasBonusLevel ? 0.11600001f : 0.10000001f);

    public float completion {
        get
        {
            // A single-level chapter earns nothing until its level's exit is reached, and
            // bigMamaBeaten counts only on top of that, so the beaten flag without the exit still
            // yields 0.
            float completion = 0f;
            if (isBigMamaChapter)
            {
                if (levels[0].isExitReached)
                {
                    completion += 0.004f;
                    if (bigMamaBeaten)
                        completion += 0.02f;
                }
            }
            else
            {
                for (int i = 0; i < levels.Length; i++)
                {
                    var level = levels[i];
                    // The first five levels contribute their full completion, while a level at
                    // index 5 or beyond contributes only its exitCompletion; the bonus key then
                    // adds 0.012.
                    completion += i < 5 ? level.completion : level.exitCompletion;
                }
                if (bonusKeyFound)
                    completion += 0.012f;
            }
            return completion;
        }
    }

    /// <summary>
    /// Sums the per-level memory block counts; checkUnlock compares this total against 15.
    /// </summary>
    public int memoryBlockCount {
        get
        {
            int count = 0;
            for (int i = 0; i < levels.Length; i++)
            {
                var level = levels[i];
                count += level.memoryBlockCount;
            }
            return count;
        }
    }

    /// <summary>
    /// Counts levels whose memoryBarUnlock flag is set, so each level adds at most one.
    /// </summary>
    public int memoryBarCount {
        get
        {
            int count = 0;
            for (int i = 0; i < levels.Length; i++)
            {
                var level = levels[i];
                count += level.memoryBarUnlock ? 1 : 0;
            }
            return count;
        }
    }

    /// <summary>
    /// Replaces id and levels from the asset. Each level asset gets one LevelSave named after it,
    /// with a three-slot memoryBlockUnlocks array that starts all false and every other field at
    /// its default. State and flags are not touched.
    /// </summary>
    public void init(BtmLevelChapter _gameChapter)
    {
        gameChapter = _gameChapter;

        id = gameChapter.id;
        int levelCount = gameChapter.Levels.Length;
        levels = new LevelSave[levelCount];
        for (int i = 0; i < levelCount; i++)
        {
            var levelAsset = gameChapter.Levels[i];
            levels[i] = new LevelSave();
            var level = levels[i];
            level.id = levelAsset.name;
            level.memoryBlockUnlocks = new bool[3];
        }
    }

    /// <summary>
    /// Carries progress from an older record into the levels init built, so the asset decides which
    /// levels exist. Levels missing from the older record keep their fresh defaults, and levels
    /// only in the older record are dropped.
    /// </summary>
    public void synchronize(ChapterSave _existingChapter)
    {
        // chapter
        state = _existingChapter.state;
        bonusKeyFound = _existingChapter.bonusKeyFound;
        bigMamaBeaten = _existingChapter.bigMamaBeaten;
        bonusLevelUnlockAnimViewed = _existingChapter.bonusLevelUnlockAnimViewed;

        // levels
        foreach (var newLevel in levels)
        {
            var existingLevel = _existingChapter.getLevel(newLevel.id);
            if (existingLevel == null)
                continue;

            // Pads with false or trims to exactly three slots, creating the array if it is null;
            // the new level then takes that same array reference.
            Array.Resize(ref existingLevel.memoryBlockUnlocks, 3); // ensure 3
            newLevel.state = existingLevel.state;
            newLevel.memoryBlockUnlocks = existingLevel.memoryBlockUnlocks;
            newLevel.memoryBarUnlock = existingLevel.memoryBarUnlock;
            newLevel.movesForPar = existingLevel.movesForPar;
            newLevel.moveParDone = existingLevel.moveParDone;
        }
    }

    /// <summary>
    /// For non-game chapters only cinematic and letter types become Unlocked. For game chapters a
    /// Hidden state is raised to Locked and no further, and every level gets unlock().
    /// </summary>
    public void unlockAll_cheat()
    {
        if(!gameChapter.isGame)
        {
            // auto unlock if required
            if (gameChapter.isCinematic)
                state = ChapterState.Unlocked;
            if (gameChapter.isLetter)
                state = ChapterState.Unlocked;
            return;
        }
        
        if (state == ChapterState.Hidden)
            state = ChapterState.Locked;
        
        for (int i = 0; i < levels.Length; i++)
        {
            var level = levels[i];
            level.unlock();
        }

    }

    /// <summary>
    /// Drives a game chapter to its finished state: Repaired, and the unlock animation marked as
    /// seen. A single-level chapter gets bigMamaBeaten set and its level put at ExitReached.
    /// Otherwise each level gets unlockAll, with true for the first five and false for index 5, and
    /// bonusKeyFound follows hasBonusLevel.
    /// </summary>
    public void unlockAll_debug()
    {
        if (!gameChapter.isGame)
        {
            state = ChapterState.Unlocked;
            return;

        }
        
        state = ChapterState.Repaired;
        bonusLevelUnlockAnimViewed = true;
        if (isBigMamaChapter)
        {
            bigMamaBeaten = true;
            levels[0].state = LevelState.ExitReached;
        }
        else
        {
            bonusKeyFound = hasBonusLevel;
            for (int i = 0; i < levels.Length; i++)
            {
                var level = levels[i];
                level.unlockAll(i < 5);
            }
        }
       
    }

    /// <summary>
    /// Resets move-par progress on every level, writing -1 to movesForPar.
    /// </summary>
    public void clearMovePar()
    {
        for (int i = 0; i < levels.Length; i++)
        {
            var level = levels[i];
            level.moveParDone = false;
            level.movesForPar = -1;
        }
    }

    /// <summary>
    /// Makes level states agree with the chapter state, for game chapters only.
    /// </summary>
    public void sanityCheck()
    {
        if (!gameChapter.isGame)
            return;

        // sanity check chapter state
        if (state <= ChapterState.Locked)
        {
            // Reached for any state ordered at or below Locked in the enum: both flags are cleared
            // and every level is locked.
            bonusKeyFound = false;
            bigMamaBeaten = false;
            for (int i = 0; i < levels.Length; i++)
            {
                var level = levels[i];
                level.lockAll();
            }
        }
        else
        {
            // check level state and unlock it until the exit is reached
            var lastLevel = levels[0];
            // Requires at least one level. Level 0 is always unlocked. Each later level is
            // unlocked only if the one before it reached its exit, and keeps its unlocks only if
            // it also reached its own exit. Example: with levels A, B and C, where A reached its
            // exit and B did not, B is unlocked with its unlocks cleared and C is locked.
            lastLevel.unlock();
            for (int i = 1; i < levels.Length; i++)
            {
                var level = levels[i];
                if (lastLevel.isExitReached)
                {
                    level.unlock();
                    if (!level.isExitReached)
                        level.clearUnlocks();
                }
                else
                    level.lockAll();

                // Advancing lastLevel chains the check, so one level without a reached exit locks
                // every level after it.
                lastLevel = level;
            }
        }
    }
}
