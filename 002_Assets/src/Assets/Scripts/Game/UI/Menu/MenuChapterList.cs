/*
 * Drives the carousel of chapter robots: seven slots centred on the current chapter, with slot 3
 * holding it. Input is read in LateUpdate while allowInput holds. Previous or next plays a cycle
 * clip, and that clip's animation event calls onEndCycling, which changes the index and shifts the
 * slots. Initialization needs a loaded profile. Screen focus changes show or hide the level list
 * and title.
 */
using System;
using UnityEngine;

public class MenuChapterList : BaseAnimationPlayer {
    private enum CycleClip {Left, Right}

    private const int slotHalfCount = 3;
    private const int slotCount = 7;

    public AnimationClip clipLeft;
    public AnimationClip clipRight;
    public MenuChapterSlot[] chapterSlots;
    public MenuScreenPlay screen;
    public MenuChapterListButtons buttons;
    public UILabel title;
    public MenuLevelList levelList;

    private bool isInit = false;
    /// <summary>
    /// Stays -1 until init copies lastChapterPlayed. setTitle indexes chapters with it, so init
    /// must come first.
    /// </summary>
    private int _currentChapterIndex = -1;

    /// <summary>
    /// Wrapper property to check whether this chapter list is ready AND that it is allowed to receive input right now.
    /// </summary>
    public bool allowInput {
        get {
            if (!isInit) return false;
            if (screen && !screen.allowInput) return false;
            if (isPlayingAnim) return false;
            if (!MenuManager.allowInput) return false;
            return true;
        }
    }

    public int currentChapterIndex {
        get {
            return _currentChapterIndex;
        }
        private set {
            // An equal value is ignored. The title refreshes here only while the screen is focused
            // or after coming from in game; otherwise focus changes set it.
            if (_currentChapterIndex == value) return;
            _currentChapterIndex = value;
            if (screen.focused || MainMenu.comingFromIngame) setTitle();
        }
    }

    public float animSpeed = 1;

    /// <summary>
    /// Slots 0 to 6 get chapter indices current-3 to current+3. With current 0 they get -3 to 3.
    /// </summary>
    private void setupSlots() {
        int i = currentChapterIndex - slotHalfCount;
        for ( int slotIdx = 0; slotIdx < slotCount; ++slotIdx ) {
            MenuChapterSlot slot = chapterSlots[slotIdx];
            slot.chapterIndex = i++;
        }
    }

    protected void Awake() {
        clearTitle();

        //init on profile loaded only if it is already loaded!
        if (BtmGameProfile.current != null) checkInit();
        // The subscription is unconditional, so a later profile load calls init again, even if the
        // list is already initialized.
        BtmGameProfile.onProfileLoaded += onProfileLoaded;
        screen.onFocusStateChanged += onScreenFocusStateChanged;
    }

    protected void OnDestroy() {
        // Removes the handler from the static profile event so it no longer references this
        // destroyed list.
        BtmGameProfile.onProfileLoaded -= onProfileLoaded;
        screen.onFocusStateChanged -= onScreenFocusStateChanged;
    }

    private void init() {
        DebugExt.AssertError(BtmGameProfile.current != null, "initializing the chapter list but the profile is null!");
        
        isInit = true;
        currentChapterIndex = BtmGameProfile.current.lastChapterPlayed;
        setupSlots();
    }

    private void checkInit() {
        if (!isInit) init();
    }

    private void onProfileLoaded() {
        init();
    }

