// Stand-in for the tk2d animated sub-sprite: an animated sprite cropped at its borders (fractions of its size).
public class tk2dAnimatedSubSpriteSimple : tk2dAnimatedSprite
{
	public float tLeft;

	// Rebuilds the cropped quad: nothing is drawn, the crop value is kept.
	public void Build()
	{
	}
}
