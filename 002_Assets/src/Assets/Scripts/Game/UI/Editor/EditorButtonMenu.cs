/// <summary>
/// Editor button that opens the community menu's main page.
/// </summary>
public class EditorButtonMenu : IngameButton {
    protected override void onButtonClicked() {
        Manager.communityMenu.show(Manager.communityMenu.pageMain);
    }
}
