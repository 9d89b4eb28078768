/// <summary>
/// Community page with message and result labels.
/// </summary>
public class MenuPageCommunityError : CommunityMenuPage {
    public UILabel labelMessage;
    public UILabel labelResult;
}
