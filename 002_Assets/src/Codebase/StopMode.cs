// How an animation loop is stopped.
public enum StopMode
{
	/// <summary>
	/// FinishLoop: the loop plays its current pass once more and ends, with no out node.
	/// </summary>
	FinishLoop,
	FinishLoopAndPlayOut,
	PlayOut,
	Interrupt,

	// finish the loop, then play the out node
	Graceful = FinishLoopAndPlayOut,
}
