// Events that Psychobot's animations send to its move handler.
public enum PsychobotAnimationEvent
{
	/// <summary>
	/// The only value, so every event sent is a reject.
	/// </summary>
	PsychobotAnimationEventReject,
}
