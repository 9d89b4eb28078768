/*
 * Level-details button set holding play, view and delete buttons, a loading indicator, and star
 * and vote widgets.
 */
using UnityEngine;

public class SubscribedLevelButtons : UILevelDetailsButtons {
    public UIButton buttonPlay;
    public UIButton buttonView;
    public UIButton buttonDelete;
    public GameObject uiLevelLoading;
    public UILevelStars uiStars;
    public UILevelVote uiVote;

    protected override void setupLevel() {}
}
