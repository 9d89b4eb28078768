/*
 * Letter chapter. openLetter returns the coroutine running the open group, so callers can yield on
 * it. closeLetter runs playAndWait(true) on that group, then resumes idle.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;


public class MenuChapterLetter : MenuChapter {
    public AnimationGroupWithDelay open;

    public override Coroutine openLetter() {
        return StartCoroutine(open.playCoroutine());
    }

    public override void closeLetter() {
        StartCoroutine(closeLetterCoroutine());
    }

    private IEnumerator closeLetterCoroutine() {
        yield return open.playAndWait(true);
        idle.play();
    }
}
