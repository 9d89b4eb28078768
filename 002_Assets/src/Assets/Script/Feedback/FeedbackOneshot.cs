/*
 * Oneshot feedback asset bundling optional audio, particle, custom and camera parts, plus two
 * actors. runtimeParams sets the actors for the current play and runtimeParamsClear clears them.
 */
using UnityEngine;

public class FeedbackOneshot : Feedback
{
    public AudioNodesBase audio;
    public ParticleOneshot particle;
    public CustomOneshot custom;
    public CameraEffectOneshot camera;

    protected ActorBase actor1;
    protected ActorBase actor2;
    public ActorBase Actor1 { get { return actor1; } }
    public ActorBase Actor2 { get { return actor2; } }

    public void runtimeParams(ActorBase _actor1, ActorBase _actor2)
    {
        actor1 = _actor1;
        actor2 = _actor2;
    }

    public void runtimeParamsClear()
    {
        actor1 = null;
        actor2 = null;
    }

    /// <summary>
    /// MemberwiseClone copies field references, so the clone shares the audio, particle, custom and
    /// camera objects with the original.
    /// </summary>
    public FeedbackOneshot ShallowCopy()
    {
        return (FeedbackOneshot)this.MemberwiseClone();
    }
}
