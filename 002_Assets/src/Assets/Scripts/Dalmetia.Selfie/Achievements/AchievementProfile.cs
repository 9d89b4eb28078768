/*
 * Keeps one AchievementSave per achievement in public fields and converts them to and from a
 * JsonObject keyed by field name. The JSON holds only each save's progress, since
 * AchievementSave.toJson writes just completed and percentCompleted. After loading,
 * init(AchievementTable) fills in the id, name, description and hidden flag from the table while
 * keeping the loaded progress. It also creates saves for keys the JSON lacked and rebuilds the two
 * managed arrays. The parameterless init builds an empty profile with fresh saves and no table
 * data. unlockedCount works only once one of the init methods has built the arrays.
 */
using System;
using System.Linq;
using Boomlagoon.Json;
using Json = Boomlagoon.Json;
using ArrayExtensions = System.ArrayExtensions;


/// <summary>
/// Achievement profile.
/// </summary>
[Serializable]
[JsonFactory]
public class AchievementProfile
{
    // config
    public AchievementSave collect1MemoryBar;
    public AchievementSave collect1Key;
    public AchievementSave wakeAnyBigMama;
    public AchievementSave collect8Keys;
    public AchievementSave unlockAllFaceblocks;
    public AchievementSave unlockAllMayaPictures;
    public AchievementSave collect120MemoryBlocks;
    public AchievementSave collect40MemoryBars;
    public AchievementSave completion100Percent;
    public AchievementSave repairRobot1;
    public AchievementSave repairRobot2;
    public AchievementSave repairRobot3;
    public AchievementSave repairRobot4;
    public AchievementSave repairRobot5;
    public AchievementSave repairRobot6;
    public AchievementSave repairRobot7;
    public AchievementSave repairRobot8;
    public AchievementSave useRewind25Times;
    public AchievementSave unlockAllMusicTracks;
    public AchievementSave watchTheCredits;
    /// <summary>
    /// Still stored, saved and initialised like every other field, even though onInit passes it to
    /// ArrayExtensions.remove along with the achievements array.
    /// </summary>
    public AchievementSave joinTheSteamGroup;

    // custom constraints
    public AchievementSave constraintInventoryLevel1_2;
    public AchievementSave constraintInventoryLevel1_4;
    public AchievementSave constraintInventoryLevel3_3;
    public AchievementSave constraintInventoryLevel4_1;
    public AchievementSave constraintDontKillLastSlimeLevel5_4;
    public AchievementSave constraintDontUseRewindLevel6_4;
    public AchievementSave constraintDontKillSlimesLevel6_5;
    public AchievementSave constraintKillBigMamarinaLevelB_2;
    /// <summary>
    /// Adding an achievement means adding a field here and a matching key in toJson and fromJson.
    /// It also needs a block in each init method and an entry in initList. AchievementTable needs a
    /// member of the same name for init(AchievementTable) to read. A field left out of toJson loses
    /// its progress on every save.
    /// </summary>
    public AchievementSave constraintInventoryLevel4_2;

    // managed
    [NonSerialized]
    public AchievementSave[] achievements;
    /// <summary>
    /// Holds the eight repair saves in order, with index 0 as repairRobot1 and index 7 as
    /// repairRobot8. Like achievements, it is built by onInit rather than serialized, so it is null
    /// until an init method runs.
    /// </summary>
    [NonSerialized]
    public AchievementSave[] repairRobots;


