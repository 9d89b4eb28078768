// Stand-in for NGUI's UISprite: a widget that keeps its sprite name.
public class UISprite : UIWidget
{
	public string spriteName;
}
