// What a trigger block does when the player stands in its range.
public enum TriggerEventType
{
	/// <summary>
	/// If stored as integers, reordering these values changes saved data; append new ones.
	/// </summary>
	CameraShake,
	LockCameraMove,
	UnlockCameraMove,
	DiscoverFence,
	DiscoverObsidian,
	DiscoverPeter,
	DiscoverCloud,
}