    /// <summary>
    /// To the json.
    /// </summary>
    /// <returns>The json.</returns>
    public Json.JsonObject toJson()
    {
        // Each Add turns its AchievementSave into a JsonValue through the implicit operator, which
        // calls toJson on the save. Every field must therefore be non-null here, which either init
        // method guarantees. Keys are spelled exactly as the fields so that fromJson can find them
        // again.
        var json = new JsonObject();

        json.Add("collect1MemoryBar", collect1MemoryBar);
        json.Add("collect1Key", collect1Key);
        json.Add("wakeAnyBigMama", wakeAnyBigMama);
        json.Add("collect8Keys", collect8Keys);
        json.Add("unlockAllFaceblocks", unlockAllFaceblocks);
        json.Add("unlockAllMayaPictures", unlockAllMayaPictures);
        json.Add("collect120MemoryBlocks", collect120MemoryBlocks);
        json.Add("collect40MemoryBars", collect40MemoryBars);
        json.Add("completion100Percent", completion100Percent);
        json.Add("repairRobot1", repairRobot1);
        json.Add("repairRobot2", repairRobot2);
        json.Add("repairRobot3", repairRobot3);
        json.Add("repairRobot4", repairRobot4);
        json.Add("repairRobot5", repairRobot5);
        json.Add("repairRobot6", repairRobot6);
        json.Add("repairRobot7", repairRobot7);
        json.Add("repairRobot8", repairRobot8);
        json.Add("useRewind25Times", useRewind25Times);
        json.Add("unlockAllMusicTracks", unlockAllMusicTracks);
        json.Add("watchTheCredits", watchTheCredits);
        json.Add("joinTheSteamGroup", joinTheSteamGroup);
        json.Add("constraintInventoryLevel1_2", constraintInventoryLevel1_2);
        json.Add("constraintInventoryLevel1_4", constraintInventoryLevel1_4);
        json.Add("constraintInventoryLevel3_3", constraintInventoryLevel3_3);
        json.Add("constraintInventoryLevel4_1", constraintInventoryLevel4_1);
        json.Add("constraintDontKillLastSlimeLevel5_4", constraintDontKillLastSlimeLevel5_4);
        json.Add("constraintDontUseRewindLevel6_4", constraintDontUseRewindLevel6_4);
        json.Add("constraintDontKillSlimesLevel6_5", constraintDontKillSlimesLevel6_5);
        json.Add("constraintKillBigMamarinaLevelB_2", constraintKillBigMamarinaLevelB_2);
        json.Add("constraintInventoryLevel4_2", constraintInventoryLevel4_2);

        return json;
    }


    /// <summary>
    /// Froms the json.
    /// </summary>
    /// <param name="_json">Json.</param>
    public void fromJson(Json.JsonObject _json)
    {
        // A key that is absent leaves its field as it was, which is null on a profile just built
        // by the implicit conversion. A key that is present replaces the field with a new
        // AchievementSave object.
        Json.JsonValue val;
        if (_json.TryGetValue("collect1MemoryBar", out val))
        {
            // The implicit AchievementSave conversion builds a new save from the nested object.
            // That save has completed and percentCompleted set but a null id, name and description
            // until init(AchievementTable) copies them in. Because the object is new, any array
            // built earlier still refers to the old save, so initList must run again afterwards.
            collect1MemoryBar = val;
        }
        if (_json.TryGetValue("collect1Key", out val))
        {
            collect1Key = val;
        }
        if (_json.TryGetValue("wakeAnyBigMama", out val))
        {
            wakeAnyBigMama = val;
        }
        if (_json.TryGetValue("collect8Keys", out val))
        {
            collect8Keys = val;
        }
        if (_json.TryGetValue("unlockAllFaceblocks", out val))
        {
            unlockAllFaceblocks = val;
        }
        if (_json.TryGetValue("unlockAllMayaPictures", out val))
        {
            unlockAllMayaPictures = val;
        }
        if (_json.TryGetValue("collect120MemoryBlocks", out val))
        {
            collect120MemoryBlocks = val;
        }
        if (_json.TryGetValue("collect40MemoryBars", out val))
        {
            collect40MemoryBars = val;
        }
        if (_json.TryGetValue("completion100Percent", out val))
        {
            completion100Percent = val;
        }
        if (_json.TryGetValue("repairRobot1", out val))
        {
            repairRobot1 = val;
        }
        if (_json.TryGetValue("repairRobot2", out val))
        {
            repairRobot2 = val;
        }
        if (_json.TryGetValue("repairRobot3", out val))
        {
            repairRobot3 = val;
        }
        if (_json.TryGetValue("repairRobot4", out val))
        {
            repairRobot4 = val;
        }
        if (_json.TryGetValue("repairRobot5", out val))
        {
            repairRobot5 = val;
        }
        if (_json.TryGetValue("repairRobot6", out val))
        {
            repairRobot6 = val;
        }
        if (_json.TryGetValue("repairRobot7", out val))
        {
            repairRobot7 = val;
        }
        if (_json.TryGetValue("repairRobot8", out val))
        {
            repairRobot8 = val;
        }
        if (_json.TryGetValue("useRewind25Times", out val))
        {
            useRewind25Times = val;
        }
        if (_json.TryGetValue("unlockAllMusicTracks", out val))
        {
            unlockAllMusicTracks = val;
        }
        if (_json.TryGetValue("watchTheCredits", out val))
        {
            watchTheCredits = val;
        }
        if (_json.TryGetValue("joinTheSteamGroup", out val))
        {
            joinTheSteamGroup = val;
        }
        if (_json.TryGetValue("constraintInventoryLevel1_2", out val))
        {
            constraintInventoryLevel1_2 = val;
        }
        if (_json.TryGetValue("constraintInventoryLevel1_4", out val))
        {
            constraintInventoryLevel1_4 = val;
        }
        if (_json.TryGetValue("constraintInventoryLevel3_3", out val))
        {
            constraintInventoryLevel3_3 = val;
        }
        if (_json.TryGetValue("constraintInventoryLevel4_1", out val))
        {
            constraintInventoryLevel4_1 = val;
        }
        if (_json.TryGetValue("constraintDontKillLastSlimeLevel5_4", out val))
        {
            constraintDontKillLastSlimeLevel5_4 = val;
        }
        if (_json.TryGetValue("constraintDontUseRewindLevel6_4", out val))
        {
            constraintDontUseRewindLevel6_4 = val;
        }
        if (_json.TryGetValue("constraintDontKillSlimesLevel6_5", out val))
        {
            constraintDontKillSlimesLevel6_5 = val;
        }
        if (_json.TryGetValue("constraintKillBigMamarinaLevelB_2", out val))
        {
            constraintKillBigMamarinaLevelB_2 = val;
        }
        if (_json.TryGetValue("constraintInventoryLevel4_2", out val))
        {
            constraintInventoryLevel4_2 = val;
        }
    }


