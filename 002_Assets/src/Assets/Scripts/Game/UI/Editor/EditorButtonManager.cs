using UnityEngine;


///<summary>
/// This class manages all ingame buttons (Menu, Edit, Test, Play) that are displayed in the level editor.
/// It hides/shows/fades them as needed.
///
/// It listens to input events, and to pause the input handler if the buttons are being pressed or hovered.
///</summary>
public class EditorButtonManager : BaseButtonManager {
    private BtmInputListener listener = new BtmInputListener(InputListenerType.Button);
    public IngameButton[] buttons;
    public float notMouseOverAlpha = 0.5f;
    public float classicSchemeAlpha = 0.5f;

    protected void Awake() {
        for (int i = 0; i < buttons.Length; i++) {
            // Give every button a reference to this manager before any of them updates.
            buttons[i].manager = this;
        }
    }

    protected void Update() {
        BtmMain main = BtmMain.Instance;
        BtmLevel level = main.Level;
        BtmRewind rewind = BtmRewind.instance;

        // Buttons appear only in edit mode, with no main menu, start sequence, end scene or rewind
        // to keyframe running.
        bool show = level != null && level.IsInEditMode() && !main.mainMenuScene.loaded && !main.levelStartSequencePlaying && !main.levelEndScene.loaded && !rewind.isUndoingUntilLastKeyframe;

        // Always remove the listener so that we can check for mouseOver, EVEN IF we do not show the buttons!
        // This is needed because if we turn this menu off (e.g. for minimap edit), we'd receive touch input when we tap a menu button that is no longer visible.
        if (Manager.input.CanListen(listener)) {
            Manager.input.RemoveListener(listener);
        }

        for (int i = 0; i < buttons.Length; i++) {
            IngameButton button = buttons[i];
            button.gameObject.SetActive(show);
        }
        if (!show) return;

        bool startJustPressed = isStartJustPressed();
        // && binds tighter than ||: Escape always toggles the menu, the start button only when no
        // popup is visible.
        if (Input.GetKeyUp(KeyCode.Escape) || startJustPressed && !MenuManager.popupVisible) {
            main.toggleIngameMenu();
        }

        bool show_buttons = !main.paused && !level.editor.ShouldHideInventory;
        bool useTouchControls = Manager.input.controlScheme == ControlScheme.Touch;

        // Show/hide ingame buttons.
        for (int i = 0; i < buttons.Length; i++) {
            IngameButton button = buttons[i];
            button.visible = show_buttons;
        }

        // Check whether any ingame button is under the cursor (needed to save player clicks).
        bool mouse_over = false;
        for (int i = 0; i < buttons.Length; i++) {
            IngameButton button = buttons[i];
            if (button.visible && button.button.button.isMouseOver) {
                mouse_over = true;
                break;
            }
        }

        // Touch is fully opaque only while a shown button is hovered, else notMouseOverAlpha;
        // other schemes always use classicSchemeAlpha.
        this.targetAlpha = useTouchControls ? (mouse_over && show_buttons ? 1 : notMouseOverAlpha) : classicSchemeAlpha;

        // Input pauses and the listener is pushed only on frames with the cursor over a button; it
        // was removed earlier this frame.
        Manager.input.pausedThisFrame = mouse_over;
        if (mouse_over) {
            Manager.input.PushListener(listener);
        }
    }
}
