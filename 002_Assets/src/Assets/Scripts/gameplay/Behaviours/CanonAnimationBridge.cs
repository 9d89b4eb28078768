/*
 * Holds the cannon's animation nodes for full and empty idle, loading and unloading.
 */
using UnityEngine;

public class CanonAnimationPlayer : AnimationPlayerBase 
{
    public AnimationNode    nodeIdleFull;
    public AnimationNode    nodeIdleEmpty;
    public AnimationNode    nodeUnloaded;
    public AnimationNode    nodeLoading;
    public AnimationNode    nodeUnloading;
    public AnimationNode    nodeUnloadingReturn;
}
