/*
 * Plays the return feedback, then tells the main camera to return to Psychobot.
 */
using UnityEngine;

public class IngameButtonReturnToPsychobot : IngameButton
{
  protected override void onButtonClicked()
  {
    Manager.feedback.play(FeedbackBank.gui.guiReturnToPsy);
    BtmMain.Instance.MainCamera.ReturnToPsychobot();
  }
}
