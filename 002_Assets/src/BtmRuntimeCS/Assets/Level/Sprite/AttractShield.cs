/*
 * Shows a spinning shield over an actor while that actor is pulled toward an attraction source,
 * and picks one of three looks from the source's ID. Show picks the type, parents TransformLink to
 * the followed actor, bounces the shield scale up and sets the spin direction from where the
 * source lies. UpdateManaged is called from outside each step; it writes the actor's scale and, on
 * the first non-zero horizontal motion, aims and starts the particles. Stop detaches the shield.
 * _realStop runs at once or from Update once the particles have died; it hides the shield,
 * destroys its tweens and calls the done callback.
 */
using System;
using System.Collections;

using UnityEngine;

public class AttractShield : MonoBehaviour {
  /// <summary>
  /// These are the tint channels for the Collector look, each a byte value divided by 255 so it
  /// falls between 0 and 1.
  /// </summary>
  private const float rCollector = 0x0c/255.0f;
  private const float gCollector = 0x56/255.0f;
  private const float bCollector = 0x54/255.0f;

  /// <summary>
  /// Show compares these with the attraction source's ID to choose the type; any other ID falls
  /// back to Canon.
  /// </summary>
  private const int PsychobotID = 16;
  private const int CanonID = 34;
  private const int CollectorID = 49;

  public Transform ShieldTransform;
  public tk2dSprite Shield;
  public tk2dSprite ShieldCanon;
  public Material ShieldParticuleMaterial;
  public Material ShieldCanonParticuleMaterial;
  public Transform TransformLink;
  public ParticleSystem ParticleEmitter;
  public GameObject Sphere;

  protected ActorBase actorToFollow;
  protected bool bOrientationDone;
  protected bool bStopRequired;
  protected OnShieldDoneCallback doneCallback;
  /// <summary>
  /// When this is true the type uses no particles: UpdateManaged never starts emission, and a
  /// pending stop does not wait for particles.
  /// </summary>
  protected bool bAvoidParticle;
  /// <summary>
  /// This is the sign of the spin in Update and is set by Show.
  /// </summary>
  protected float rotationFactor = 1.0f;

  private Type m_type = Type.Unknown;

  public enum Type {
      Unknown,
      Psychobot,
      Canon,
      Collector,
  }

  [BtmEditorLiveTweakDataAttribute("DBG_ChangeType")]
  public Type DBG_ChangeType {
    get { return this.m_type; }
    set { this.ChangeType(value); }
  }

  private static Vector3 LocalPos = new Vector3(0, 0, -20.5f);
  private static Vector3 LocalRotationDxNeg = new Vector3(0, 0, 90);
  private static Vector3 LocalRotationDxPos = new Vector3(0, 0, -90);

  public ActorBase ActorToFollow {
    get { return this.actorToFollow; }
  }

  /// <summary>
  /// Falls back to Psychobot only when no type was set before Start, for example by an earlier
  /// Show.
  /// </summary>
  void Start() {
    if (this.m_type == Type.Unknown) {
      this.ChangeType(Type.Psychobot);
    }
  }

  public void ChangeType(Type _type) {
    // A call with the current type returns early, so sprites and materials are switched only on a
    // real change.
    if (this.m_type == _type) {
      return;
    }
    this.m_type = _type;
    switch (_type) {
    case Type.Psychobot:
      this.Shield.gameObject.SetActive(true);
      this.ShieldCanon.gameObject.SetActive(false);
      this.ParticleEmitter.renderer.material = this.ShieldParticuleMaterial;
      this.bAvoidParticle = false;
      break;
    // Canon and Collector share the ShieldCanon sprite and its particle material and differ only
    // in tint: white here, the collector tint below.
    case Type.Canon:
      this.Shield.gameObject.SetActive(false);
      this.ShieldCanon.gameObject.SetActive(true);
      this.ShieldCanon.color = this.ShieldCanon.color.rgb(1f, 1f, 1f);
      this.ParticleEmitter.renderer.material = this.ShieldCanonParticuleMaterial;
      this.bAvoidParticle = true;
      break;
    case Type.Collector:
      this.Shield.gameObject.SetActive(false);
      this.ShieldCanon.gameObject.SetActive(true);
      this.ShieldCanon.color = this.ShieldCanon.color.rgb(rCollector, gCollector, bCollector);
      this.ParticleEmitter.renderer.material = this.ShieldCanonParticuleMaterial;
      this.bAvoidParticle = true;
      break;
    }
  }

  private iTween tweenScale = null;
  private iTween tweenRotate = null;

