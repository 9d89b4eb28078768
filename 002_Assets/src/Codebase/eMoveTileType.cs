// Kind of step on a move path: a plain move, or a move into a block that takes the actor in.
public enum eMoveTileType
{
	/// <summary>
	/// BtmMoveTile falls back to RegularMove when it is hidden.
	/// </summary>
	RegularMove,
	EnterBlockMove,
}
