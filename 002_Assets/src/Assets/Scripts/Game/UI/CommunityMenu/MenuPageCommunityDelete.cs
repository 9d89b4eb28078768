/// <summary>
/// Community menu page holding a level-title label plus delete and cancel buttons.
/// </summary>
public class MenuPageCommunityDelete : CommunityMenuPage {
    public UILabel levelTitle;
    public UIButton buttonDelete;
    public UIButton buttonCancel;
}
