// What makes a chapter appear or unlock.
public enum ChapterUnlockCondition
{
	None,
	MemoryBlockCount,
	BonusKeyCount,
	Completion100Percent,
	IntroViewed,
}
