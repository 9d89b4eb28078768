/*
 * Projects a beam from this block along its facing direction. Each late update, while the block is
 * standing and activated, it scans for the first actor in that direction using
 * _filterReachedActor, reports element contact to that actor and keeps it as the trail target. The
 * filter has side effects: it sends contact to the actor whose ID matches PsychobotID and destroys
 * collectable blocks in the path. As a block-move handler and grid-align listener, the block uses
 * _canHandle to test whether a cell lies on the beam, and HandleBlockMove destroys any block it
 * accepts. In edit mode, EditorUpdate only previews the trail.
 */
using System;

public class BtmBlockInventoryCleaner : OrientedBlockWithSwitchElectricBase, IBlockMoveHandler, IPlayerGridAlignedListerner
{
  public UnityEngine.Vector3 m_beamOriginOffset;

  public CircleTrailItem CircleTrailItemPrefab;

  protected eElement m_element = eElement.ResetBeam;
  protected ActorBase m_reachedActor;

  [UnityEngine.HideInInspector]
  [UnityEngine.SerializeField]
  private UnityEngine.Vector4 m_offsetN = UnityEngine.Vector4.zero;

  [UnityEngine.HideInInspector]
  [UnityEngine.SerializeField]
  private UnityEngine.Vector4 m_offsetS = UnityEngine.Vector4.zero;

  [UnityEngine.HideInInspector]
  [UnityEngine.SerializeField]
  private UnityEngine.Vector4 m_offsetE = UnityEngine.Vector4.zero;

  [UnityEngine.HideInInspector]
  [UnityEngine.SerializeField]
  private UnityEngine.Vector4 m_offsetW = UnityEngine.Vector4.zero;


  protected CircleTrail m_circleTrail;
  protected int m_trailDirX;
  protected int m_trailDirY;
  private FeedbackManager.LoopInstance m_feedbackInstance;
  /// <summary>
  /// Actor ID tested first in _filterReachedActor; a matching actor gets element contact and makes
  /// the filter return true.
  /// </summary>
  static private int PsychobotID = 16;


  void IBlockMoveHandler.UpdateHandleBlockMoveArea()
  {
  }


  bool IBlockMoveHandler.CanTriggerMaterialChange(BtmBlockBase _block)
  {
    return false;
  }


  bool IBlockMoveHandler.CanHandleBlockMove(BtmBlockBase _block, MoveInfo _moveInfo, out int _dirx, out int _diry)
  {
    _dirx = 0;
    _diry = 0;
    // No push direction is given. The move is accepted only when the block's own cell lies on the
    // beam between this block and the reached actor.
    return _canHandle(_block, _block.GlobalLiID, _block.GlobalCoID);
  }


  void IBlockMoveHandler.HandleBlockMove(BtmBlockBase _block, int _dirx, int _diry)
  {
    // An accepted block is destroyed instead of being moved.
    _block.GppDestroy();
  }


  void IPlayerGridAlignedListerner.OnPlayerGridAlign(Psychobot _psychobot, int _li, int _co)
  {
    if (! Activated)
      return;
    // Continues only when the player shares this block's row or column.
    if (_co != GlobalCoID && _li != GlobalLiID)
      return;

    // The result is discarded. Any effect comes from _filterReachedActor, which sends element
    // contact when the ID matches PsychobotID.
    _canHandle(_psychobot, _li, _co);
  }


  [BtmEditorLiveTweakData("OffsetN")]
  public UnityEngine.Vector4 OffsetN
  {
    get { return m_offsetN; }
    set
    {
      m_offsetN = value;
      _updateOffset();
    }
  }


  [BtmEditorLiveTweakData("OffsetS")]
  public UnityEngine.Vector4 OffsetS
  {
    get { return m_offsetS; }
    set
    {
      m_offsetS = value;
      _updateOffset();
    }
  }


  [BtmEditorLiveTweakData("OffsetE")]
  public UnityEngine.Vector4 OffsetE
  {
    get { return m_offsetE; }
    set
    {
      m_offsetE = value;
      _updateOffset();
    }
  }


  [BtmEditorLiveTweakData("OffsetW")]
  public UnityEngine.Vector4 OffsetW
  {
    get { return m_offsetW; }
    set
    {
      m_offsetW = value;
      _updateOffset();
    }
  }


  protected void _updateOffset()
  {

  }


