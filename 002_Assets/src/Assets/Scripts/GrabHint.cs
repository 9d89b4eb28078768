/*
 * Drives a pulsing grab indicator. Show activates the object and restarts a fade-in that lasts
 * ApparitionTime. Update then pulses the overall scale with a sine, runs a sawtooth cycle of
 * CenterTimeBlink seconds that fills CircleFill and grows a fading RingScale from MinScale to
 * MaxScale, and may play FeedbackHint as the cycle restarts. Forbidden mode swaps the circles for
 * ForbiddenSprite with its own pulsing alpha. Hide deactivates everything and resets the forbidden
 * and play-once state.
 */
using UnityEngine;

public class GrabHint : UnityEngine.MonoBehaviour
{
  public tk2dSprite CircleFill;
  public tk2dSprite Ring;
  public float CenterTimeBlink = 10;
  public tk2dSprite RingScale;
  public tk2dSprite DashCube;
  public tk2dSprite ForbiddenSprite;
  public float MinScale = 1f;
  public float MaxScale = 2;
  public float ScaleSpeed = 3;
  /// <summary>
  /// Update lerps the local scale between these two values, so x and y pulse between 1 and 1.1.
  /// </summary>
  static private UnityEngine.Vector3 ScaleFrom = new UnityEngine.Vector3(1,1,1);
  static private UnityEngine.Vector3 ScaleTo = new UnityEngine.Vector3(1.1f,1.1f,1);

  [UnityEngine.SerializeField]
  [UnityEngine.HideInInspector]
  public float m_maxAlphaCircleFill = 0.8f;

  [UnityEngine.SerializeField]
  [UnityEngine.HideInInspector]
  public float m_maxAlphaCircleRing = 0.8f;

  [UnityEngine.SerializeField]
  [UnityEngine.HideInInspector]
  public float m_maxAlphaInnerCircleRing = 0.8f;

  [UnityEngine.SerializeField]
  [UnityEngine.HideInInspector]
  public float m_dashCubeAlpha = 0.5f;

  [UnityEngine.SerializeField]
  [UnityEngine.HideInInspector]
  public float m_apparitionTime = 0.1f;
  

  [BtmEditorLiveTweakData("MaxAlphaCircleFill")]
  public float MaxAlphaCircleFill
  {
    set { m_maxAlphaCircleFill = value; }
    get { return m_maxAlphaCircleFill; }
  }


  [BtmEditorLiveTweakData("MaxAlphaCircleRing")]
  public float MaxAlphaCircleRing
  {
    set { m_maxAlphaCircleRing = value; }
    get { return m_maxAlphaCircleRing; }
  }


  [BtmEditorLiveTweakData("MaxAlphaInnerCircleRing")]
  public float MaxAlphaInnerCircleRing
  {
    set
    {
      m_maxAlphaInnerCircleRing = value; 
      // The ring color is applied only once the sprite has a mesh.
      if (Ring.HasMesh)
        Ring.color = Ring.color.a(MaxAlphaInnerCircleRing);
    }
    get { return m_maxAlphaInnerCircleRing; }
  }


  [BtmEditorLiveTweakData("DashCubeAlpha")]
  public float DashCubeAlpha
  {
    set
    {
      m_dashCubeAlpha = value;
      if (DashCube != null && DashCube.HasMesh)
      {
        // The dash cube is hidden when its alpha is zero or below.
        DashCube.Visible = (DashCubeAlpha > 0);
        DashCube.color = DashCube.color.a(DashCubeAlpha);
      }
    }
    get { return m_dashCubeAlpha; }
  }


  [BtmEditorLiveTweakData("ApparitionTime")]
  public float ApparitionTime
  {
    set { m_apparitionTime = value; }
    get { return m_apparitionTime; }
  }


  protected UnityEngine.Transform m_transform;
  protected iTween m_tween;
  // Color Setting from the sprite
  UnityEngine.Color c;

