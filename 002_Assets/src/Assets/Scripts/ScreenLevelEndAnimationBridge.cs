/*
 * Plays whichever feedback ScreenLevelEnd stored for the current reward animation.
 */
using UnityEngine;

public class ScreenLevelEndAnimationBridge : MenuAnimationBridge
{
  protected void playFeedbackMemoryBlock()
  {
    Manager.feedback.play(ScreenLevelEnd.feedbackMemoryBlock);
  }
}
