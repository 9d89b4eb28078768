/*
 * Holds the slime's walk, turn, fall and rise animation nodes.
 */
using UnityEngine;

public class SlimeAnimationPlayer : AnimationPlayerBase
{
    public AnimationNode nodeWalkRight;
    public AnimationNode nodeWalkLeft;
    public AnimationNode nodeTurn;
    public AnimationNode nodeFall;
    public AnimationNode nodeRise;
}
