/// <summary>
/// Entry for one community level, whose level property is settable only inside this class, with
/// select, title, status, stars, vote and completion widgets.
/// </summary>
public class UILevel : BaseMonoBehaviour {
    public CommunityLevel level { get; private set; }

    public UIButton buttonSelect;
    public UILabel uiTitle;
    public UILabel uiStatus;
    public UILevelStars uiStars;
    public UILevelVote uiVote;
    public UILevelCompletion uiCompletion;
}
