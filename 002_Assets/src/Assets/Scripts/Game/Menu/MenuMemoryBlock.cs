/*
 * Holds a memory block's animation clips and shows or hides the block by toggling its own
 * GameObject's active flag.
 */
using UnityEngine;

public class MenuMemoryBlock : BaseMonoBehaviour
{
    public Animation animation;
    public AnimationClip clipOff;
    public AnimationClip clipOffToOn;
    public AnimationClip clipOn;

    public bool visible {
        get { return gameObject.activeSelf; }
        set { gameObject.SetActive(value); }
    }
}
