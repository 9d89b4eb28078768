/*
 * Community main page holding available, error and in-game root objects.
 */
using UnityEngine;

public class MenuPageCommunityMain : CommunityMenuPage {
    public GameObject availableRoot;
    public GameObject errorRoot;
    public GameObject ingameRoot;
}
