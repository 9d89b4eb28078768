// Saved state of a gallery music track.
public enum MusicTrackState
{
	Locked,
	Unlocked,
	Viewed,
}
