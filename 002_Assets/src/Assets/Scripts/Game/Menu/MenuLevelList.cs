/*
 * Shows the levels of the chapter selected in chapterList. It fills each MenuLevel from the
 * profile, plays a one- or five-level layout clip, shows the hovered level's title and starts the
 * level that is clicked. inTransition blocks input from hide until show has finished. Awake hides
 * instantly, so nothing reacts until the first show. A single LevelInfo is refilled for every
 * level.
 */
using System.Collections;

using UnityEngine;

public class MenuLevelList : BaseMonoBehaviour
{
    public MenuChapterList chapterList;
    public MenuLevel[] menuLevels;
    public UILabel levelTitle;
    public AnimationNode clipLevelX1;
    public AnimationNode clipLevelX5;
    public float appearDelay = 0.5f;

    /// <summary>
    /// Shared and refilled per level; MenuLevel clones it when it must keep the data past the call.
    /// </summary>
    readonly LevelInfo info = new LevelInfo();

    bool inTransition;
    bool playLevelRequested;

    public void hide (bool _instant = false) {
        // Repeated hides while already transitioning are ignored, including the per-frame hide
        // from Update when no profile is loaded.
        if(inTransition) { return; }
        inTransition = true;
        hideLevels(_instant);
        clearLevelTitle();
    }

    public void show (bool _instant = false) {
        var chapter = BtmGameProfile.current.chapters[chapterList.currentChapterIndex];
        switch(chapter.state) {
            case ChapterState.Hidden: 
                hideLevels(_instant);
                // Hidden chapters show no levels but end the transition at once so input resumes.
                inTransition = false;
                break;
            case ChapterState.Locked: 
            case ChapterState.Unlocked: 
            case ChapterState.Repaired:
                StartCoroutine(showCoroutine(chapter, _instant)); 
                break;
            default: throw new System.ArgumentOutOfRangeException();
        }
    }

    IEnumerator showCoroutine (ChapterSave _chapter, bool _instant) {
        setupLevels(_chapter, _instant);
        // Big-mama chapters use the single-level layout.
        if(_chapter.isBigMamaChapter) { 
            clipLevelX1.play(false); 
        }
        else if(!_chapter.isBonusLevelUnlocked) {
            clipLevelX5.play(true, true);
        }
        else if(!_chapter.bonusLevelUnlockAnimViewed) {
            clipLevelX5.play(true, true);
            // Waits until the fifth level, whose delay is appearDelay * 4, has finished appearing;
            // with 0.5 and a 0.3-second clip that is 2.3 seconds. The flag then stops the reveal
            // from replaying.
            yield return new WaitForSeconds((appearDelay * 4) + menuLevels[0].clipAppear.length);
            clipLevelX5.play(false);
            _chapter.bonusLevelUnlockAnimViewed = true;
        }
        else {
            clipLevelX5.play(false, true);
        }
        inTransition = false;
    }

    void hideLevels (bool _instant) {
        foreach(var level in menuLevels) {
            level.hide(_instant);
        }
    }

    void setupLevels (ChapterSave _chapter, bool _instant) {
        var labelFormat = _chapter.gameChapter.levelLabelFormat;

        info.chapterIndex = chapterList.currentChapterIndex;
        info.chapterSave = _chapter;

        // menuLevels needs at least as many entries as the chapter has levels.
        for(int i = 0; i < _chapter.levels.Length; ++i) {
            info.levelIndex = i;
            info.levelSave = _chapter.levels[i];
			info.computeGoal();

            var level = menuLevels[i];
            // Locked levels get no label; others format the 1-based number, so index 0 shows 1.
            // Each level's appear delay is appearDelay times its index.
            level.setup(info, info.levelSave.isLocked ? string.Empty : labelFormat.format(i + 1), _instant, appearDelay * i);
        }
    }


    protected void Awake () {
        hide(true);
    }


    protected void Update () {
		if(BtmGameProfile.current == null) { hide(true); return; }
        if(inTransition) { return; }
        updateInput();
    }

    void updateInput () {
        // Once a level has been requested, further input is ignored.
        if(playLevelRequested) { return; }
        if(!chapterList.allowInput) { return; }

        var chapter = BtmGameProfile.current.chapters[chapterList.currentChapterIndex];
        int mouseOverIndex = -1;
        for(int i = 0; i < chapter.levels.Length; ++i) {
            LevelSave level = chapter.levels[i];
            MenuLevel menuLevel = menuLevels[i];
            if(level.isLocked) {
                // Clicking a locked level only notifies chapterList.
                if(menuLevel.button.isClicked) {
                    chapterList.onLockedLevelClicked();
                    return;
                }
            }
            else {
                if(menuLevel.button.isClicked) {
                    onPlayLevel(i);
                    return;
                }
                // The loop keeps going, so when several buttons report hover the highest index
                // wins.
                if(menuLevel.button.isMouseOver) {
                    mouseOverIndex = i;
                }
            }
        }
        if(mouseOverIndex != -1) {
            setLevelTitle(mouseOverIndex);
        }
        else {
            clearLevelTitle();
        }
    }

    void onPlayLevel (int _iLevel) {
        playLevelRequested = true;
        FeedbackBank.gui.helperPlayLevelSelectedDependingProgression(BtmGameProfile.current != null ? BtmGameProfile.current.completion : 0);
        chapterList.screen.playLevel(chapterList.currentChapterIndex, _iLevel);
    }

    void setLevelTitle (int _iLevel) {
        // Titles come from the static chapter table, not from the profile.
        var chapter = MetaGame.table.Chapters[chapterList.currentChapterIndex];
        levelTitle.text = chapter.getLevelTitle(_iLevel);
    }

    void clearLevelTitle () {
        levelTitle.text = string.Empty;
    }
}
