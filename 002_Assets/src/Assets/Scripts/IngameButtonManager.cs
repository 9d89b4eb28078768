using UnityEngine;

/// <summary>
/// Drives the in-level buttons each frame: shows or hides them, sets a shared alpha target, and
/// reports mouse hover to the input system.
/// </summary>
public class IngameButtonManager : BaseButtonManager
{
  public IngameButton buttonPause;
  public IngameButton buttonUndo;
  public IngameButton buttonReturnToPsychobot;
  public IngameButton buttonEdit;           // Workshop only
  public IngameButton buttonScreenshot;     // Workshop only

  private IngameButton[] buttons;

  // The achieved alpha reduction when the mouse isn't hovering over a button.
  public float notMouseOverAlpha = 0.5f;

  // The achieved alpha reduction under the CLASSIC control scheme.
  public float classicSchemeAlpha = 0.5f;

  protected void Awake()
  {
    // Init the buttons.
    buttons = new IngameButton[] { 
      buttonPause, 
      buttonUndo,
      buttonReturnToPsychobot,
      buttonEdit,
      buttonScreenshot };

    // Let each button know its manager.
    for (int i=0; i < buttons.Length; i++)
    {
      // Every button field must be assigned. A null entry throws here. Buttons read
      // manager.cooldown and manager.targetAlpha, so this must run before they become visible or
      // update.
      buttons[i].manager = this;
    }
  }

  protected void Update()
  {
    BtmMain main = BtmMain.Instance;
    BtmLevel level = main.Level;
    BtmRewind rewind = BtmRewind.instance;

    bool active = 
      level != null && 
      !level.IsInEditMode() && 
      !main.mainMenuScene.loaded &&
      !main.levelStartSequencePlaying &&
      !main.levelEndScene.loaded &&
      !rewind.isUndoingUntilLastKeyframe;

    // Disable buttons when they can't be used.
    setButtonsActive(active);

    // While inactive the buttons are deactivated, so visibility, alpha and pausedThisFrame are not
    // updated this frame.
    if (!active)
    {
      return;
    }

    // If the Menu Key is pressed to close the menu or if the
    // the Start button is pressed on the gamepad, behave like
    // when the pause button is pressed.
    bool startJustPressed = isStartJustPressed();
    // Escape toggles the menu even while a popup is shown; the gamepad Start button only does so
    // when no popup is visible.
    if (Input.GetKeyUp(KeyCode.Escape) || 
      (startJustPressed && !MenuManager.popupVisible))
    {
      main.toggleIngameMenu();
    }

    bool bInGame = !main.paused && 
      !(Manager.communityMenu && Manager.communityMenu.hasPage);
    ControlScheme controlScheme = Manager.input.controlScheme;
    bool bTouchScheme = controlScheme == ControlScheme.Touch;
    

    // Show buttons
    buttonPause.visible = bInGame && bTouchScheme;
    buttonUndo.visible = bInGame &&
      (rewind.hasKeyframe);
    
    buttonUndo.hintVisible(buttonUndo.visible && main.PlayerManager.AnyPlayerStuck);

    buttonReturnToPsychobot.visible = bInGame && level.RequestReturnToPsychobotIcon();
    buttonReturnToPsychobot.hintVisible(buttonReturnToPsychobot.visible && buttonReturnToPsychobot.visible);

    buttonEdit.visible = bInGame && level.CanEdit;
    buttonScreenshot.visible = buttonEdit.visible;

    // Check if one of the button is being hover.
    bool mouseovered = false;
    for (int i=0; i < buttons.Length; i++)
    {
      IngameButton btn = buttons[i];

      if (!btn.visible)
      {
        continue;
      }

      // Hidden buttons stay active while their alpha fades out, so they are skipped here and
      // cannot count as hovered.
      if (btn.button.button.isMouseOver)
      {
        mouseovered = true;
        break;
      }
    }

    // Set the alpha targets on the input.
    targetAlpha = 
      !bTouchScheme ? classicSchemeAlpha :
      mouseovered && bInGame ? 1 : notMouseOverAlpha;

    Manager.input.pausedThisFrame = mouseovered;
  }

  /// <summary>
  /// Reactivating a button runs IngameButton.OnEnable, which resets its alpha to 0 so it fades in
  /// again.
  /// </summary>
  private void setButtonsActive(bool _active)
  {
    for (int i=0; i < buttons.Length; i++)
    {
      IngameButton btn = buttons[i];
      btn.gameObject.SetActive(_active);
    }
  }
}
