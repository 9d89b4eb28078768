/*
 * Publish page for a community level: goal label, title, description and change-description
 * inputs, publish and cancel buttons, and a follow-up post-publish dialog.
 */
using UnityEngine;

public class MenuPageCommunityPublish : CommunityMenuPage {
    public CommunityLevel level;
    public UILabel labelGoal;
    public UIInput inputTitle;
    public UIInput inputDescription;
    public GameObject fieldChangeDescription;
    public UIInput inputChangeDescription;
    public UIButton buttonPublish;
    public UIButton buttonCancel;

    public MenuPageCommunityPostPublish dialogPostPublish;
}