  public void Show(float _time, ActorBase _actorToFollow, ActorBase _attractionSource) {
    if (_attractionSource.ID == PsychobotID) {
      this.ChangeType(Type.Psychobot);
    } else if (_attractionSource.ID == CanonID) {
      this.ChangeType(Type.Canon);
    } else if (_attractionSource.ID == CollectorID) {
      this.ChangeType(Type.Collector);
    } else {
      this.ChangeType(Type.Canon);
    }

    this.bOrientationDone = false;
    this.bStopRequired = false;
    this.actorToFollow = _actorToFollow;

    // TransformLink follows the actor as a child at a fixed local offset until Stop unparents it.
    this.TransformLink.localScale = Vector3.one;
    this.TransformLink.parent = _actorToFollow.transform;
    this.TransformLink.localPosition = LocalPos;

    // The shield grows from zero to full size with a bounce over _time. Both tweens are kept so
    // _realStop can destroy them.
    this.ShieldTransform.localScale = Vector3.zero;

    GameObject go = this.ShieldTransform.gameObject;
    Hashtable table = new Hashtable();
    table.Add("time", _time);
    table.Add("scale", new Vector3(1, 1, 1));
    table.Add("easetype", iTween.EaseType.easeOutBounce);
    iTween.ScaleTo(go, table);
    this.tweenScale = iTween.LastTweenLaunched;

    iTween.RotateBy(this.Sphere, new Vector3(0, 1, 0), _time);
    this.tweenRotate = iTween.LastTweenLaunched;

    this.gameObject.SetActive(true);
    this.gameObject.setLayerRecursively(0);

    // Spin direction comes from the dominant axis toward the source. Example: a source at (5, 1)
    // from the actor gives dx² 25 > dy² 1 and dx > 0, so the factor is -1. A source straight below
    // gives -1 from dy < 0. Equal squares take the vertical branch.
    float dx = _attractionSource.x - _actorToFollow.x;
    float dy = _attractionSource.y - _actorToFollow.y;
    if (dx*dx > dy*dy) {
      this.rotationFactor = dx > 0 ? -1f : 1f;
    } else {
      this.rotationFactor = dy > 0 ? 1f : -1f;
    }
  }

  public void Stop(OnShieldDoneCallback _doneCallback, bool _bForce = false) {
    // Canon always stops at once. Other types stop at once only when forced; otherwise Update
    // finishes the stop once the particles are gone.
    if (this.m_type == Type.Canon) {
      _bForce = true;
    }
    this.doneCallback = _doneCallback;
    // Unparenting leaves the shield where it is while the actor moves on.
    this.TransformLink.parent = null;
    this.bStopRequired = true;
    this.ParticleEmitter.enableEmission = false;
    if (_bForce) {
      this._realStop();
    }
  }

  /// <summary>
  /// The done callback runs before actorToFollow is cleared, so the callback can still read
  /// ActorToFollow.
  /// </summary>
  protected void _realStop() {
    this.gameObject.SetActive(false);
    this.ParticleEmitter.Stop();
    this.bStopRequired = false;

    Destroy(this.tweenRotate);
    this.tweenRotate = null;
    Destroy(this.tweenScale);
    this.tweenScale = null;

    if (this.doneCallback != null) {
      this.doneCallback(this);
    }

    this.actorToFollow = null;
    this.gameObject.SetActive(false);
  }

  void Update() {
    if (this.bStopRequired) {
      // Because bAvoidParticle is set, Collector stops on the frame after Stop; Psychobot waits
      // for its last particle to die.
      if (this.bAvoidParticle || this.ParticleEmitter.particleCount <= 0) {
        this._realStop();
      }
    }

    if (this.Shield.Visible || this.ShieldCanon.Visible) {
      Vector3 euler = this.ShieldTransform.localEulerAngles;
      // Spins 1500 degrees per second while either sprite is visible.
      euler.z += Time.deltaTime * 1500 * this.rotationFactor;
      this.ShieldTransform.localEulerAngles = euler;
    }
  }

  public void UpdateManaged(float _scalex, float _scaley, float _dx, float dy) {
    // Before Show or after _realStop there is no actor, so this warns and does nothing.
    if (this.actorToFollow == null)
    {
      Debug.LogWarning("shoudn't be the case");
      return;
    }
                
    this.actorToFollow.sx = _scalex;
    this.actorToFollow.sy = _scaley;

    // Orientation is decided once, by the first call whose _dx is non-zero; calls with _dx 0 keep
    // it pending. _dx > 0 sets the emitter's z angle to 90, and _dx < 0 sets it to -90.
    if (!this.bOrientationDone) {
      if (_dx > 0) {
        this.ParticleEmitter.gameObject.transform.localEulerAngles = LocalRotationDxNeg;
        this.bOrientationDone = true;
      } else if (_dx < 0) {
        this.ParticleEmitter.gameObject.transform.localEulerAngles = LocalRotationDxPos;
        this.bOrientationDone = true;
      }

      if (this.bOrientationDone) {
        if (!this.bAvoidParticle) {
          this.ParticleEmitter.enableEmission = true;
          this.ParticleEmitter.Play();
          this.ParticleEmitter.Simulate(0);
          this.ParticleEmitter.Play();
        }
      }
    }
  }
  
  /// <summary>
  /// _realStop calls this with the shield that finished.
  /// </summary>
  public delegate void OnShieldDoneCallback(AttractShield _shield);
}
