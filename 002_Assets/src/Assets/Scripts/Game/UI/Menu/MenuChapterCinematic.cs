/// <summary>
/// Cinematic chapter with no overrides, so its unlock and letter hooks throw.
/// </summary>
public class MenuChapterCinematic : MenuChapter {}
