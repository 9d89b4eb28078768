// Edges of an outline quad, combined as flags.
[System.Flags]
public enum Edge
{
	/// <summary>
	/// Each value is one bit, so edges combine with | and 0 holds no edge.
	/// </summary>
	Bottom = 1,
	Top = 2,
	Left = 4,
	Right = 8,
	Inverse = 16,
	Above = 32,
}
