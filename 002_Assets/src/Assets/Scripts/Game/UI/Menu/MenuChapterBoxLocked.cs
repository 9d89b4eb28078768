/*
 * Locked chapter box. After the base idle setup it asserts that the chapter is locked and has an
 * unlock condition. It then fills the unlock display using MenuChapterHidden's static setup.
 */
using UnityEngine;

public class MenuChapterBoxLocked : MenuChapterBox {
    public GameObject unlockRoot;
    public UILabel unlockLabel;
    public GameObject memoryBlockIcon;
    public GameObject bonusKeyIcon;
    public GameObject percentIcon;

    public override void setup(ChapterSave _chapter) {
        base.setup(_chapter);
        DebugExt.AssertError(_chapter.state == ChapterState.Locked, "wrong robot prefab?");
        DebugExt.AssertError(_chapter.gameChapter.unlockCondition != ChapterUnlockCondition.None, "no unlock condition --> use MenuChapterBox instead");
        
        // Passes the unlock condition and count, where the hidden chapter passes its appear data.
        MenuChapterHidden.setup(_chapter.gameChapter.unlockCondition, _chapter.gameChapter.unlockItemCount, unlockRoot, unlockLabel, memoryBlockIcon, bonusKeyIcon, percentIcon);
    }
}
