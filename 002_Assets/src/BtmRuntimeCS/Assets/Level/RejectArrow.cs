/*
 * Drives four directional arrows around an actor, each with a base arrow and a trail. Arrows are
 * addressed by index 0 to 3 or by a Direction bit mask, where bit i selects index i. Awake fills
 * m_arrows and initialises each arrow, Start pushes the serialized colours and UV scale to them,
 * and the live-tweak setters push again on every change. ShowBaseArrows places the arrows around
 * an actor and can fade them in with a coroutine. Hide clears trails and base arrows and stops
 * every running fade.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class RejectArrows : MonoBehaviour {
  // arrow mask, one bit per direction id (N, S, W, E)
  [System.Flags] public enum Direction { None = 0, Up = 1, Down = 2, Left = 4, Right = 8 }
  public RejectArrow RejectN;
  public RejectArrow RejectS;
  public RejectArrow RejectE;
  public RejectArrow RejectW;

  [SerializeField]
  [HideInInspector]
  private Color baseArrowColor = Color.white;
  [BtmEditorLiveTweakDataAttribute("BaseArrowColor")]
  public Color BaseArrowColor {
    get { return this.baseArrowColor; }
    // The setter applies the value to the arrows at once, so it expects Awake to have already
    // filled m_arrows.
    set {
      this.baseArrowColor = value;
      this.applyBaseArrowColor();
    }
  }
  [SerializeField]
  [HideInInspector]
  private Color trailArrowColor = Color.white;
  [BtmEditorLiveTweakDataAttribute("TrailArrowColor")]
  public Color TrailArrowColor {
    get { return this.trailArrowColor; }
    set {
      this.trailArrowColor = value;
      this.applyTrailArrowColor();
    }
  }
  [HideInInspector]
  [SerializeField]
  private float trailArrowUvScale = 1f;
  [BtmEditorLiveTweakDataAttribute("TrailArrowUvScale")]
  public float TrailArrowUvScale {
    get { return this.trailArrowUvScale; }
    set {
      this.trailArrowUvScale = value;
      this.applyTrailUvScale();
    }
  }

  protected ActorBase m_actorSurrounded = null;
  /// <summary>
  /// Index order is N, S, W, E, so index i matches bit 1 &lt;&lt; i of Direction; every loop here
  /// expects all four entries to be set.
  /// </summary>
  protected RejectArrow[] m_arrows = new RejectArrow[4];

  public AnimationCurve fadeInCurve = AnimationCurve.Linear(0, 0, 1, 1);

  void Awake () {
    this.m_arrows[0] = this.RejectN;
    this.m_arrows[1] = this.RejectS;
    // E goes to slot 3 and W to slot 2, out of field order, so that Left (4) maps to W and Right
    // (8) maps to E.
    this.m_arrows[3] = this.RejectE;
    this.m_arrows[2] = this.RejectW;

    for (int i = 0; i < 4; i++) {
      this.m_arrows[i].Init();
      this.m_arrows[i].Dir(i);
      // Trails start hidden.
      this.m_arrows[i].ShowTrail(false, false);
    }
  }

  void Start() {
    this.applyBaseArrowColor();
    this.applyTrailArrowColor();
    this.applyTrailUvScale();
  }

  void applyBaseArrowColor() {
    for (int i = 0; i < 4; i++) {
      this.m_arrows[i].SetBaseColor(this.BaseArrowColor);
    }
  }

  void applyTrailArrowColor() {
    for (int i = 0; i < 4; i++) {
      this.m_arrows[i].SetTrailColor(this.TrailArrowColor);
    }
  }

  void applyTrailUvScale() {
    for (int i = 0; i < 4; i++) {
      this.m_arrows[i].TrailUvScale = this.TrailArrowUvScale;
    }
  }
  
  /// <summary>
  /// Positions are moved only when _around is given, so Hide can pass null to hide the arrows where
  /// they stand. Example: _dirMask Up|Right (9) has bits 0 and 3 set, which shows N and E and hides
  /// S and W.
  /// </summary>
  public void ShowBaseArrows(ActorBase _around, Direction _dirMask, float _scale, bool _fadeIn = false, bool _flip = false) {
    this.m_actorSurrounded = _around;

    for (int i = 0; i < 4; i++) {
      RejectArrow theArrow = this.m_arrows[i];
      // This is the offset of slot i from the actor, multiplied by _scale.
      int modx = ActorBase.Neighbour[i, 0];
      int mody = ActorBase.Neighbour[i, 1];

      if (_around != null) {
        theArrow.InitPosition(
          _around.x + _scale * modx,
          _around.y + _scale * mody);
      }

      bool toggle = ((int)_dirMask & (1 << i)) > 0;
      theArrow.ShowBasis(toggle, _flip);
    }

    if (_fadeIn) {
      StartCoroutine(this.fadeIn());
    } else {
      this.setAlpha(1f);
    }
  }

  IEnumerator fadeIn() {
    float timer = 0;
    // The fade lasts until the time of the curve's last key, so the curve must hold at least one
    // key. The curve is sampled each frame by elapsed time, and alpha is then pinned to 1 because
    // the last sample can fall short of the end.
    float time = this.fadeInCurve.keys[this.fadeInCurve.length - 1].time;
    while (timer < time) {
      this.setAlpha(fadeInCurve.Evaluate(timer));
      timer += Time.deltaTime;
      yield return null;
    }
    this.setAlpha(1f);
  }

  void setAlpha(float _alpha) {
    for (int i = 0; i < 4; i++) {
      this.m_arrows[i].alpha = _alpha;
    }
  }

  public void ShowBaseArrow(int _dirId, bool _bShow, bool _flip = false) {
    this.m_arrows[_dirId].ShowBasis(_bShow, _flip);
  }

  public void ActivateBaseArrow(int _dirId, bool _bValue) {
    this.m_arrows[_dirId].SetBasisActive(_bValue);
  }

  /// <summary>
  /// Every arrow is written: arrows whose bit is set in _dirMask become active and all others
  /// inactive, whatever their current state.
  /// </summary>
  public void ActivateBaseArrows(Direction _dirMask) {
    for (int i = 0; i < 4; i++) {
      if (((int)_dirMask & (1 << i)) > 0) {
        this.m_arrows[i].SetBasisActive(true);
      } else {
        this.m_arrows[i].SetBasisActive(false);
      }
    }
  }

  public bool IsBaseArrowVisible(int _dirId) {
    return this.m_arrows[_dirId].IsBasisVisible();
  }

  public bool IsTrailVisible(int _dirId) {
    return this.m_arrows[_dirId].IsTrailVisible();
  }

  public bool IsAnyTrailVisible() {
    for (int i = 0; i < 4; i++) {
      if (this.IsTrailVisible(i)) {
        return true;
      }
    }
    return false;
  }

  /// <summary>
  /// This is true only for an arrow that is both shown and active.
  /// </summary>
  public bool IsBaseArrowActivated(int _dirId) {
    return this.IsBaseArrowVisible(_dirId) && this.m_arrows[_dirId].IsBasisActive();
  }

  /// <summary>
  /// Passing 0 hides every trail and base arrow. StopAllCoroutines then halts any fade-in or trail
  /// fade still running, so it cannot keep writing alpha.
  /// </summary>
  public void Hide(bool _trails, bool _baseArrow) {
    if (_trails) {
      this.ShowTrails(0);
    }
    if (_baseArrow) {
      this.ShowBaseArrows(null, 0, 0f);
    }

    StopAllCoroutines();
  }

  public void ShowTrail(int _dirId, bool _bValue, bool _bFadeInOut, bool _flip = false) {
    // The early return when the trail already has the requested state means repeated calls neither
    // re-show it nor start a second fade.
    if (this.m_arrows[_dirId].IsTrailVisible() == _bValue) {
      return;
    }

    this.m_arrows[_dirId].ShowTrail(_bValue, _flip);

    // Only showing a trail fades it; hiding is immediate.
    if (_bFadeInOut && _bValue) {
      StartCoroutine(this.fadeInOutTrail(_dirId, _bValue, 2f));
    }
  }

  IEnumerator fadeInOutTrail(int _dirId, bool _bFadeIn, float _speed) {
    float timer = 0;
    float time = this.fadeInCurve.keys[this.fadeInCurve.length - 1].time;
    while (timer < time) {
      this.m_arrows[_dirId].alphaTrail = fadeInCurve.Evaluate(timer);
      // _speed scales time, so with 2 a curve ending at 1 s completes in about 0.5 s.
      timer += Time.deltaTime * _speed;
      yield return null;
    }
    this.m_arrows[_dirId].alphaTrail = 1f;
  }

  /// <summary>
  /// As in ActivateBaseArrows, every trail is set, and trails whose bit is outside _dirMask are
  /// hidden.
  /// </summary>
  public void ShowTrails(Direction _dirMask, bool _flip = false) {
    for (int i = 0; i < 4; i++) {
      if (((int)_dirMask & (1 << i)) > 0) {
        this.m_arrows[i].ShowTrail(true, _flip);
      } else {
        this.m_arrows[i].ShowTrail(false, _flip);
      }
    }
  }
}