    /// <summary>
    /// Init this instance.
    /// </summary>
    public void init(AchievementTable _table)
    {
        // A null check creates a save only for an achievement missing from the loaded JSON. A save
        // that came from fromJson is kept, so its completed flag and percentCompleted survive.
        if (collect1MemoryBar == null)
        {
            collect1MemoryBar = new AchievementSave();
        }
        // AchievementSave.init reads id, name, description and hidden from the table entry and
        // sets only those. It does not touch progress, so calling this again on a loaded save only
        // refreshes the static data. The table entry must be non-null, because its members are
        // read directly.
        collect1MemoryBar.init(_table.collect1MemoryBar);

        if (collect1Key == null)
        {
            collect1Key = new AchievementSave();
        }
        collect1Key.init(_table.collect1Key);

        if (wakeAnyBigMama == null)
        {
            wakeAnyBigMama = new AchievementSave();
        }
        wakeAnyBigMama.init(_table.wakeAnyBigMama);

        if (collect8Keys == null)
        {
            collect8Keys = new AchievementSave();
        }
        collect8Keys.init(_table.collect8Keys);

        if (unlockAllFaceblocks == null)
        {
            unlockAllFaceblocks = new AchievementSave();
        }
        unlockAllFaceblocks.init(_table.unlockAllFaceblocks);

        if (unlockAllMayaPictures == null)
        {
            unlockAllMayaPictures = new AchievementSave();
        }
        unlockAllMayaPictures.init(_table.unlockAllMayaPictures);

        if (collect120MemoryBlocks == null)
        {
            collect120MemoryBlocks = new AchievementSave();
        }
        collect120MemoryBlocks.init(_table.collect120MemoryBlocks);

        if (collect40MemoryBars == null)
        {
            collect40MemoryBars = new AchievementSave();
        }
        collect40MemoryBars.init(_table.collect40MemoryBars);

        if (completion100Percent == null)
        {
            completion100Percent = new AchievementSave();
        }
        completion100Percent.init(_table.completion100Percent);

        if (repairRobot1 == null)
        {
            repairRobot1 = new AchievementSave();
        }
        repairRobot1.init(_table.repairRobot1);

        if (repairRobot2 == null)
        {
            repairRobot2 = new AchievementSave();
        }
        repairRobot2.init(_table.repairRobot2);

        if (repairRobot3 == null)
        {
            repairRobot3 = new AchievementSave();
        }
        repairRobot3.init(_table.repairRobot3);

        if (repairRobot4 == null)
        {
            repairRobot4 = new AchievementSave();
        }
        repairRobot4.init(_table.repairRobot4);

        if (repairRobot5 == null)
        {
            repairRobot5 = new AchievementSave();
        }
        repairRobot5.init(_table.repairRobot5);

        if (repairRobot6 == null)
        {
            repairRobot6 = new AchievementSave();
        }
        repairRobot6.init(_table.repairRobot6);

        if (repairRobot7 == null)
        {
            repairRobot7 = new AchievementSave();
        }
        repairRobot7.init(_table.repairRobot7);

        if (repairRobot8 == null)
        {
            repairRobot8 = new AchievementSave();
        }
        repairRobot8.init(_table.repairRobot8);

        if (useRewind25Times == null)
        {
            useRewind25Times = new AchievementSave();
        }
        useRewind25Times.init(_table.useRewind25Times);

        if (unlockAllMusicTracks == null)
        {
            unlockAllMusicTracks = new AchievementSave();
        }
        unlockAllMusicTracks.init(_table.unlockAllMusicTracks);

        if (watchTheCredits == null)
        {
            watchTheCredits = new AchievementSave();
        }
        watchTheCredits.init(_table.watchTheCredits);

        if (joinTheSteamGroup == null)
        {
            joinTheSteamGroup = new AchievementSave();
        }
        joinTheSteamGroup.init(_table.joinTheSteamGroup);

        if (constraintInventoryLevel1_2 == null)
        {
            constraintInventoryLevel1_2 = new AchievementSave();
        }
        constraintInventoryLevel1_2.init(_table.constraintInventoryLevel1_2);

        if (constraintInventoryLevel1_4 == null)
        {
            constraintInventoryLevel1_4 = new AchievementSave();
        }
        constraintInventoryLevel1_4.init(_table.constraintInventoryLevel1_4);

        if (constraintInventoryLevel3_3 == null)
        {
            constraintInventoryLevel3_3 = new AchievementSave();
        }
        constraintInventoryLevel3_3.init(_table.constraintInventoryLevel3_3);

        if (constraintInventoryLevel4_1 == null)
        {
            constraintInventoryLevel4_1 = new AchievementSave();
        }
        constraintInventoryLevel4_1.init(_table.constraintInventoryLevel4_1);

        if (constraintDontKillLastSlimeLevel5_4 == null)
        {
            constraintDontKillLastSlimeLevel5_4 = new AchievementSave();
        }
        constraintDontKillLastSlimeLevel5_4.init(_table.constraintDontKillLastSlimeLevel5_4);

        if (constraintDontUseRewindLevel6_4 == null)
        {
            constraintDontUseRewindLevel6_4 = new AchievementSave();
        }
        constraintDontUseRewindLevel6_4.init(_table.constraintDontUseRewindLevel6_4);

        if (constraintDontKillSlimesLevel6_5 == null)
        {
            constraintDontKillSlimesLevel6_5 = new AchievementSave();
        }
        constraintDontKillSlimesLevel6_5.init(_table.constraintDontKillSlimesLevel6_5);

        if (constraintKillBigMamarinaLevelB_2 == null)
        {
            constraintKillBigMamarinaLevelB_2 = new AchievementSave();
        }
        constraintKillBigMamarinaLevelB_2.init(_table.constraintKillBigMamarinaLevelB_2);

        if (constraintInventoryLevel4_2 == null)
        {
            constraintInventoryLevel4_2 = new AchievementSave();
        }
        constraintInventoryLevel4_2.init(_table.constraintInventoryLevel4_2);

        // initList must come before onInit, because onInit edits the achievements array that
        // initList creates. Both run after every field is non-null, so neither array holds a null
        // entry.
        initList();
        onInit();
    }


