// Stand-in for NGUI's UISprite: a widget showing an atlas sprite; keeps its colour.
public class UISprite : UIWidget
{
}
