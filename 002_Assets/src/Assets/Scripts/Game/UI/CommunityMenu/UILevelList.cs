/*
 * Level list layout: root transform, UILevel prefab, and spacing defaulting to 100.
 */
using UnityEngine;

public class UILevelList : BaseMonoBehaviour {
    public Transform uiRoot;
    public UILevel uiLevelPrefab;
    public float uiSpacing = 100;
}
