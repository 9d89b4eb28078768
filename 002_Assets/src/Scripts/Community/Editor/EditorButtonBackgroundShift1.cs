public class EditorButtonBackgroundShift : IngameButton {
	protected override void onButtonClicked() {
		// shift the background, and update our metadata
		BtmLevel level = BtmMain.Instance.Level;
		// With no level loaded there is nothing to cycle, so the click does nothing.
		if (level != null) {
			level.editor.CycleBackground(1);
		}
	}
}
