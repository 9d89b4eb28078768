/// <summary>
/// Star display with a status label, star sprites and a five-star constant.
/// </summary>
public class UILevelStars : BaseMonoBehaviour {
    private const int maxStarCount = 5;

    public UILabel uiStatus;
    public UISprite[] uiStars;
}
