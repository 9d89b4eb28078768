/// <summary>
/// Editor button that switches the level editor to test mode.
/// </summary>
public class EditorButtonTest : IngameButton {
    protected override void onButtonClicked() {
        BtmMain.Instance.Level.editor.ToggleEdit(BtmLevel.LevelMode.Test);
    }
}
