/*
 * Broken-robot chapter whose only override plays fadeIn after an unlock.
 */
using UnityEngine;


public class MenuChapterRobotBroken : MenuChapter {
    public AnimationGroup fadeIn;

    public override void fadeInAfterUnlock() {
        fadeIn.play();
    }
}
