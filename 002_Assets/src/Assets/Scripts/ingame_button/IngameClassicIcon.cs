/*
 * Fades an icon in under the Classic scheme and out otherwise, or when a popup is shown.
 */
using UnityEngine;

public class IngameClassicIcon : BaseMonoBehaviour
{
  public BaseSlaveColor icon;
  public bool hideIfPopupVisible;

  private bool visible
  {
    get
    {
      return 
        Manager.input.controlScheme == ControlScheme.Classic &&
        !(hideIfPopupVisible && MenuManager.popupVisible);
    }
  }

  protected void Start()
  {
    icon.color.a = visible ? 1 : 0;
  }

  protected void Update()
  {
    float targetAlpha = visible ? 1 : 0;
    // Moves alpha 10% of the remaining gap each frame: from 0 it reaches 0.1, then 0.19. Start
    // snaps it at once instead.
    icon.color.a += (targetAlpha - icon.color.a) * 0.1f;
  }
}
