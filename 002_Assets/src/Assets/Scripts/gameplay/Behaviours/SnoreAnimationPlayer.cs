/*
 * Shows the snore object only while snoring: Awake hides it, StartSnore activates it and plays
 * nodeSnore, and StopSnore hides it again. bPlaying makes repeated calls do nothing.
 */
using UnityEngine;

public class SnoreAnimationPlayer : AnimationPlayerBase
{
    public AnimationNode nodeSnore;

    bool bPlaying;


    private void Awake()
    {
        _onSnoreDone();
    }

    public void StartSnore()
    {
        if (bPlaying)
            return;

        gameObject.SetActive(true);

        bPlaying = true;
        
        Play(nodeSnore, true);
    }

    public void StopSnore()
    {
        if(!bPlaying)
            return;

        _onSnoreDone();
    }

    private void _onSnoreDone()
    {
        gameObject.SetActive(false);
        bPlaying = false;
    }
}