    /// <summary>
    /// Init this instance.
    /// </summary>
    public void init()
    {
        // Every field is replaced with a new save, whether or not it was loaded before. This drops
        // all progress, and because no table is read, every id, name and description stays null.
        collect1MemoryBar = new AchievementSave();
        collect1Key = new AchievementSave();
        wakeAnyBigMama = new AchievementSave();
        collect8Keys = new AchievementSave();
        unlockAllFaceblocks = new AchievementSave();
        unlockAllMayaPictures = new AchievementSave();
        collect120MemoryBlocks = new AchievementSave();
        collect40MemoryBars = new AchievementSave();
        completion100Percent = new AchievementSave();
        repairRobot1 = new AchievementSave();
        repairRobot2 = new AchievementSave();
        repairRobot3 = new AchievementSave();
        repairRobot4 = new AchievementSave();
        repairRobot5 = new AchievementSave();
        repairRobot6 = new AchievementSave();
        repairRobot7 = new AchievementSave();
        repairRobot8 = new AchievementSave();
        useRewind25Times = new AchievementSave();
        unlockAllMusicTracks = new AchievementSave();
        watchTheCredits = new AchievementSave();
        joinTheSteamGroup = new AchievementSave();
        constraintInventoryLevel1_2 = new AchievementSave();
        constraintInventoryLevel1_4 = new AchievementSave();
        constraintInventoryLevel3_3 = new AchievementSave();
        constraintInventoryLevel4_1 = new AchievementSave();
        constraintDontKillLastSlimeLevel5_4 = new AchievementSave();
        constraintDontUseRewindLevel6_4 = new AchievementSave();
        constraintDontKillSlimesLevel6_5 = new AchievementSave();
        constraintKillBigMamarinaLevelB_2 = new AchievementSave();
        constraintInventoryLevel4_2 = new AchievementSave();

        // Same closing order as init(AchievementTable): initList builds the array, then onInit
        // adjusts it and builds repairRobots.
        initList();
        onInit();
    }


