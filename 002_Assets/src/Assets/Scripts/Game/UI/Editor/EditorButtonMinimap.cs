/// <summary>
/// Editor button that toggles the level editor's minimap. The icons start hidden, and then, only in
/// edit mode, IconOn or IconOff mirrors MinimapVisible every frame.
/// </summary>
public class EditorButtonMinimap : IngameButton {
    public MenuSprite IconOn, IconOff;
    
    protected override void Awake() {
        base.Awake();
        IconOn.gameObject.SetActive(false);
        IconOff.gameObject.SetActive(false);
    }

    /// <summary>
    /// Does nothing when no level is loaded.
    /// </summary>
    protected override void onButtonClicked() {
        BtmLevel level = BtmMain.Instance.Level;
        if (level != null) level.editor.ToggleMinimap();
    }

    protected override void Update() {
        base.Update();

        BtmLevel level = BtmMain.Instance.Level;
        if (level == null || !level.IsInEditMode()) return;

        bool workMode = level.editor.MinimapVisible;
        IconOn.gameObject.SetActive(workMode);
        IconOff.gameObject.SetActive(!workMode);
    }
}
