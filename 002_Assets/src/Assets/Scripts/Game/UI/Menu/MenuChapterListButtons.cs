/// <summary>
/// Registers the previous, current and next chapter buttons through initButton. MenuChapterList
/// polls their pressed and clicked state.
/// </summary>
public class MenuChapterListButtons : BaseScreenButtonBehavior {
    public ScreenButton buttonPrevChapter;
    public ScreenButton buttonCurrentChapter;
    public ScreenButton buttonNextChapter;

    protected void Awake() {
        initButton(buttonPrevChapter);
        initButton(buttonCurrentChapter);
        initButton(buttonNextChapter);
    }
}
