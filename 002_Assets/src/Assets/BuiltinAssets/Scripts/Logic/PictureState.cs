// Saved state of a gallery picture.
public enum PictureState
{
	Locked,
	Unlocked,
	Viewed,
}
