/// <summary>
/// Editor button that hides the community menu, then toggles pick mode. The icons start hidden, and
/// then, in edit mode only, they mirror the cursor's CanPick each frame.
/// </summary>
public class EditorButtonPick : IngameButton {
    public MenuSprite IconOn, IconOff;

    protected override void Awake() {
        base.Awake();
        IconOn.gameObject.SetActive(false);
        IconOff.gameObject.SetActive(false);
    }

    protected override void onButtonClicked() {
        Manager.communityMenu.hide();
        BtmMain.Instance.Level.editor.TogglePick();
    }

    protected override void Update() {
        base.Update();

        BtmLevel level = BtmMain.Instance.Level;
        if (level == null || !level.IsInEditMode()) return;

        bool workMode = level.editor.Controller.Cursor.CanPick;
        IconOn.gameObject.SetActive(workMode);
        IconOff.gameObject.SetActive(!workMode);
    }
}