    private void onScreenFocusStateChanged() {
        // Every state other than Unfocused calls checkInit before setTitle, which needs a valid
        // index.
        switch (screen.focusState) {
            case MenuScreenState.Unfocused:
                clearTitle();
                levelList.hide(true);
                break;
            case MenuScreenState.Transition:
                checkInit();
                setTitle();
                levelList.hide(false);
                break;
            case MenuScreenState.Focused:
                checkInit();
                levelList.show(false);
                setTitle();
                break;
            case MenuScreenState.FocusedInstant:
                checkInit();
                if (!MainMenu.comingFromIngame) levelList.show(true);
                setTitle();
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    private void clearTitle() {
        title.text = string.Empty;
    }

    /// <summary>
    /// Hidden and locked chapters show ???. An unknown state throws.
    /// </summary>
    private void setTitle() {
        ChapterSave chapter = BtmGameProfile.current.chapters[_currentChapterIndex];
        switch (chapter.state) {
            case ChapterState.Hidden: // fallthrough
            case ChapterState.Locked:
                title.text = "???";
                break;
            case ChapterState.Unlocked: // fallthrough
            case ChapterState.Repaired:
                title.text = chapter.gameChapter.title;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Handles at most one action per frame, in the order previous, next, current. allowInput is
    /// false while a cycle clip plays, so no new cycle can start mid-animation.
    /// </summary>
    protected void LateUpdate() {
        buttons.enabled = allowInput;
        if (!allowInput) return;

        if (buttons.buttonPrevChapter.isPressed) {
            onPrevChapter();
            return;
        }
        if (buttons.buttonNextChapter.isPressed) {
            onNextChapter();
            return;
        }
        if (buttons.buttonCurrentChapter.isClicked) {
            onCurrentChapter();
            return;
        }
    }

    /// <summary>
    /// Going to an earlier chapter plays clipRight and counts as a Right cycle. The index changes
    /// only when the clip's event fires.
    /// </summary>
    private void onPrevChapter() {
        if (currentChapterIndex > 0 ) {
            onStartCycling(CycleClip.Right);
            playAnim(clipRight, animSpeed);
        }
    }

    private void onNextChapter() {
        if (currentChapterIndex < BtmGameProfile.current.chapters.Length - 1) {
            onStartCycling(CycleClip.Left);
            playAnim(clipLeft, animSpeed);
        }
    }

    /// <summary> Called by AnimationEvent </summary>
    private void animEvent_cycleFinished(CycleClip _cycleClip) {
        onEndCycling(_cycleClip);
    }

    private void onStartCycling(CycleClip _cycleClip) {
        levelList.hide();
    }

    /// <summary>
    /// Right: the index drops by one. Slots are then walked from 5 down to 0, so each slot gives
    /// its robot before it is overwritten as a taker. Trace 5 to 4: slot 6 gets 7 down to slot 1
    /// getting 2, then slot 0 gets 1.
    /// </summary>
    private void onEndCycling(CycleClip _cycleClip) {
        if (_cycleClip == CycleClip.Right) {
            --currentChapterIndex;
            levelList.show();
            int currChapMinHalf = currentChapterIndex + slotHalfCount;
            for (int i = slotCount - 2; i >= 0; --i) {
                MenuChapterSlot giver = chapterSlots[i];
                MenuChapterSlot taker = chapterSlots[i+1];
                taker.takeRobot(giver, currChapMinHalf--);
            }
            chapterSlots[0].chapterIndex = currentChapterIndex - slotHalfCount;
        } else {
            ++currentChapterIndex;
            levelList.show();
            int currChapMinHalf = currentChapterIndex - slotHalfCount;
            for (int i = 1; i < slotCount; ++i) {
                MenuChapterSlot taker = chapterSlots[i-1];
                MenuChapterSlot giver = chapterSlots[i];
                taker.takeRobot(giver, currChapMinHalf++);
            }
            chapterSlots[slotCount-1].chapterIndex = currentChapterIndex + slotHalfCount;
        }
        // Rewind, Sample and Stop snap the animated objects back to the clip's first-frame pose,
        // with the slots now holding their shifted robots.
        animation.Rewind();
        animation.Sample();
        animation.Stop();
    }

    private void onCurrentChapter() {
        // Slot slotHalfCount is the centre slot, which holds the current chapter.
        chapterSlots[slotHalfCount].onClick();
        levelList.show();
        setTitle();
    }

    /// <summary>
    /// Only a locked story chapter reacts, and then it behaves like clicking the centre robot.
    /// </summary>
    public void onLockedLevelClicked() {
        ChapterSave chapter = BtmGameProfile.current.chapters[currentChapterIndex];
        if (chapter.state == ChapterState.Locked && chapter.gameChapter.type == ChapterType.Story) {
            onCurrentChapter();
        }
    }
}
