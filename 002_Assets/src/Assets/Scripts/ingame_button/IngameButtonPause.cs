/*
 * Opens the ingame menu on its default pause tab when the button is clicked.
 */
using UnityEngine;

public class IngameButtonPause : IngameButton
{
  protected override void onButtonClicked()
  {
    BtmMain.Instance.loadIngameMenu(
      BtmMain.Instance.defaultPauseTab,
      BtmBlockPalette.PaletteSlot.Count);
  }
}
