/*
 * A screen button that, when clicked, runs a callback and then a click animation, and plays a
 * hover animation according to the selected Mode. Both animations are reset whenever the button is
 * enabled. On each update the base class's click and mouse flags decide what plays.
 */
using System;
using UnityEngine;

/// <summary>
/// A screen button playing animations on click and on mouse over.
/// </summary>
[System.Serializable]
public class AnimatedScreenButton : ScreenButton
{
    /// <summary>
    /// The mouse over animation mode.
    /// </summary>
    public enum Mode
    {
        None,
        Loop,
        OnMouseEnter,
        OnMouseEnterAndExit
    }

    /// <summary>
    /// The on click.
    /// </summary>
    public Action onClick;
    public AnimationGroup animOnMouseOver;
    public AnimationGroup animOnClick;

    /// <summary>
    /// The default plays on enter and calls play(true) on exit.
    /// </summary>
    public Mode animOnMouseOverMode = Mode.OnMouseEnterAndExit;

    #region public methods
    public override void onEnable ()
    {
        base.onEnable();

        // Rewinds both animations so each enable starts from their start position.
        animOnClick.goToStart();
        animOnMouseOver.goToStart();
    }

     public override void update ()
     {
         base.update();

         // The callback runs before the click animation starts.
         if(isClicked)
         {
             if (onClick != null)
             {
                 onClick();
             }

             animOnClick.play();
         }

         switch(animOnMouseOverMode)
         {
             case Mode.None:
                 break;
             case Mode.Loop:
                 {
                     // Loop: enter starts the animation, and exit lets the current loop finish
                     // before it stops.
                     if(isMouseEnter)
                     {
                         animOnMouseOver.play();
                     }
                     else if(isMouseExit)
                     {
                         animOnMouseOver.stop(StopMode.FinishLoop);
                     }
                 }
                 break;
             case Mode.OnMouseEnter:
                 {
                     // Plays on enter only; leaving does not stop it.
                     if (isMouseEnter)
                     {
                         animOnMouseOver.play();
                     }
                 }
                 break;
             case Mode.OnMouseEnterAndExit:
                 {
                     if (isMouseEnter)
                     {
                         animOnMouseOver.play();
                     }
                     else if (isMouseExit)
                     {
                         // On exit this calls play with true instead of stopping, unlike Loop.
                         animOnMouseOver.play(true);
                     }
                 }
                 break;
             default:
                 // Reached only for values outside the declared modes, such as a cast integer.
                 throw new ArgumentOutOfRangeException();
         }

     }
    #endregion
}
