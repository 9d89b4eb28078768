/*
 * Drives one level button of the level list. It shows the level's icon state, label and new
 * marker, plus either memory progress or the bonus key. It animates in and out through a small
 * Visible, Appearing, Hidden and Disappearing state. setup either appears immediately, disappears
 * and reappears when the same chapter's level changed state, or refreshes in place with an appear
 * if not already visible. Input is accepted only while fully Visible and while the chapter list
 * allows it.
 */
using System.Collections;
using UnityEngine;

public class MenuLevel : BaseScreenButtonBehavior
{
    enum State
    {
        Visible,
        Appearing,
        Hidden,
        Disappearing
    }

    public AnimationNode clipAppear;
    public AnimationNode clipDisappear;
    public MenuLevelIcon levelIcon;
    public UILabel levelName;
    public MenuLevelNew iconNew;
    public MenuMemoryBlock[] memoryBlocks;
    public MenuMemoryBar memoryBar;
    public GameObject bonusKey;
    public GameObject bigMama;
    public ScreenButton button;
    public MenuLevelList levelList;
    
    State state = State.Visible;
    /// <summary>
    /// Lets setup tell a refresh of the same chapter from a switch to another chapter; hide resets
    /// it to -1, so the next setup after a hide never takes the state-change path.
    /// </summary>
    int lastChapterIndex = -1;      // small optimization


    protected void Awake () {
        initButton(button);

        // A level with a memory bar is a regular level and starts with its three memory blocks,
        // bar and bigMama hidden; without one it is a bonus level and starts with its key hidden.
        // memoryBlocks needs at least three entries.
        if(memoryBar) {
            for(int i = 0; i < 3; ++i) {
                memoryBlocks[i].visible = false;
            }
            memoryBar.visible = false;
            bigMama.SetActive(false);
        }
        else {
            bonusKey.SetActive(false);
        }
    }


    bool allowInput {
        get { return state == State.Visible && levelList.chapterList.allowInput; }
    }

    protected override void Update () {
        // Set before base.Update so the button's update this frame already uses the current state.
        button.enabled = allowInput;

        base.Update();

        if(levelIcon.state != LevelState.Locked) {     // locked icon has no anim feedback for mouse over
            if(button.isMouseEnter) {
                levelIcon.onMouseEnter();
            }
            else if(button.isMouseExit) {
                levelIcon.onMouseExit();
            }
        }
    }


    public void setup (LevelInfo _data, string _label, bool _instant, float _appearDelay) {
        // Cancels any appear or disappear still running so two coroutines never drive state at
        // once.
        StopAllCoroutines();
            
        if(_instant) {
            StartCoroutine(appearCoroutine(true, _appearDelay));
            setupInternal(_data, _label);
        }
        else if(_data.chapterIndex == lastChapterIndex && _data.levelSave.state != levelIcon.state) {
            // Cloned because the coroutine applies the data only after the disappear animation,
            // while the caller reuses one LevelInfo for every level.
            StartCoroutine(changeStateCoroutine(_data.clone(), _label));
        }
        else {
            if(state != State.Visible) {
                StartCoroutine(appearCoroutine(false, _appearDelay));
            }
            setupInternal(_data, _label);
        }

        lastChapterIndex = _data.chapterIndex;
    }

    IEnumerator changeStateCoroutine (LevelInfo _data, string _label) {
        yield return StartCoroutine(disappearCoroutine(false));
        StartCoroutine(appearCoroutine(false, 0));
        setupInternal(_data, _label);
    }

    void setupInternal (LevelInfo _data, string _label) {
        levelIcon.state = _data.levelSave.state;
        levelName.text = _label;
        iconNew.visible = _data.levelSave.isNew;

        if(!_data.isBonusLevel) {
            for(int i = 0; i < 3; ++i) {
                // Blocks show only until the bar is unlocked; for example, memoryBarUnlock false
                // with unlocks [true, false, true] shows blocks 0 and 2.
                memoryBlocks[i].visible = !_data.levelSave.memoryBarUnlock && _data.levelSave.memoryBlockUnlocks[i];
            }
            memoryBar.visible = _data.levelSave.memoryBarUnlock;
            bigMama.SetActive(_data.chapterSave.bigMamaBeaten);
        }
        else {
            bonusKey.SetActive(_data.chapterSave.bonusKeyFound);
        }
    }


    public void hide (bool _instant = false) {
        StopAllCoroutines();
        // Skipped when already Hidden so the disappear clip is not replayed.
        if(state != State.Hidden) {
            StartCoroutine(disappearCoroutine(_instant));
        }

        lastChapterIndex = -1;
    }


    IEnumerator appearCoroutine (bool _instant, float _appearDelay) {
        state = State.Appearing;
        if(_instant) {
            clipAppear.play(false, true);
        }
        else {
            clipAppear.play(true, true);
            // MenuLevelList passes appearDelay times the level index, so with 0.5 the third level
            // waits 1 second and the levels come in one after another.
            yield return new WaitForSeconds(_appearDelay);
            clipAppear.play(false, false);
        }
        state = State.Visible;
    }

    IEnumerator disappearCoroutine (bool _instant) {
        state = State.Disappearing;
        clipDisappear.play(false, _instant);
        // State stays Disappearing, which blocks input, for the clip's length.
        if(!_instant) { yield return new WaitForSeconds(clipDisappear.length); }
        state = State.Hidden;
    }
}
