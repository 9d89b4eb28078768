// Stand-in for the tk2d sub-sprite: a sprite cropped at its borders (fractions of its size).
public class tk2dSubSpriteSimple : tk2dSprite
{
	public float tLeft;
	public float tUp;

	// Rebuilds the cropped quad: nothing is drawn, the crop values are kept.
	public void Build()
	{
	}
}
