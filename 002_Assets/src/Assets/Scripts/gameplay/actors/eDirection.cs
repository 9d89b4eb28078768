// Grid direction; the values are ActorBase's direction ids (N, S, W, E), then the ones that are no single side.
public enum eDirection
{
	North = 0,
	South = 1,
	West = 2,
	East = 3,
	Any = 4,
	Unknown = 5,
}
