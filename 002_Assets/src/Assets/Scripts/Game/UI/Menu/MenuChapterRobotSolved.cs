/// <summary>
/// Solved-robot chapter with no overrides, so its unlock and letter hooks throw.
/// </summary>
public class MenuChapterRobotSolved : MenuChapter {}
