/*
 * Shows or hides the level's new marker by toggling its GameObject's active flag.
 */
using UnityEngine;

public class MenuLevelNew : BaseMonoBehaviour
{
    public bool visible {
        get { return gameObject.activeSelf; }
        set { gameObject.SetActive(value); }
    }
}
