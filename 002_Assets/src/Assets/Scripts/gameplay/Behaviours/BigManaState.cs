// Size steps of Big Mama, from full size down to a regular slime.
public enum BigManaState
{
	MaxSize,
	MediumSize,
	SmallSize,
	TinySize,
	RegularSlime,
	Unknown,
}