  protected override void _onActivatedChanged()
  {
    base._onActivatedChanged();

    if (Activated)
      _powerOn();
    else
      _powerOff();

    // The central link sprite is shown only while the block is activated.
    if (m_linksCentralSprite != null)
    {
      if (Activated)
        m_linksCentralSprite.Visible = true;
      else
        m_linksCentralSprite.Visible = false;
    }
  }


  protected override void _onDirectionChanged()
  {
    base._onDirectionChanged();

    // The animation key is a bit flag of the direction. For example, direction 2 gives key 4, and
    // the looked-up name gets the "_center" suffix.
    m_linksCentralSprite.Play(ActorBase.AnimLinkDictionnary[(1 << (int)m_direction)] + "_center");
  }


  public override void Init()
  {
    base.Init();

    // Edit mode only gets preview updates through EditorUpdate. Play mode gets LateUpdateManaged
    // and level registration.
    if (m_level != null)
    {
      if (m_level.IsInEditMode())
        m_level.RegisterEditorUpdate(this);
      else
      {
        m_level.BlockManager.AddToLateUpdateManaged(this);
        m_level.Register(this);
      }
    }
  }


  public override float EvalutateDistance(AudioNode _node)
  {
    // Returning Single.MaxValue makes the cleaner count as infinitely far when it has no level, is
    // off the current screen, or its trail is hidden.
    if (m_level == null || ! m_level.CurrentScreen.Contains(x, y))
      return Single.MaxValue;


    Psychobot psychobot = m_level.Main.MainPlayer;

    float distance;
    if (m_circleTrail != null && m_circleTrail.Visible)
      distance = ActorBase.DistanceFromTrail(_node, m_circleTrail.StartX, m_circleTrail.StartY, m_circleTrail.EndX, m_circleTrail.EndY, Direction, psychobot);
    else
      distance = Single.MaxValue;

    return distance;
  }


  public override void EditorUpdate()
  {
    if (m_circleTrail == null)
      return;

    bool bResult = false;
    // The preview trail shows when the block starts closed or has no switch. Otherwise it is
    // hidden, and the central sprite is hidden with it.
    if (StartClosed || (SwitchID == BtmBlockSwitch.SwitchIconID.None))
    {
      m_circleTrail.Show();

      _updateTrailDir();

      ActorBase reachedActor = m_level.GetFirstActorInDirection(GlobalLiID, GlobalCoID, m_trailDirX, m_trailDirY, null, 0, _filterReachedActor);

      m_circleTrail.SetTarget(reachedActor, 0, 0, 0, 0);
      m_circleTrail.Update();

      bResult = true;
    }
    else
    {
      m_circleTrail.Hide(false);
    }

    if (m_linksCentralSprite != null)
      m_linksCentralSprite.Visible = bResult;
  }


  private void _updateTrailDir()
  {
    int direction = (int)(m_direction);

    // Column 0 of the Neighbour row for this direction is the x step and column 1 is the y step.
    m_trailDirX = ActorBase.Neighbour[direction, 0];
    m_trailDirY = ActorBase.Neighbour[direction, 1];
  }


  public override void LateUpdateManaged()
  {
    // When the block is not standing or is deactivated, the else branch clears the reached actor,
    // which ends contact with the previous one.
    if (Standing && Activated)
    {
      _updateTrailDir();

      ActorBase reachedActor = m_level.GetFirstActorInDirection(GlobalLiID, GlobalCoID, m_trailDirX, m_trailDirY, null, 0, _filterReachedActor);

      if (reachedActor != null)
      {
        m_circleTrail.Show();
        // Contact is sent again every frame for as long as the actor stays reached.
        reachedActor.OnElementContact(this, m_element, m_trailDirX, m_trailDirY);
      }

      _setReachedActor(reachedActor);
      m_circleTrail.Update();
    }
    else
      _setReachedActor(null);
  }


  public override void Start()
  {
    base.Start();

    // The trail must exist before _onActivatedChanged runs, because _powerOff calls
    // m_circleTrail.Hide without a null check.
    m_circleTrail = new CircleTrail(this, CircleTrailItemPrefab);
    _updateCircleTrailParams();

    _updateOffset();
    // Runs the activation handler once so the power feedback and the central sprite match the
    // starting state.
    _onActivatedChanged();

    if (m_level != null && ! m_level.IsInEditMode())
      m_level.BlockManager.AddBlockMoveHandler(this);
  }


