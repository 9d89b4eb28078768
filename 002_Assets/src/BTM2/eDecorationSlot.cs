// Slots of the decoration palette (BtmBlockDecorationPalette); the wood fire takes slot 0, the cogs 4, the move tile 5,
// the pipe arrows 7 and the inventory bar 10 by number.
public enum eDecorationSlot
{
	BlockedCannonAttract = 1,
	SlimeStickPlayground = 2,
	Hint_Grab = 3,
	BlockedCannonReject = 6,
}
