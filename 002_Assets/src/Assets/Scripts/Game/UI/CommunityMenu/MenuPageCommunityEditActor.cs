/// <summary>
/// Community menu page exposing a label, OK, cancel and default buttons, and an actor-taking setup.
/// </summary>
public class MenuPageCommunityEditActor : CommunityMenuPage {
    public UILabel label;
    public UIButton buttonOK;
    public UIButton buttonCancel;
    public UIButton buttonDefault;

    public void setup(ActorBase _target) {}
}
