/// <summary>
/// Editor button that hides the community menu and toggles tweak mode. Both icons stay hidden until
/// Update, while a level is in edit mode, shows IconOn when the cursor can tweak and IconOff
/// otherwise.
/// </summary>
public class EditorButtonEditActor : IngameButton {
    public MenuSprite IconOn, IconOff;

    protected override void Awake() {
        base.Awake();
        IconOn.gameObject.SetActive(false);
        IconOff.gameObject.SetActive(false);
    }

    protected override void onButtonClicked() {
        Manager.communityMenu.hide();
        BtmMain.Instance.Level.editor.ToggleTweak();
    }

    protected override void Update() {
        base.Update();

        BtmLevel level = BtmMain.Instance.Level;
        if (level == null || !level.IsInEditMode()) return;

        // Outside edit mode the icons keep whatever state they last had.
        BtmEditorCursor cursor = level.editor.Controller.Cursor;
        bool workMode = cursor.CanTweak;
        IconOn.gameObject.SetActive(workMode);
        IconOff.gameObject.SetActive(!workMode);
    }
}
/// <summary>
/// Editor button that opens the community menu on its edit-level page.
/// </summary>
public class EditorButtonEditLevel : IngameButton {
    protected override void onButtonClicked() {
        Manager.communityMenu.show(Manager.communityMenu.pageEditLevel);
    }
}
public class EditorButtonHelp : IngameButton {
    public string url;

    protected override void onButtonClicked() {}
}
