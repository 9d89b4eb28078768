/*
 * Pools two kinds of shield effect, both built from decoration palette prefabs. Reject shields sit
 * in a list and are looked up by the actor they follow. Attraction shields are kept one per
 * followed actor in a dictionary. Each Stop call receives a done callback that moves the shield
 * from its active set back to its pool. An active entry therefore stays until that callback runs.
 * OnLevelUnloaded force-stops every shield still active.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RejectCanonShieldManager
{
    private RejectCanonShield Prefab;
    private AttractShield AttractPrefab;

    private BtmMain main;
    
    /// <summary>
    /// Filled only by _onCanonShieldDone.
    /// </summary>
    private Stack<RejectCanonShield> canonShieldsPool = new Stack<RejectCanonShield>(10);
    private List<RejectCanonShield> activeCanonShieldsPool = new List<RejectCanonShield>(10);
    
    private Stack<AttractShield> attractShieldsPool = new Stack<AttractShield>(10);
    /// <summary>
    /// Keyed by followed actor, so each actor has at most one attraction shield.
    /// </summary>
    private Dictionary<ActorBase, AttractShield> activeAttractShieldsPool = new Dictionary<ActorBase, AttractShield>(10);
    
    public RejectCanonShieldManager(BtmMain _main)
    {
        main = _main;

        Prefab = _main.GameplayTable.m_decorationPalette.GetItem((int)eDecorationSlot.BlockedCannonReject).GetComponent<RejectCanonShield>();
        AttractPrefab = _main.GameplayTable.m_decorationPalette.GetItem((int)eDecorationSlot.BlockedCannonAttract).GetComponent<AttractShield>();
    }

    public void StartCanonShield(ActorBase _actorToFollow, eDirection _direction)
    {
        RejectCanonShield instance;
        
        // A pooled shield is reused before a new one is instantiated from the prefab.
        if (canonShieldsPool.Count > 0)
        {
            instance = canonShieldsPool.Pop();
        }
        else
        {
            instance = UnityEngine.Object.Instantiate(Prefab) as RejectCanonShield;
        }
        
        // There is no check for an actor that is already followed; StopShield stops only the first
        // match in list order.
        activeCanonShieldsPool.Add(instance);
        instance.Show(_actorToFollow, _direction);
    }

    public void StopShield(ActorBase _actorToUnfollow)
    {
        RejectCanonShield tmpShield = null;
        for (int i = 0; i < activeCanonShieldsPool.Count; i++)
        {
            RejectCanonShield shield = activeCanonShieldsPool[i];
            if (shield.FollowingActor == _actorToUnfollow)
            {
                tmpShield = shield;
                break;
            }
        }
        
        if (tmpShield != null)
        {
            // Removed here already, so the later done callback's Remove finds nothing and only
            // returns the shield to the pool.
            activeCanonShieldsPool.Remove(tmpShield);
            tmpShield.Stop(_onCanonShieldDone, main.Rewinding);
            Manager.feedback.play(FeedbackBank.block.canonShieldDisapear, _actorToUnfollow.getScreen(), _actorToUnfollow.position);
        }
    }


    public void StartAttractionShield(float _time, ActorBase _actorToFollow, ActorBase _attractionSource)
    {
        AttractShield instance;

        // A second start for the same actor is ignored with a warning, and the running shield is
        // kept.
        if (activeAttractShieldsPool.TryGetValue(_actorToFollow, out instance))
        {
            Debug.LogWarning("StartAttractionShield aboarded");
            return;
        }
        
        if (attractShieldsPool.Count > 0)
        {
            instance = attractShieldsPool.Pop();
        }
        else
        {
            instance = UnityEngine.Object.Instantiate(AttractPrefab) as AttractShield;
        }
        
        activeAttractShieldsPool.Add(_actorToFollow, instance);
        instance.Show(_time, _actorToFollow, _attractionSource);
    }

    public void UpdateAttractionShield(ActorBase _actorToFollow, float _scale, float _dx, float _dy)
    {
        // Uniform scale: the same value is forwarded for x and y.
        UpdateAttractionShield(_actorToFollow, _scale, _scale, _dx, _dy);
    }

    public void UpdateAttractionShield(ActorBase _actorToFollow, float _scalex, float _scaley, float _dx, float _dy)
    {
        AttractShield shield;
        // Does nothing when the actor has no active attraction shield.
        if (activeAttractShieldsPool.TryGetValue(_actorToFollow, out shield))
        {
            shield.UpdateManaged(_scalex, _scaley, _dx, _dy);
        }
    }

    public void StopAttractionShield(ActorBase _actorToFollow, bool _bForced = false)
    {
        AttractShield shield;
        if (activeAttractShieldsPool.TryGetValue(_actorToFollow, out shield))
        {
            // The entry stays in the dictionary until _onAttractShieldDone runs, so a start for
            // the same actor before then is ignored.
            shield.Stop(_onAttractShieldDone, _bForced);
        }
    }

    public void OnLevelUnloaded()
    {
        if (activeCanonShieldsPool.Count > 0)
        {
            int count = activeCanonShieldsPool.Count;
            // Stops the first entry until the list is empty. Each pass relies on
            // _onCanonShieldDone having removed that entry; otherwise count never drops.
            while (count > 0)
            {
                activeCanonShieldsPool[0].Stop(_onCanonShieldDone, true);
                count = activeCanonShieldsPool.Count;
            }
        }

        if (activeAttractShieldsPool.Count > 0)
        {
            int count = activeAttractShieldsPool.Count;

            if (count > 0)
            {
                // Values are copied first because _onAttractShieldDone removes dictionary entries,
                // which cannot happen while the dictionary is being enumerated.
                List<AttractShield> toStop = new List<AttractShield>(count);

                foreach (var _atrractShield in activeAttractShieldsPool)
                {
                    // Unity's object truth test is false for null or destroyed shields; those are
                    // skipped with a warning and stay in the dictionary.
                    if (_atrractShield.Value)
                    {
                        toStop.Add(_atrractShield.Value);
                    }
                    else
                    {
                        Debug.LogWarning("shield item null");
                    }
                }


                foreach (var atrractShield in toStop)
                {
                    atrractShield.Stop(_onAttractShieldDone, true);
                }

                toStop.Clear();
            }
        }
    }

    protected void _onCanonShieldDone(RejectCanonShield _shield)
    {
        activeCanonShieldsPool.Remove(_shield);
        canonShieldsPool.Push(_shield);
    }
    
    protected void _onAttractShieldDone(AttractShield _shield)
    {
        // Uses the shield's own ActorToFollow as the key, so it must still be the actor the shield
        // was started with.
        activeAttractShieldsPool.Remove(_shield.ActorToFollow);
        attractShieldsPool.Push(_shield);
    }
}
