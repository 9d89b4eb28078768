/*
 * Undoes to the last keyframe on click, or when U is released while the button is enabled.
 */
using UnityEngine;

public class IngameButtonUndo : IngameButton
{
  protected override void onButtonClicked()
  {
    BtmRewind.instance.undoUntilLastKeyframe();
  }

  protected override void Update()
  {
    base.Update();

    if (this.usable && Input.GetKeyUp(KeyCode.U))
    {
      onButtonClicked();
    }
  }
}
