/*
 * Plays a level icon's locked or unlocked animation whenever its state changes. It plays a
 * mouse-over clip forward on enter and backward on exit, and enter also triggers a note sequence
 * chosen by profile completion.
 */
using System;
using UnityEngine;

public class MenuLevelIcon : BaseMonoBehaviour
{
    public Animation animation;
    public AnimationClip clipLocked;
    public AnimationClip clipUnlocked;
    public AnimationClip clipMouseOver;

    /// <summary>
    /// Starts at default(LevelState); assigning that same value plays nothing, but OnEnable replays
    /// the current state anyway.
    /// </summary>
    LevelState _state;


    public LevelState state {
        get { return _state; }
        set {
            if(_state == value) { return; }
            _state = value;
            playStateAnim();
        }
    }

    void playStateAnim () {
        switch(state) {
            case LevelState.Locked: animation.Play(clipLocked.name); break; 
            case LevelState.Unlocked: 
            case LevelState.Played: 
            // Played and ExitReached share the unlocked clip; undefined values throw.
            case LevelState.ExitReached: animation.Play(clipUnlocked.name); break; 
            default: throw new ArgumentOutOfRangeException();
        }
    }

    protected void OnEnable () {
        playStateAnim();
        // Running the exit reversal on enable returns the hover clip to its rest pose.
        onMouseExit();
    }


    public void onMouseEnter () {
        if(!clipMouseOver || state == LevelState.Locked) { return; }
        // play with layer = 1 so the beginning of the counter-clipstate
        // is a frame perfect unmix with the end of this clipstate
        // (only used for icon as states have no use of the mix)
        playAnim(clipMouseOver, false, false, 1);
        FeedbackBank.gui.helperPlayNoteSequenceMusicDependingProgression(BtmGameProfile.current != null ? BtmGameProfile.current.completion : 0);
    }

    public void onMouseExit () {
        if(!clipMouseOver) { return; }
        playAnim(clipMouseOver, true, false, 1);
    }

    void playAnim (AnimationClip _clip, bool _reverse = false, bool _instant = false, int _layer = 0) {
        var animState = animation[_clip.name];
        animState.layer = _layer;
        animState.speed = _reverse ? -1 : 1;
        // Reversing from the start would end at once, so the time jumps to the end and the whole
        // clip plays backwards.
        if(_reverse && animState.normalizedTime < float.Epsilon) {
            animState.normalizedTime = 1;
        }
        animation.Play(_clip.name);
        if(_instant) {
            // Instant mode jumps to the end point (0 when reversed, 1 forward), and Sample applies
            // that pose this frame.
            animState.normalizedTime = _reverse ? 0 : 1;
            animation.Sample();
        }
    }
}
