// Something that holds the level's input while it is busy.
public interface IInputBlocker
{
	/// <summary>
	/// True while this object is busy and the level's input should be held.
	/// </summary>
	bool IsBlockingInput();
}
