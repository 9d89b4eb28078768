/*
 * Chapter box whose unlockAndDie stops the running animation, plays the unlock group, waits its
 * length, then destroys its game object.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;


public class MenuChapterBox : MenuChapter {
    public AnimationGroup unlock;
    
    public override void unlockAndDie() {
        StartCoroutine(unlockAndDieCoroutine());
    }

    private IEnumerator unlockAndDieCoroutine() {
        animation.Stop();
        unlock.play();
        yield return new WaitForSeconds(unlock.length);
        Destroy(gameObject);
    }
}
