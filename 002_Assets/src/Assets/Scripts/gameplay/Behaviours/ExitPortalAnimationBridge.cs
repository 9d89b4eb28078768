/*
 * Holds the exit portal's idle and exit animation nodes.
 */
using UnityEngine;

public class ExitPortalAnimationPlayer : AnimationPlayerBase
{
    public AnimationNode nodeIdle;
    public AnimationNode nodeExit;
}
