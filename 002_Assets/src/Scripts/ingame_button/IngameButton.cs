using UnityEngine;

/// <summary>
/// Base for in-level buttons. manager must be set before the first Update or before the button
/// becomes visible again.
/// </summary>
public abstract class IngameButton : BaseMonoBehaviour
{
  public SimpleScreenButton button;
  public MasterColor alphaController;

  [System.NonSerialized]
  public BaseButtonManager manager;

  // State.
  private float cooldownTimer = 0;
  private bool _visible = false;
  public GrabHint HintPrefabOrNil;
  private GrabHint hintPrefabInstance;

  // Must be implemented in subclasses.
  protected abstract void onButtonClicked();

  // Set to true to show the button.
  public bool visible
  {
    get { return _visible; }
    set
    {
      // Only transitions matter, so the cooldown restarts once per appearance, not on every frame
      // the manager sets it.
      if (_visible == value)
      {
        return;
      }

      _visible = value;

      // Set the cooldown timer while it becomes visible.
      if (_visible)
      {
        // Clicks stay disabled for manager.cooldown seconds after the button reappears.
        cooldownTimer = manager.cooldown;
      }
    }
  }

  public void hintVisible(bool _bVisible)
  {
    if(hintPrefabInstance != null)
    { 
      hintPrefabInstance.ShowHide(_bVisible);
      // Does nothing without a hint prefab.
      hintPrefabInstance.FeedbackHint = FeedbackBank.gui.guiHilightButton;
    }
  }
  // Common behaviour.
  protected virtual void Awake()
  {
    // Starts visible so the manager's first visible = true starts no cooldown.
    _visible = true;
    button.button.onClick += onButtonClicked;

    if(HintPrefabOrNil != null)
    { 
      // The hint is created hidden and placed at the button's origin.
      hintPrefabInstance = (GrabHint)Object.Instantiate(HintPrefabOrNil);
      hintPrefabInstance.Hide(false);
      hintPrefabInstance.transform.parent = this.transform;
      hintPrefabInstance.transform.localPosition = Vector3.zero;
    }
  }

  protected void OnEnable()
  {
    // Reset the color's alpha to 0.
    alphaController.color.a = 0;
  }

  protected virtual void Update()
  {
    // The timer may go slightly below zero; the enable check uses <= 0.
    if (cooldownTimer > 0)
    {
      cooldownTimer -= Time.deltaTime;
    }

    // Set the button's enable state.
    button.button.enabled = visible && cooldownTimer <= 0;

    // Move the alpha toward its target, slower while becoming visible
    // than while losing visibility.
    float lerpFactor = visible ? 0.1f : 0.3f;
    // From 0 toward a target of 0.5 while visible, alpha goes 0.05, then 0.095.
    float targetAlpha = visible ? manager.targetAlpha : 0f;
    float deltaAlpha = targetAlpha - alphaController.color.a;

    // Set the button's alpha. This will actually displaying it.
    alphaController.color.a += deltaAlpha * lerpFactor;
  }

  // True if the button receives input.
  protected bool usable
  {
    // True only when visible and the cooldown has expired, as set in Update.
    get { return button.button.enabled; }
  }
}