    /// <summary>
    /// Rebuilds the array from the current field objects, so it also picks up saves that fromJson
    /// replaced. The order follows the field declarations: the twenty-one config saves first, then
    /// the nine constraint saves, thirty entries in all.
    /// </summary>
    void initList()
    {
        achievements = new AchievementSave[]{ 
            collect1MemoryBar,
            collect1Key,
            wakeAnyBigMama,
            collect8Keys,
            unlockAllFaceblocks,
            unlockAllMayaPictures,
            collect120MemoryBlocks,
            collect40MemoryBars,
            completion100Percent,
            repairRobot1,
            repairRobot2,
            repairRobot3,
            repairRobot4,
            repairRobot5,
            repairRobot6,
            repairRobot7,
            repairRobot8,
            useRewind25Times,
            unlockAllMusicTracks,
            watchTheCredits,
            joinTheSteamGroup,

            constraintInventoryLevel1_2,
            constraintInventoryLevel1_4,
            constraintInventoryLevel3_3,
            constraintInventoryLevel4_1,
            constraintDontKillLastSlimeLevel5_4,
            constraintDontUseRewindLevel6_4,
            constraintDontKillSlimesLevel6_5,
            constraintKillBigMamarinaLevelB_2,
            constraintInventoryLevel4_2
            };
    }


    /// <summary>
    /// Runs after initList on each init path and rebuilds repairRobots from the current fields, so
    /// both arrays refer to the same save objects as the fields.
    /// </summary>
    void onInit()
    {
        ArrayExtensions.remove(ref achievements, joinTheSteamGroup);    // not a real Steam achievement
        
        // A save reached through this array is the same object as its field. Calling achieve on
        // repairRobots[2] therefore marks repairRobot3 as completed, and toJson saves it under
        // "repairRobot3".
        repairRobots = new AchievementSave[]{
            repairRobot1,
            repairRobot2,
            repairRobot3,
            repairRobot4,
            repairRobot5,
            repairRobot6,
            repairRobot7,
            repairRobot8
        };



    }


    /// <summary>
    /// Gets the unlocked count.
    /// </summary>
    /// <value>The unlocked count.</value>
    public int unlockedCount
    { 
        get {
            // The predicate reads each save's completed flag, ignoring percentCompleted, and is
            // applied over the achievements array as onInit left it. For example, with three of
            // those saves completed and the rest not, the predicate is true for exactly those
            // three. Before any init, achievements is null.
            return ArrayExtensions.count(achievements, a => { return a.completed; });
        }
    }


    /// <summary>
    /// conversion to Json.JsonValue.
    /// </summary>
    /// <param name="value"></param>
    public static implicit operator JsonValue(AchievementProfile value)
    {
        // Lets a whole profile be passed wherever a JsonValue is expected, for example as the
        // value in a parent JsonObject.Add. The value stored is the object that toJson builds.
        return new JsonValue(value.toJson());
    }


    /// <summary>
    /// conversion from Json.JsonValue.
    /// </summary>
    /// <param name="value"></param>
    public static implicit operator AchievementProfile(JsonValue value)
    {
        // The new profile has only the fields whose keys were present, no table data and no
        // arrays. The caller still has to run init(AchievementTable) before using unlockedCount or
        // the arrays. value.Object must be a JSON object for fromJson to read it.
        var obj = new AchievementProfile();
        obj.fromJson(value.Object);
        return obj;
    }
}
