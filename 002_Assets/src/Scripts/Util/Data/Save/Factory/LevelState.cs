// Saved progress of a level; ordered, later states mean more progress.
public enum LevelState
{
	Locked,
	Unlocked,
	Played,
	ExitReached,
}
