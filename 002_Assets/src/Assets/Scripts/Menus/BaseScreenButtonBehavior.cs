/*
 * Base for behaviours that own ScreenButtons. Each registered button is updated every frame and is
 * told when the component is enabled and when its enclosing MenuScreen gains or loses focus.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class BaseScreenButtonBehavior : BaseMonoBehaviour
{
    MenuScreen screen;
    readonly List<ScreenButton> buttons = new List<ScreenButton>();


    /// <summary>
    /// Call this from Awake so the button is registered before Start pushes the initial focus
    /// state.
    /// </summary>
    protected void initButton (ScreenButton _button) {
        _button.init(transform);
        buttons.Add(_button);
    }

    protected void updateButtons () {
        for(int i = 0; i < buttons.Count; ++i) {
            var button = buttons[i];
            button.update();
        }
    }

    protected void OnEnable () {
        for(int i = 0; i < buttons.Count; ++i) {
            var button = buttons[i];
            button.onEnable();
        }
    }

    protected void Start () {
        screen = getComponentInAncestorsOrSelf<MenuScreen>();
        // Without an enclosing MenuScreen, buttons keep their default of focused.
        if(screen) {
            screen.onFocusStateChanged += onScreenFocusChanged;
            onScreenFocusChanged();
        }
    }

    void onScreenFocusChanged () {
        bool screenFocused = screen.focused;
        for(int i = 0; i < buttons.Count; ++i) {
            var button = buttons[i];
            button.screenFocused = screenFocused;
        }
    }

    /// <summary>
    /// Overrides must call base.Update or the buttons stop updating.
    /// </summary>
    protected virtual void Update () {
        updateButtons();
    }
}
