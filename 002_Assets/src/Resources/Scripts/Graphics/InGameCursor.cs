/*
 * Draws a software cursor on the HUD in place of the system cursor. In the Touch scheme it shows
 * one pointer. In the Classic scheme it shows a cursor plus a highlight that glides to the grid
 * cell under the input, and it falls back to the pointer while in menus. The scheme-change
 * callback is added in Awake and removed in OnDestroy. Start looks up the cameras, which
 * LateUpdate needs, and LateUpdate also shows the editor tweak and pick icons while the level is
 * in edit mode.
 */
using System;
using UnityEngine;

public class InGameCursor : BaseMonoBehaviour {

    // reference target fps, used to scale the smoothing of the classic cell
    private const float targetFramerate = 60.0f;

    public Transform mouseCursor;
    public Transform classicCursor;
    public Transform classicCell;
    public PlaneXY TweakIcon;
    public PlaneXY PickIcon;

    protected Camera hudCamera;
    protected Camera gameCamera;

    public float classicCellSmooth = 0.5f;

    protected void Awake() {
        BtmInputManager.onControlSchemeChange += onControlSchemeChange;
    }

    protected void OnDestroy() {
        BtmInputManager.onControlSchemeChange -= onControlSchemeChange;
    }

    protected void Start() {
        // The system cursor is hidden again every frame in LateUpdate.
        Screen.showCursor = false;
        // figure out your cameras
        hudCamera = BtmMain.Instance.MainCamera.m_HudCamera;
        gameCamera = BtmMain.Instance.MainCamera.m_MainCamera;
        onControlSchemeChange();
    }

    private Vector3 getMousePos() {
        Vector3 screenPos = Manager.input.InputScreenPosition;
        // The HUD camera turns the screen point into HUD space, and the cursor keeps its own
        // depth.
        Vector3 worldPos = hudCamera.ScreenToWorldPoint(screenPos);
        worldPos.z = mouseCursor.position.z;
        return worldPos;
    }

    /// <summary>
    /// Maps a game-world point to the HUD by going through screen space with the game camera and
    /// then the HUD camera.
    /// </summary>
    private Vector3 worldToHud(Vector3 _worldPos) {
        Vector3 screenPos = gameCamera.WorldToScreenPoint(_worldPos);
        Vector3 worldPos = hudCamera.ScreenToWorldPoint(screenPos);
        worldPos.z = mouseCursor.position.z;
        return worldPos;
    }

    protected void LateUpdate() {
        Screen.showCursor = false;
        mouseCursor.position = getMousePos();
        classicCursor.position = mouseCursor.position;

        if (Manager.input.controlScheme == ControlScheme.Classic) {
            updateClassic();
        }
        BtmMain manager = BtmMain.Instance;
        if (manager.Level == null || !manager.Level.IsInEditMode()) {
            TweakIcon.gameObject.SetActive(false);
            PickIcon.gameObject.SetActive(false);
        } else {
            TweakIcon.gameObject.SetActive(BtmMain.Instance.Level.editor.Controller.Cursor.CanTweak);
            PickIcon.gameObject.SetActive(BtmMain.Instance.Level.editor.Controller.Cursor.CanPick);
        }
    }

    private bool mouseCursorVisible {
        get { return mouseCursor.gameObject.activeSelf; }
        set { mouseCursor.gameObject.SetActive(value); }
    }

    private bool classicCursorVisible {
        get { return classicCursor.gameObject.activeSelf; }
        set { classicCursor.gameObject.SetActive(value); }
    }

    private bool classicCellVisible {
        get { return classicCell.gameObject.activeSelf; }
        set { classicCell.gameObject.SetActive(value); }
    }

    private void onControlSchemeChange() {
        switch (Manager.input.controlScheme) {
            case ControlScheme.Touch:
                mouseCursorVisible = true;
                classicCursorVisible = false;
                classicCellVisible = false;
                break;
            case ControlScheme.Classic:
                updateClassicVisibility();
                // A smoothing of 1 puts the cell highlight right on the cell when the frame takes
                // 1/60 s.
                updateClassicCellPosition(1.0f);
                break;
            default:
                // Any scheme other than Touch or Classic throws.
                throw new ArgumentOutOfRangeException();
        }
    }
    
    private void updateClassic() {
        updateClassicVisibility();
        if (classicCellVisible) {
            updateClassicCellPosition(classicCellSmooth);
        }
    }

    private void updateClassicVisibility() {
        // In menus the plain pointer is shown instead of the classic cursor, and the cell
        // highlight is also hidden while classic input is paused.
        bool showMouseCursor = Manager.input.isInMenu;
        mouseCursorVisible = showMouseCursor;
        classicCursorVisible = !showMouseCursor;
        classicCellVisible = (!showMouseCursor && !Manager.input.classicPaused);
    }

    private void updateClassicCellPosition(float _smooth) {
        Vector3 pos = Manager.input.InputWorldPosition;
        BtmCellID cellID = BtmGridUtil.GetCellID(pos.x, pos.y);
        Vector2 cellWorldPos = BtmGridUtil.SnapToGrid(cellID);
        Vector2 cellHudPos = worldToHud(cellWorldPos);
        Vector2 currentPos = classicCell.position;
        // The step is scaled to 60 fps, so with smoothing 0.5 at 1/60 s the highlight covers half
        // the remaining distance each frame.
        currentPos += (cellHudPos - currentPos) * _smooth * Time.deltaTime * targetFramerate;
        classicCell.position2d(currentPos);
    }

}
