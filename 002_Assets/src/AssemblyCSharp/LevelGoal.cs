// Goal of a level; the values follow the goal list of the level edit page.
public enum LevelGoal
{
	None,
	MemoryBlocks,
	BonusKey,
	BigMama,

	// a story level: its goal is the memory blocks
	Normal = MemoryBlocks,
}
