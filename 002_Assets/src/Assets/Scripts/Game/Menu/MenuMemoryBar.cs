/*
 * Shows or hides the memory bar by toggling its own GameObject's active flag.
 */
using UnityEngine;

public class MenuMemoryBar : BaseMonoBehaviour
{
    public bool visible {
        get { return gameObject.activeSelf; }
        set { gameObject.SetActive(value); }
    }
}
