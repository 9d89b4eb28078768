/// <summary>
/// Lists validation errors one per line. Its OK button reloads the level's communityFile in edit
/// mode under EditorCreate and closes the community menu.
/// </summary>
public class MenuPageCommunityValidation : CommunityMenuPage {
    public UILabel labelErrors;
    public UIButton buttonOK;

    protected void Awake() {
        EventDelegate.Add(buttonOK.onClick, onButtonOK);
    }
    
    public void setup(string[] _errors) {
        labelErrors.text = string.Join("\n", _errors);
    }

    private void onButtonOK() {
        BtmMain main = BtmMain.Instance;
        main.forceLoadLevel(main.Level.communityFile, BtmLevel.LevelMode.Edit, LevelContext.EditorCreate);
        Manager.communityMenu.hide();
    }
}
