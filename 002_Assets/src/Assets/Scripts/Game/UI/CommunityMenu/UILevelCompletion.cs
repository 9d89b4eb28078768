/// <summary>
/// Completion display holding a sprite array and one bar sprite.
/// </summary>
public class UILevelCompletion : BaseMonoBehaviour {
    public UISprite[] uiSprites;
    public UISprite uiSpriteBar;
}
