// Saved progress of a chapter; ordered, later states mean more progress.
public enum ChapterState
{
	Hidden,
	Locked,
	Unlocked,
	Repaired,
}