  protected bool _filterReachedActor(ActorBase _actor)
  {
    // Beam scans pass true, so blocks that are not standing are filtered.
    return _filterReachedActor(_actor, true);
  }


  private void _updateCircleTrailParams()
  {
    if (m_circleTrail != null)
    {
      // Trail look is taken from the current gameplay table.
      m_circleTrail.SetParams(BtmGameplayTable.Current.CleanerNumTrailItemPerCell,
          BtmGameplayTable.Current.CleanerShiftSpeed,
          BtmGameplayTable.Current.CleanerMinMaxScale,
          BtmGameplayTable.Current.CleanerMinMaxScaleOffset,
          BtmGameplayTable.Current.CleanerMinMaxScaleOffsetSpeeds,
          BtmGameplayTable.Current.CleanerFadeCurve);
    }
  }


  /// <summary>
  /// Returns true for the PsychobotID actor, fences, non-static actors that are not blocks,
  /// non-standing blocks when _bStandingOnly is set, rejecting blocks when it is set, and consumed
  /// collectables. It returns false for everything else, including always-static actors that are
  /// not fences.
  /// </summary>
  protected bool _filterReachedActor(ActorBase _actor, bool _bStandingOnly)
  {
    if (_actor.ID == PsychobotID)
    {
      _actor.OnElementContact(this, m_element, m_trailDirX, m_trailDirY);
      return true;
    }

    if (_actor.Material == eMaterial.Fence)
      return true;

    if (!_actor.AlwaysStatic)
    {
      BtmBlockBase target = (_actor as BtmBlockBase);
      if (target == null || (_bStandingOnly && !target.Standing))
        return true;



      // Returns the flag: true in beam scans, false when called from _canHandle.
      if (target.CanonRejecting)
        return _bStandingOnly;


      if (target.IsCollectable || target.IsBeamCollectable)
      {
        // A collectable is consumed only if its cell is not border void. It is destroyed at end of
        // frame, with feedback played at a -10 z offset.
        if (!BtmGridUtil.IsBorderVoidAt(m_level, target.GlobalLiID, target.GlobalCoID, false))
        {
          Manager.feedback.play(FeedbackBank.block.cleanerBlockConsume, target.getScreen(), target.position + new UnityEngine.Vector3(0, 0, -10), this);
          target.GppDestroyEndFrame();

          return true;
        }
      }
    }

    return false;
  }


  protected void _setReachedActor(ActorBase other)
  {
    // Runs only on a change, so OnElementContactEnd fires once per target switch and the trail is
    // retargeted.
    if (m_reachedActor != other)
    {
      if (m_reachedActor != null)
        m_reachedActor.OnElementContactEnd(this, m_element);

      m_reachedActor = other;
      if (m_circleTrail != null)
        m_circleTrail.SetTarget(other, 0, 0, 0, 0);
    }
  }


  protected void _powerOn()
  {
    // Starts the looping origin feedback once, in play mode only, at the beam origin offset
    // transformed to world space.
    if (m_feedbackInstance == null && m_level != null && !m_level.IsInEditMode())
    {
      UnityEngine.Vector3 pos = transformPos(m_beamOriginOffset);
      m_feedbackInstance = Manager.feedback.play(FeedbackBank.block.cleanerOrigin, getScreen(), pos, rotation, this);
    }
  }


  protected void _powerOff()
  {
    m_circleTrail.Hide(false);

    if (m_feedbackInstance != null)
      Manager.feedback.stop(ref m_feedbackInstance);
  }


  protected bool _canHandle(ActorBase _actor, int _li, int _co)
  {
    // With no reached actor there is no beam span, so nothing is handled.
    if (m_reachedActor == null)
      return false;
    int ra = m_reachedActor.GlobalCoID - GlobalCoID;
    int rb = m_reachedActor.GlobalLiID - GlobalLiID;
    int i2 = _co - GlobalCoID;
    int j2 = _li - GlobalLiID;

    // Accepts cells inside the box from this block to the reached actor, ends included. For
    // example, with the actor 3 columns right (ra=3, rb=0), cell offset (2,0) passes (6≥0, 4≤9).
    // Offset (1,1) fails because 1>0, and offset (-1,0) fails because -3<0.
    if (i2 * ra >= 0 && rb * j2 >= 0 &&
        i2 * i2 <= ra * ra && j2 * j2 <= rb * rb)
    {
      return _filterReachedActor(_actor, false);
    }

    return false;
  }

}
