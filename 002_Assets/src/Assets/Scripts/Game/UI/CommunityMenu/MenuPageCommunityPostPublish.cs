/// <summary>
/// Community page holding view and cancel buttons.
/// </summary>
public class MenuPageCommunityPostPublish : CommunityMenuPage {
    public UIButton buttonView;
    public UIButton buttonCancel;
}
