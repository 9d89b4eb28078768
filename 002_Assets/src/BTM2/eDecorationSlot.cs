// Slots of the decoration palette (BtmBlockDecorationPalette).
public enum eDecorationSlot
{
	BlockedCannonReject,
	BlockedCannonAttract,
	SlimeStickPlayground,
	Hint_Grab,
}
