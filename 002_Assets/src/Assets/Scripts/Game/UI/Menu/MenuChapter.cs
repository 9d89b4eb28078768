/*
 * Base for chapter visuals in the chapter menu. setup rewinds and plays the idle group. The
 * unlock, fade-in and letter hooks throw NotImplementedException unless a subclass overrides them.
 */
using System;
using UnityEngine;

public class MenuChapter : BaseMonoBehaviour {
    public AnimationGroup idle;

    public virtual void setup(ChapterSave _chapter) {
        idle.goToStart();
        idle.play();
    }

    public virtual void unlockAndDie() {
        throw new NotImplementedException("wrong robot prefab?");
    }

    public virtual void fadeInAfterUnlock() {
        throw new NotImplementedException("wrong robot prefab?");
    }

    public virtual Coroutine openLetter() {
        throw new NotImplementedException("wrong robot prefab?");
    }

    public virtual void closeLetter() {
        throw new NotImplementedException("wrong robot prefab?");
    }
}