  public FeedbackOneshot FeedbackHint {get; set;}
  public ActorBase      FeedbackSource {get; set;}
  public bool           FeedbackHintPlayOnce {get; set;}
  protected bool   m_bFeedbackPlayedOnce;
  private float apparitionTimeAlphaFactor;
  private float timeElapsedSinceShow;

  public float ApparitionFactor
  {
    get { return apparitionTimeAlphaFactor; }
  }


  private bool m_bvisible = false;
  public bool Visible
  {
    get { return m_bvisible; }
    set { m_bvisible = value; }
  }


  void Awake()
  {
    m_transform = transform;
  }


  void Start()
  {
    // A hint not shown before Start is force-hidden, which deactivates its game object.
    if (!Visible)
      Hide(true);

    // Self-assignment reruns the setter so the dash cube's visibility and alpha match the stored
    // value.
    DashCubeAlpha = DashCubeAlpha;
    Ring.color = Ring.color.a(MaxAlphaInnerCircleRing);
  }


  public void ShowHide(bool _bShow)
  {
    // Acts only when the requested state differs, so repeated calls do not restart the fade.
    if (Visible != _bShow)
    {
      if (_bShow)
        Show(false);
      else
        Hide(false);
    }
  }


  public void Show(bool _bWithForbiddenFeedback = false)
  {
    // Activation, forbidden mode and zeroing the fill alpha happen only on the first show.
    // ShowForbidden works here because Visible is already true.
    if (!Visible)
    {
      Visible = true;

      gameObject.SetActive(true);

      if (_bWithForbiddenFeedback)
        ShowForbidden();      

      if (CircleFill != null)
      {
        c = CircleFill.color;
        c.a = 0;
        CircleFill.color = c;    
      }
    }

    // Reset on every call, so showing an already visible hint restarts its fade-in.
    apparitionTimeAlphaFactor = 0;
    timeElapsedSinceShow = 0;
    // Alphas are set only when the object is active in the hierarchy, which starts all sprites at
    // the zero fade factor.
    if (gameObject.activeInHierarchy)
      _updateAlphas(false);
  }

  bool bForbiddenVisible = false;


  public bool ForbiddenVisible
  {
    get { return bForbiddenVisible; }
  }


  public void ShowForbidden()
  {
    // Has no effect unless the hint is shown.
    if (!Visible)
      return;

    if (ForbiddenSprite != null)
    {
      bForbiddenVisible = true;
      ForbiddenSprite.gameObject.SetActive(true);
      // The forbidden sprite replaces the circles.
      _setCirclesActive(false);
    }
  }


  public void HideForbidden()
  {
    if (ForbiddenSprite != null)
    {
      bForbiddenVisible = false;
      ForbiddenSprite.gameObject.SetActive(false);
    }

    // Hiding and then showing restarts the fade with the circles restored. After this call the
    // hint is visible even if it was hidden before.
    ShowHide(false);
    _setCirclesActive(true);
    ShowHide(true);
  }


  private void _setCirclesActive(bool _bActivated)
  {
    if (CircleFill != null)
      CircleFill.gameObject.SetActive(_bActivated);

    if (Ring != null)
      Ring.gameObject.SetActive(_bActivated);

    if (RingScale != null)
      RingScale.gameObject.SetActive(_bActivated);
  }


  public void Hide(bool _bForce = false)
  {
    // With _bForce set, the object is deactivated even if Visible is already false, as Start
    // needs.
    if (_bForce || Visible == true)
    {
      Visible = false;
      bForbiddenVisible = false;
      _setCirclesActive(true);
      if (ForbiddenSprite != null)
        ForbiddenSprite.gameObject.SetActive(false);   
      gameObject.SetActive(false);
      // Allows a play-once hint to play again after the next show.
      m_bFeedbackPlayedOnce = false;
    }
  }


