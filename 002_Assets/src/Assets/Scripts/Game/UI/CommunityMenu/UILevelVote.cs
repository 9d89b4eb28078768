/// <summary>
/// Vote display with a status label and up and down toggles.
/// </summary>
public class UILevelVote : BaseMonoBehaviour {
    public UILabel uiStatus;
    public UIToggle uiVoteUp;
    public UIToggle uiVoteDown;
}
