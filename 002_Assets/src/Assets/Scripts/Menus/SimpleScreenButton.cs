/*
 * Wraps a single animated ScreenButton, registering it in Awake and exposing its click.
 */
using UnityEngine;

public class SimpleScreenButton : BaseScreenButtonBehavior
{
    public AnimatedScreenButton button;


    protected void Awake () {
        initButton(button);
    }

    public bool isClicked {
        get { return button.isClicked; }
    }
}