  void Update()
  {
    if (!Visible)
      return;

    timeElapsedSinceShow += UnityEngine.Time.deltaTime;
    if (apparitionTimeAlphaFactor < 1)
    {
      // The fade factor ramps linearly. For example, with ApparitionTime 0.1, after 0.05 s the
      // factor is 0.5, and it stops updating once it reaches 1.
      apparitionTimeAlphaFactor = UnityEngine.Mathf.Clamp((timeElapsedSinceShow / ApparitionTime), 0, 1);
      _updateAlphas();
    }

    // This maps the sine into the 0 to 1 range. With ScaleSpeed 3, one pulse lasts about 2.09 s.
    float scaleTimePercentage = UnityEngine.Mathf.Sin(timeElapsedSinceShow * ScaleSpeed) * 0.5f + 0.5f;
    m_transform.localScale = UnityEngine.Vector3.Lerp(ScaleFrom, ScaleTo, scaleTimePercentage);

    // This is a sawtooth from 0 to 1. For example, with CenterTimeBlink 10, at t=12.5 it is 0.25,
    // giving a fill alpha of 0.25*0.8*factor.
    float timePercentage = (timeElapsedSinceShow % CenterTimeBlink) / CenterTimeBlink;
    if (CircleFill != null)
    {
      c = CircleFill.color;
      c.a = timePercentage * MaxAlphaCircleFill * apparitionTimeAlphaFactor;
      CircleFill.color = c;
    }

    if (Ring != null)
    {
      // Pins the inner ring's width to MinScale.
      if (Ring.sizew != this.MinScale)
        Ring.sizew = this.MinScale;
    }

    if (ForbiddenVisible)
    {
      float oldAlpha = ForbiddenSprite.color.a;
      // The forbidden sprite pulses between 0.3 and 0.7 of the fade factor, in step with the scale
      // sine.
      float desiredAlpha = apparitionTimeAlphaFactor * (UnityEngine.Mathf.Lerp(0.3f, 0.7f, scaleTimePercentage));
      if (oldAlpha != desiredAlpha)
        ForbiddenSprite.color = ForbiddenSprite.color.a(desiredAlpha);
    }

    float oldScale = RingScale.sizew;
    RingScale.sizew = UnityEngine.Mathf.Lerp(this.MinScale, this.MaxScale, timePercentage);

    if (!ForbiddenVisible && FeedbackHint != null )
    {
      // Fires when the ring has not yet grown past MinScale on a frame, or when its size drops as
      // the sawtooth wraps back to MinScale.
      if ((oldScale <= MinScale && RingScale.sizew >= MinScale) || 
          (oldScale > RingScale.sizew))
      {
        // With FeedbackHintPlayOnce set, the hint plays only once per show.
        if (!FeedbackHintPlayOnce || !m_bFeedbackPlayedOnce)
        {
          if (FeedbackSource != null && FeedbackSource.Level != null)
            Manager.feedback.play(FeedbackHint, FeedbackSource.getScreen(), FeedbackSource.position, FeedbackSource);
          else
            Manager.feedback.play(FeedbackHint, null, UnityEngine.Vector3.zero, null);

          m_bFeedbackPlayedOnce = true;
        }
      }
    }

    c = RingScale.color;
    // The growing ring fades out as it grows, reaching zero alpha at MaxScale.
    c.a = (1 - timePercentage) * MaxAlphaCircleRing * apparitionTimeAlphaFactor;
    RingScale.color = c;
  }


  protected void _updateAlphas(bool _bOnlyFixed = true)
  {
    // Show passes false to also set the fill, ring-scale and forbidden alphas. Update passes true
    // because it computes those alphas itself.
    if (!_bOnlyFixed)
    {
      if (CircleFill != null)
        CircleFill.color = CircleFill.color.a(apparitionTimeAlphaFactor);

      if (RingScale != null)
        RingScale.color = RingScale.color.a(apparitionTimeAlphaFactor);

      if (ForbiddenSprite != null)
        ForbiddenSprite.color = ForbiddenSprite.color.a(apparitionTimeAlphaFactor);
    }

    if (DashCube != null)
      DashCube.color = DashCube.color.a(apparitionTimeAlphaFactor * DashCubeAlpha);

    Ring.color = Ring.color.a(apparitionTimeAlphaFactor * MaxAlphaInnerCircleRing);
  }
}
