/// <summary>
/// Holds a button reference; hide deactivates this whole game object.
/// </summary>
public class ErrorButton : BaseMonoBehaviour {
    public UIButton button;

    public void hide() {
        gameObject.SetActive(false);
    }
}
