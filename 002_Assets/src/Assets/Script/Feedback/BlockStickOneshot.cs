/*
 * A custom oneshot that spawns a HilightStick between two stuck actors. CustomManager instantiates
 * the hilight returned by instanciationObject, then hands the instance to initCustomParams. That
 * method places it at the midpoint of the two actors' visuals and orients it according to their
 * GlobalCoID values. It then starts an iTween scale-up from zero. The actors are read from the
 * block bank's blockStick oneshot, so its runtime params must be set before this plays.
 */
using UnityEngine;
using System.Collections;

public class BlockStickOneshot : CustomOneshot
{
    public HilightStick hilight;

    public override Object instanciationObject()
    {
        return hilight;
    }

    public override void initCustomParams(Object _instance)
    {
        HilightStick hilight = (HilightStick)_instance;
        ActorBase actor1 = FeedbackBank.block.blockStick.Actor1;
        ActorBase actor2 = FeedbackBank.block.blockStick.Actor2;
        // Lerp at 0.5 gives the midpoint; for example, visuals at x 2 and x 3 put the hilight at x
        // 2.5.
        Vector3 middle = Vector3.Lerp(actor2.VisualBase.position, actor1.VisualBase.position, 0.5f);
        hilight.transform.position = middle;

        Vector3 localEulers = Vector3.zero;
        Vector3 scaleHint = Vector3.one;

        // Different GlobalCoID keeps rotation 0 and unit scale. Equal GlobalCoID rotates the
        // hilight by -90 degrees on z and flips the middle part's y scale.
        if (actor1.GlobalCoID != actor2.GlobalCoID)
        {
            if (actor1.GlobalCoID > actor2.GlobalCoID)
            {
                ActorBase tmp = actor1;
                actor1 = actor2;
                actor2 = tmp;
            }            
            localEulers.z = 0;
            
        }
        else
        {
            if(actor1.GlobalLiID < actor2.GlobalLiID)
            {
                ActorBase tmp = actor1;
                actor1 = actor2;
                actor2 = tmp;
            }
            localEulers.z = -90;
            scaleHint = new Vector3(1, -1, 1);
        }

        hilight.transform.localEulerAngles = localEulers;
        hilight.HilightMiddle.scale = scaleHint;

        // The middle starts at zero scale so the tween grows it to 2.6 over 0.1 seconds with
        // easeOutSine. Update and complete callbacks are sent by name to the hilight's game
        // object.
        hilight.HilightMiddle.transform.localScale = Vector3.zero;
        GameObject scaleTarget = hilight.HilightMiddle.gameObject;
        Hashtable arguments = new Hashtable();
        arguments.Add("time", 0.1f);
        arguments.Add("scale", new Vector3(2.6f, 2.6f, 2.6f));
        arguments.Add("easetype", iTween.EaseType.easeOutSine);
        arguments.Add("onupdatetarget", hilight.gameObject);
        arguments.Add("onupdate","onScaleUpdate");
        arguments.Add("oncompletetarget", hilight.gameObject);
        arguments.Add("oncomplete", "onScaleComplete");
        iTween.ScaleTo(scaleTarget, arguments);
    }

    protected void _onScaleUpdate()
    {
        Debug.Log("On scale update 2 ");
    }

}
