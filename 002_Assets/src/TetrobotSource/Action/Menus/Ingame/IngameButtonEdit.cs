/// <summary>
/// In-game button whose click toggles the current level's editor, passing Play mode.
/// </summary>
public class IngameButtonEdit : IngameButton
{
	protected override void onButtonClicked()
	{
		BtmMain.Instance.Level.editor.ToggleEdit(BtmLevel.LevelMode.Play);
	}
}
