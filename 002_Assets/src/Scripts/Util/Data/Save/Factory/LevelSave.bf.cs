/*
 * Tracks a player's progress on one level: an id, a LevelState, and the memory-block, memory-bar
 * and move-par flags, all serializable to and from Boomlagoon JSON. The state-based properties and
 * the completion getters read these fields, while unlock, unlockAll, lockAll and clearUnlocks
 * change them. The completion scores therefore depend on the state and the flags together.
 */
using System;
using UnityEngine;
using Boomlagoon.Json;


[System.Serializable]
[JsonFactoryAttribute]
public class LevelSave
{
    public string id; // 1
    public LevelState state; // 2
    [VisibleOn("showAllProperties", false)]
    public bool[] memoryBlockUnlocks; // 3
    [VisibleOn("showAllProperties", false)]
    public bool memoryBarUnlock; // 4
    [VisibleOn("showAllProperties", false)]
    public bool moveParDone; // 5
    [VisibleOn("showAllProperties", false)]
    public int movesForPar = -1; // 6

    public Boomlagoon.Json.JsonObject toJson()
    {
        Boomlagoon.Json.JsonObject _levelsave = new Boomlagoon.Json.JsonObject();
        _levelsave.Add("id", this.id); 
        _levelsave.Add("state", (Enum)this.state); 
        // The flags array is written only when ArrayExtensions.IsNullOrEmpty returns false, while
        // the scalar flags and movesForPar are always written.
        if (!ArrayExtensions.IsNullOrEmpty(this.memoryBlockUnlocks)) 
        { 
            Boomlagoon.Json.JsonArray memoryBlockUnlocks_json = new Boomlagoon.Json.JsonArray(); 
            for (int _i = 0; _i < memoryBlockUnlocks.Length; _i++) 
            { 
                memoryBlockUnlocks_json.Add((bool)memoryBlockUnlocks[_i]); 
            } 
            _levelsave.Add("memoryBlockUnlocks", memoryBlockUnlocks_json); 
        } 
        _levelsave.Add("memoryBarUnlock", (bool)this.memoryBarUnlock); 
        _levelsave.Add("movesForPar", (double)this.movesForPar); 
        _levelsave.Add("moveParDone", (bool)this.moveParDone); 
        return _levelsave;
    }

    public void fromJson(Boomlagoon.Json.JsonObject _json)
    {
        JsonValue _fromJsonSingleObject;
        if (_json.TryGetValue("id", out _fromJsonSingleObject)) { id = (string)_fromJsonSingleObject; } 
        if (_json.TryGetValue("state", out _fromJsonSingleObject)) { state = (LevelState)((int)_fromJsonSingleObject); } 
        if (_json.TryGetValue("memoryBlockUnlocks", out _fromJsonSingleObject)) 
        { 
            JsonArray memoryBlockUnlocks_json = _fromJsonSingleObject.Array; 
            int memoryBlockUnlocks_n = memoryBlockUnlocks_json.Length; 
            memoryBlockUnlocks = new bool[memoryBlockUnlocks_n]; 
            for (int _i = 0; _i < memoryBlockUnlocks_n; _i++) 
            { 
                memoryBlockUnlocks[_i] = (bool)memoryBlockUnlocks_json[_i]; 
            } 
        } 
        if (_json.TryGetValue("memoryBarUnlock", out _fromJsonSingleObject)) { memoryBarUnlock = (bool)_fromJsonSingleObject; } 
        if (_json.TryGetValue("movesForPar", out _fromJsonSingleObject)) { movesForPar = (int)_fromJsonSingleObject; } 
        if (_json.TryGetValue("moveParDone", out _fromJsonSingleObject)) { moveParDone = (bool)_fromJsonSingleObject; } 

    }

    public bool isLocked
    {
        get { return state == LevelState.Locked; }
    }

    public bool isUnlocked
    {
        get { return state != LevelState.Locked; }
    }

    public bool isNew
    {
        get { return state == LevelState.Unlocked; }
    }

    public bool isPlayed
    {
        // Compares the enum's numeric order, so any state at or above Played counts, not only
        // Played itself.
        get { return state >= LevelState.Played; }
    }

    public bool isExitReached
    {
        get { return state == LevelState.ExitReached; }
    }

    public void unlock()
    {
        // Only a Locked level moves to Unlocked and any other state is left as is, so calling
        // unlock never lowers progress.
        if (state == LevelState.Locked)
        {
            state = LevelState.Unlocked;
        }
    }

    public int memoryBlockCount
    {
        get
        {
            int count = 0;
            if (memoryBlockUnlocks != null)
            {
                for (int _i = 0; _i < memoryBlockUnlocks.Length; _i++)
                {
                    if (memoryBlockUnlocks[_i])
                    {
                        count++;
                    }
                }
            }
            return count;
        }
    }

    public float memoryCompletion
    {
        get
        {
            // Each unlocked block adds 0.004 and the bar adds another 0.004, so three blocks and
            // the bar give 3 * 0.004 + 0.004 = 0.016.
            float result = memoryBlockCount * 0.004f;
            if (memoryBarUnlock)
            {
                result += 0.004f;
            }
            return result;
        }
    }

    public float exitCompletion
    {
        get { return isExitReached ? 0.004f : 0f; }
    }

    public float completion
    {
        // Stays zero until the exit is reached, even when memory flags are set. After that, two
        // blocks and no bar, for example, give 0.004 + 0.008 = 0.012.
        get { return isExitReached ? 0.004f + memoryCompletion : 0f; }
    }

    public void unlockAll(bool _hasMemoryBlocks)
    {
        state = LevelState.ExitReached;
        if (_hasMemoryBlocks)
        {
            // Writes the first three entries directly, so memoryBlockUnlocks has to be allocated
            // with at least three slots whenever _hasMemoryBlocks is true.
            for (int _i = 0; _i < 3; _i++)
            {
                memoryBlockUnlocks[_i] = true;
            }
            memoryBarUnlock = true;
        }
    }

    public void lockAll()
    {
        state = LevelState.Locked;
        // Clears the flags after resetting the state, leaving movesForPar and moveParDone
        // unchanged.
        clearUnlocks();
    }

    /// <summary>
    /// Keeps the array and its length and sets each entry to false, so later index writes in
    /// unlockAll still find the slots.
    /// </summary>
    public void clearUnlocks()
    {
        if (memoryBlockUnlocks != null)
        {
            for (int _i = 0; _i < memoryBlockUnlocks.Length; _i++)
            {
                memoryBlockUnlocks[_i] = false;
            }
        }
        memoryBarUnlock = false;
    }

    public static implicit operator Boomlagoon.Json.JsonValue(LevelSave value)
    {
      return new Boomlagoon.Json.JsonValue(value.toJson());
    }

    public static implicit operator LevelSave(Boomlagoon.Json.JsonValue value)
    {
      LevelSave result = new LevelSave();
      result.fromJson(value.Object);
      return result;
    }


}
