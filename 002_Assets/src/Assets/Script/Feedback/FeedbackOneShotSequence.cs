/*
 * Plays oneshots in order across every asset that shares a sequence ID, using a static counter per
 * ID. Each Play picks the entry at the current count, then increments the count. Once the count
 * reaches the array length, Play only increments and plays nothing until ResetSharedCounter. For
 * example, with three entries the fourth Play is silent. The counters are static, so they persist
 * across assets and are shared by all of them.
 */
using UnityEngine;
using System.Collections.Generic;

public class FeedbackOneShotSequence : BaseScriptableObject
{
    public eSequenceID sequenceID;
    public FeedbackOneshot[] sequence;

    public enum eSequenceID
    {
        MemoryBlock, 
    }

    static Dictionary<eSequenceID, int> SequenceSharedCounter = new Dictionary<eSequenceID, int>();
    public static void ResetSharedCounter(eSequenceID _id)
    {
        if (SequenceSharedCounter.ContainsKey(_id))
        {
            SequenceSharedCounter[_id] = 0;
        }
        else
        {
            SequenceSharedCounter.Add(_id, 0);
        }
    }

    public static void IncreaseSharedCounter(eSequenceID _id)
    {
        int count;
        // TryGetValue yields 0 for an unknown ID, so the first increment stores 1 even without a
        // prior reset.
        SequenceSharedCounter.TryGetValue(_id, out count);
        SequenceSharedCounter[_id] = count + 1;
    }

    public static int GetSharedCounter(eSequenceID _id)
    {
        int count;
        SequenceSharedCounter.TryGetValue(_id, out count);
        return count;
    }

    public void Play()
    {
        int count = GetSharedCounter(sequenceID);
        if (count < sequence.Length)
        {
            Manager.feedback.play(sequence[count]);
        }
        IncreaseSharedCounter(sequenceID);
    }
}
