/*
 * Takes a level screenshot with both flags false when the button is clicked.
 */
using UnityEngine;

public class IngameButtonScreenshot : IngameButton
{
  protected override void onButtonClicked()
  {
    Manager.screenshot.TakeLevelScreenshot(false, false);
  }
}
