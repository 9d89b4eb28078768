using UnityEngine;

// The game's frame time; the blocks' own time stops while the player draws a move.
public static class BtmTime
{
	public static bool TimeFrozen;

	public static float deltaTime
	{
		get { return Time.deltaTime; }
	}

	// zero while the time is frozen
	public static float frozenDeltaTime
	{
		get { return TimeFrozen ? 0.0f : Time.deltaTime; }
	}
}
