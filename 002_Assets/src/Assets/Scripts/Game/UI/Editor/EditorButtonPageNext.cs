/// <summary>
/// Moves the editor cursor's actor page forward, but only while a level is in edit mode.
/// </summary>
public class EditorButtonPageNext : IngameButton {
    protected override void onButtonClicked() {
        BtmLevel level = BtmMain.Instance.Level;
        if (level != null && level.IsInEditMode()) {
            level.editor.Controller.Cursor.ShiftActorPage(true);
        }
    }
}
