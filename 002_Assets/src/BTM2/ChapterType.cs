// Kind of chapter: a game chapter with levels, a cinematic or a letter.
public enum ChapterType
{
	Game,
	Cinematic,
	Letter,

	// a story chapter is a game chapter
	Story = Game,
}
