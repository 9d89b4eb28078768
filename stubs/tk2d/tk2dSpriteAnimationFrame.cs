// Stand-in for 2D Toolkit's tk2dSpriteAnimationFrame: the sprite shown by one frame of a clip.
[System.Serializable]
public class tk2dSpriteAnimationFrame
{
	public int spriteId;
}
