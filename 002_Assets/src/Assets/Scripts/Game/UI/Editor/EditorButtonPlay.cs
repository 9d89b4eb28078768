/// <summary>
/// Editor button that switches the level editor to play mode.
/// </summary>
public class EditorButtonPlay : IngameButton {
    protected override void onButtonClicked() {
        BtmMain.Instance.Level.editor.ToggleEdit(BtmLevel.LevelMode.Play);
    }
}
