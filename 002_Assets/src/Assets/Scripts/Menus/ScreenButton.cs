/*
 * Holds per-frame input state for one menu button. It tracks whether the pointer is over the
 * button and whether it was clicked, either by the pointer or by one of its gamepad trigger
 * buttons. It also gives the button's rectangle in world and GUI space. update must run once per
 * frame, since the enter and exit edges compare against the previous frame's hover.
 */
using System;
using UnityEngine;

[Serializable]
public class ScreenButton
{
    public XboxInput[] triggerButtons;
    public bool allowTriggerButtonsIfPopupVisible;
    /// <summary>
    /// Local-space rectangle; the default spans -100 to 100 on both axes around the owner's origin.
    /// </summary>
    public Rect rect = new Rect(-100, -100, 200, 200);

    bool _enabled = true;
    bool _screenFocused = true;


    bool wasMouseOver;

    public Transform transform { get; private set; }


    public void init (Transform _transform) {
        transform = _transform;
    }

    public virtual void onEnable () {
        wasMouseOver = false;
        isMouseOver = false;
        isJustUp = false;
    }


    public bool enabled {
        get { return _enabled; }
        set {
            if(_enabled == value) { return; }
            _enabled = value;
            // Clearing isJustUp stops a click recorded before the change from being read until the
            // next update.
            isJustUp = false;
        }
    }

    public bool screenFocused {
        get { return _screenFocused; }
        set {
            if(_screenFocused == value) { return; }
            _screenFocused = value;
            isJustUp = false;
        }
    }

    public virtual void update () {
        wasMouseOver = isMouseOver;

        // Disabled or unfocused buttons report no hover and no click.
        if(enabled && screenFocused) {
            isMouseOver = Manager.menu.isFocused(this);
            isJustUp = isJustUpInternal;
        }
        else {
            isMouseOver = false;
            isJustUp = false;
        }
    }

    public bool isMouseOver { get; private set; }

    /// <summary>
    /// For example, not hovered last frame and hovered now gives true for this frame only.
    /// </summary>
    public bool isMouseEnter { get { return isMouseOver && !wasMouseOver; } }

    public bool isMouseExit { get { return !isMouseOver && wasMouseOver; } }

    public bool isJustUp { get; private set; }

    bool isJustUpInternal {
        get {
            // A pointer release over the button is checked before the popup test, so it still
            // counts while a popup is shown; only trigger buttons are blocked by popups, unless
            // allowTriggerButtonsIfPopupVisible is set.
            if(Manager.menu.isJustUp && isMouseOver) { return true; }
            if(!allowTriggerButtonsIfPopupVisible && MenuManager.popupVisible) { return false; }
            for(int i = 0; i < triggerButtons.Length; ++i) { if(Manager.action.isJustUp(triggerButtons[i])) return true; }
            return false;
        }
    }

    /** this is useful for UI draggable components (such as scrollbars, see PlayCustomScreenButton). */
    public bool isPressed {
        get {
            if(Manager.menu.isPressed && isMouseOver) { return true; }
            for(int i = 0; i < triggerButtons.Length; ++i) { if(Manager.action.isPressed(triggerButtons[i])) return true; }
            return false;
        }
    }

    public bool isClicked {
        get { return isJustUp; }
    }

    public Rect worldRect {
        get {
            var xy1 = transform.TransformPoint(rect.xMinYMin());
            var xy2 = transform.TransformPoint(rect.xMaxYMax());
            // The two corners are transformed separately and then rebuilt as a rectangle from
            // their minimum and maximum.
            return RectExtensions.fromMinMax(xy1, xy2);
        }
    }

    public Rect guiRect {
        get { return Manager.menu.camera.worldToGUIRect(worldRect); }
    }
}
