/// <summary>
/// Editor button that requests a level screenshot from the screenshot manager.
/// </summary>
public class EditorButtonTakeScreenshot : IngameButton {
    protected override void onButtonClicked() {
        Manager.screenshot.TakeLevelScreenshot(false, false);
    }
}
