/*
 * Holds the shield's appear, idle, disappear and impulse animation nodes.
 */
using UnityEngine;

public class PsychobotShieldAnimationPlayer : AnimationPlayerBase
{
    public AnimationNode    nodeAppear;
    public AnimationNode    nodeIdle;
    public AnimationNode    nodeDisappear;
    public AnimationNode    nodeImpulse;
}
