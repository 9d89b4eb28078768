/// <summary>
/// Moves the editor cursor's actor page back, but only while a level is in edit mode.
/// </summary>
public class EditorButtonPagePrevious : IngameButton {
    protected override void onButtonClicked() {
        BtmLevel level = BtmMain.Instance.Level;
        if (level != null && level.IsInEditMode()) {
            level.editor.Controller.Cursor.ShiftActorPage(false);
        }
    }
}
