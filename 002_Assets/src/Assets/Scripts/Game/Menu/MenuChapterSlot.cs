/*
 * Shows one chapter of the current profile as a robot instance built from a prefab picked by the
 * chapter's type and state, and handles clicks on it. Setting chapterIndex rebuilds the robot.
 * Update rebuilds it again whenever the saved chapter state no longer matches the state the robot
 * was built for. takeRobot moves an existing robot in from another slot without rebuilding. A
 * click unlocks a game chapter (with a timed sequence that blocks menu input), plays a cinematic,
 * or opens a letter.
 */
using System;
using System.Collections;
using UnityEngine;

public class MenuChapterSlot : BaseMonoBehaviour
{
    public MenuChapter hiddenRobotPrefab;
    public MenuChapter boxRobotPrefab;
    public MenuChapter lockedBoxRobotPrefab;
    public MenuChapter defaultBrokenRobotPrefab;
    public MenuChapter defaultSolvedRobotPrefab;
    MenuChapter robot;
    public float unlockSequenceDuration = 2;

    /// <summary>
    /// Starts at int.MinValue so the first chapterIndex assignment differs and builds a robot;
    /// getChapter treats any negative index as no chapter.
    /// </summary>
    int _chapterIndex = int.MinValue;
    /// <summary>
    /// Overwritten by setupRobot; Update only compares it while a robot exists, which is after
    /// setupRobot has run.
    /// </summary>
    ChapterState chapterState = (ChapterState)(-1);


    protected void Update () {
        if(!robot) { return; }

        var chapter = getChapter();
        if(chapter == null) { return; }

        // For example, a game chapter that moves from Unlocked to Repaired gets its broken robot
        // replaced by the solved one.
        if(chapter.state != chapterState) {
            destroyRobot();
            setupRobot(chapter);
        }
    }

    public void takeRobot (MenuChapterSlot _fromSlot, int _iChapter) {
        // Writes the field, not the property, so no new robot is instantiated; the moved robot is
        // kept, and Update rebuilds only if this slot's recorded chapterState differs from the
        // chapter's state.
        _chapterIndex = _iChapter;

        if(robot) { Destroy(robot.gameObject); }
        robot = _fromSlot.robot;
        // Clearing the source slot's reference stops that slot's Update and destroyRobot from
        // touching the moved instance.
        _fromSlot.robot = null;

        if(robot) {
            robot.transform.setParent(transform);
            robot.transform.setLocalIdentity();
        }
    }

    public void onClick () {
        var chapter = getChapter();
        if(chapter == null) { return; }

        DebugExt.Log("onCurrentChapter {0} : {1} ({2})", chapterIndex, chapter.id, chapter.state);

        switch(chapter.gameChapter.type) {
            case ChapterType.Game: onClickGameChapter(chapter); break;
            case ChapterType.Cinematic: onClickCinematic(chapter); break;
            case ChapterType.Letter: onClickLetter(chapter); break;
            // Any chapter type other than the three handled throws.
            default: throw new ArgumentOutOfRangeException();
        }
    }

    void onClickGameChapter (ChapterSave _chapter) {
        // Only Locked game chapters react; clicks on unlocked or repaired ones do nothing here.
        if(_chapter.state != ChapterState.Locked) { return; }

        if(BtmGameProfile.current.unlockIfConditionMet(_chapter)) {
            // The state is set before the sequence because setupRobot reads it to pick the
            // broken-robot prefab and records it, so Update sees no mismatch afterwards.
            _chapter.state = ChapterState.Unlocked;
            StartCoroutine(playUnlockSequence(_chapter));
        }
        else {
            DebugExt.Log("chapter can't be unlocked, need {0} items", _chapter.gameChapter.unlockItemCount);
        }
    }

    IEnumerator playUnlockSequence (ChapterSave _chapter) {
        MenuManager.allowInput = false;
        // The old robot is handed to unlockAndDie rather than destroyed here, and the reference is
        // dropped so setupRobot can put the new instance in its place.
        robot.unlockAndDie();
        robot = null;
        setupRobot(_chapter);
        robot.fadeInAfterUnlock();
        // Menu input stays off for unlockSequenceDuration seconds, 2 by default.
        yield return waitForSeconds(unlockSequenceDuration);
        MenuManager.allowInput = true;
    }

    void onClickCinematic (ChapterSave _chapter) {
        if(_chapter.state == ChapterState.Hidden) { return; }
        Manager.mainMenu.screenPlay.playCinematic(_chapter.gameChapter.cinematicScene);
    }

    void onClickLetter (ChapterSave _chapter) {
        if(_chapter.state == ChapterState.Hidden) { return; }
        // The profile maps this slot's chapter index to a letter index.
        int iLetter = BtmGameProfile.current.getLetterChapterIndex(chapterIndex);
        Manager.mainMenu.screenPlay.showLetter(iLetter, robot);
    }


    public int chapterIndex {
        get { return _chapterIndex; }
        set {
            if(_chapterIndex == value) { return; }
            _chapterIndex = value;
            setupRobot();
        }
    }
        
    ChapterSave getChapter () {
        var chapters = BtmGameProfile.current.chapters;
        // Out-of-range indices, including the initial int.MinValue, yield null, and every caller
        // then skips its work.
        if(chapterIndex < 0 || chapterIndex >= chapters.Length) { return null; }
        return chapters[chapterIndex];
    }

    void destroyRobot () {
        if(robot) {
            Destroy(robot.gameObject);
            robot = null;
        }
    }

    void setupRobot () {
        destroyRobot();

        var chapter = getChapter();
        if(chapter != null) {
            setupRobot(chapter);
        }
    }

    void setupRobot (ChapterSave _chapter) {
        chapterState = _chapter.state;

        MenuChapter prefab;
        // Hidden chapters use hiddenRobotPrefab whatever their type.
        if(chapterState == ChapterState.Hidden) {
            prefab = hiddenRobotPrefab;
        }
        else {
            switch(_chapter.gameChapter.type) {
                case ChapterType.Game:
                    switch(chapterState) {
                        case ChapterState.Locked:
                            // Locked game chapters show a box; chapters with isBigMamaChapter get
                            // the locked box variant.
                            prefab = _chapter.isBigMamaChapter ? lockedBoxRobotPrefab : boxRobotPrefab;
                            break;
                        case ChapterState.Unlocked:
                            // The chapter's own prefab wins; for example, an Unlocked chapter with
                            // no brokenRobotPrefab falls back to defaultBrokenRobotPrefab.
                            prefab = _chapter.gameChapter.brokenRobotPrefab ?? defaultBrokenRobotPrefab ;
                            break;
                        case ChapterState.Repaired:
                            prefab = _chapter.gameChapter.solvedRobotPrefab ?? defaultSolvedRobotPrefab;
                            break;
                        default: throw new ArgumentOutOfRangeException();
                    }
                    break;
                case ChapterType.Cinematic:
                case ChapterType.Letter:
                    // Cinematic and letter chapters use their timeline prefab for every non-hidden
                    // state.
                    prefab = _chapter.gameChapter.timelinePrefab;
                    break;
                default: throw new ArgumentOutOfRangeException();
            }
        }

        robot = Instantiate(prefab);
        robot.transform.setParent(transform);
        // The instance is parented to the slot and reset to local identity so it sits exactly at
        // the slot.
        robot.transform.setLocalIdentity();
        robot.setup(_chapter);
    }
}
