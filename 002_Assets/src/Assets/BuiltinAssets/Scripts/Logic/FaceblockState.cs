// Saved state of a faceblock page; blocks that have no page stay NotAvailable.
public enum FaceblockState
{
	NotAvailable,
	Locked,
	Unlocked,
	Viewed,
}
