// Stand-in for NGUI's UITexture: a widget showing a texture; keeps its colour.
public class UITexture : UIWidget
{
}
