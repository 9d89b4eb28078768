/*
 * Runs an antenna block that casts one electric beam from its cell in its facing direction, draws
 * it with a WindTrail and applies it to the first qualifying actor. In play mode, Init registers
 * the block for managed late updates; there _updateTrail finds the reached actor and clips the
 * beam at a crossing moving block or at the hit collider. _setReachedActor then sends contact
 * begin, continue and end events. In edit mode, EditorUpdate previews the beam instead and sends
 * no events. Activation changes power the trail width up or down and start or stop the looping
 * origin feedback, and per-direction offsets adjust where the trail sits.
 */
using UnityEngine;

public class BtmBlockElectricAntenna : OrientedBlockWithSwitchElectricBase
{
    public Material EletricMaterial;
    public Vector3 m_beamOriginOffset;

    private static int PsychobotID = BtmBlockPalette.PsychobotID;

    /// <summary>
    /// Actor the beam currently touches, used as the beam end and as the target of contact events.
    /// _updateTrail clears it when the beam is not drawn.
    /// </summary>
    protected ActorBase m_reachedActor;

    protected WindTrail m_trail;
    /// <summary>
    /// Unit step of the current beam direction, taken from an ActorBase.Neighbour row and also
    /// passed to the contact events.
    /// </summary>
    protected int m_trailDirX;
    protected int m_trailDirY;

    [BtmEditorLiveTweakDataAttribute("RayColor", null)]
    public Color RayColor
    {
        get { return m_rayColor; }
        set 
        {
            // Only a real change is pushed to the trail. Before Start creates the trail, the
            // colour is only stored, and the WindTrail constructor picks it up.
            if (value != m_rayColor)
            {
                m_rayColor = value;
                if (m_trail != null)
                    m_trail.SetColor(value);
            }
        }
    }

    [HideInInspector]
    [SerializeField]
    private Color m_rayColor = Color.white;

    [BtmEditorLiveTweakDataAttribute("OffsetN", null)]
    public Vector4 OffsetN
    {
        get { return m_offsetN; }
        set
        {
            // Offsets are stored per direction, and _updateOffset applies only the one for the
            // current facing.
            m_offsetN = value;
            _updateOffset();
        }
    }

    [BtmEditorLiveTweakDataAttribute("OffsetS", null)]
    public Vector4 OffsetS
    {
        get { return m_offsetS; }
        set
        {
            m_offsetS = value;
            _updateOffset();
        }
    }

    [BtmEditorLiveTweakDataAttribute("OffsetE", null)]
    public Vector4 OffsetE
    {
        get { return m_offsetE; }
        set
        {
            m_offsetE = value;
            _updateOffset();
        }
    }

    [BtmEditorLiveTweakDataAttribute("OffsetW", null)]
    public Vector4 OffsetW
    {
        get { return m_offsetW; }
        set
        {
            m_offsetW = value;
            _updateOffset();
        }
    }

    [SerializeField, HideInInspector]
    private Vector4 m_offsetN = Vector4.zero;
    [SerializeField, HideInInspector]
    private Vector4 m_offsetS = Vector4.zero;
    [SerializeField, HideInInspector]
    private Vector4 m_offsetE = Vector4.zero;
    [SerializeField, HideInInspector]
    private Vector4 m_offsetW = Vector4.zero;


    protected void _updateOffset()
    {
        if (m_trail == null)
            return;
        switch (m_direction)
        {
            case eDirection.North:
                m_trail.SetOffset(m_offsetN);
                break;
            case eDirection.South:
                m_trail.SetOffset(m_offsetS);
                break;
            case eDirection.East:
                m_trail.SetOffset(m_offsetE);
                break;
            case eDirection.West:
                m_trail.SetOffset(m_offsetW);
                break;
        }
    }

    //
    // implement BtmBlockSynchronizedBeam
    // 
    public override int GetBeamCount()
    {
        // There is a single beam, so _beamId is ignored by the start and end getters.
        return 1;
    }

    public override void GetBeamStart(int _beamId, out int _liStart, out int _coStart)
    {
        _liStart = GlobalLiID;
        _coStart = GlobalCoID;
    }

    public override void GetBeamEnd(int _beamId, out int _liEnd, out int _coEnd)
    {
        // With nothing reached, the end equals the start, giving a zero-length beam.
        if (m_reachedActor != null)
        {
            _liEnd = m_reachedActor.GlobalLiID;
            _coEnd = m_reachedActor.GlobalCoID;
        }
        else
        {
            _liEnd = GlobalLiID;
            _coEnd = GlobalCoID;
        }
    }

    //
    // notify from OrientedBlockWithSwitchElectricBase
    // 
    protected override void _onDirectionChanged()
    {
        base._onDirectionChanged();
        // In edit mode the offset for the new facing is applied at once.
        if ((m_level != null) && (m_level.IsInEditMode()))
            _updateOffset();
        if (m_linksCentralSprite != null)
        {
            // The dictionary key is 1 shifted left by the direction value; for example, direction
            // value 2 gives key 4. "_center" is appended to the animation name found there.
            m_linksCentralSprite.Play(ActorBase.AnimLinkDictionnary[1 << (int)m_direction] + "_center");
        }
    }

    protected override void _onActivatedChanged()
    {
        if (Activated)
            _powerOn();
        else
            _powerOff();

        if (m_linksCentralSprite != null)
        {
            // The centre link sprite shows only while the antenna is activated.
            m_linksCentralSprite.Visible = Activated;
        }
    }

    public override void Init()
    {
        base.Init();
        if (m_level != null)
        {
            if (m_level.IsInEditMode())
            {
                // Edit mode uses the editor update for a preview; play mode joins the block
                // manager's late updates, which drive _updateTrail.
                m_level.RegisterEditorUpdate(this);
            }
            else
            {
                m_level.BlockManager.AddToLateUpdateManaged(this);
            }
        }

        // The impact effects are static, so one pair serves every antenna. The first Init that has
        // a prefab creates each one, hidden until the trail uses it.
        if (BeamImpactEndInstance == null && BeamImpactEndPrefab != null)
        {
            BeamImpactEndInstance = Instantiate(BeamImpactEndPrefab) as BeamImpact;
            BeamImpactEndInstance.gameObject.SetActive(false);
        }
        if (BeamImpactStartInstance == null && BeamImpactStartPrefab != null)
        {
            BeamImpactStartInstance = Instantiate(BeamImpactStartPrefab) as BeamImpact;
            BeamImpactStartInstance.gameObject.SetActive(false);
        }
    }

    public bool TrailNotAutoHidden
    {
        get
        {
            // True when the trail's AutoHide reports false. _updateTrail then keeps tracing the
            // beam even while the antenna is not activated.
            if (m_trail != null)
                return !m_trail.AutoHide();
            return false;
        }
    }

    public override float EvalutateDistance(AudioNode _node)
    {
        // Antennas outside the current screen report float.MaxValue.
        if ((m_level == null) || (m_level.CurrentScreen.Contains(x, y) == false))
            return float.MaxValue;

        Psychobot player = m_level.Main.MainPlayer;

        float distance;
        if ((m_trail != null) && (m_trail.Visible))
            distance = ActorBase.DistanceFromTrail(_node, m_trail.StartX, m_trail.StartY, m_trail.EndX, m_trail.EndY, Direction, player);
        else
            distance = float.MaxValue;
        return distance;
    }

    public override void EditorUpdate()
    {
        if (m_trail == null)
            return;

        bool bTrailVisible = false;

        // The preview shows the beam at full width at once when the antenna starts closed or has
        // no switch; otherwise the beam is hidden.
        if (StartClosed || SwitchID == BtmBlockSwitch.SwitchIconID.None)
        {
            m_trail.SetScaleWidthTarget(1.0f, 0.0f, true);
            _updateTrail(true);
            bTrailVisible = true;
        }
        else
        {
            m_trail.Hide();
        }

        if (m_linksCentralSprite != null)
        {
            m_linksCentralSprite.Visible = bTrailVisible;
        }
    }

    public override void LateUpdateManaged()
    {
        _updateTrail();
    }

    private void _updateTrail(bool _bEditorPreview = false)
    {
        // The beam is traced while standing and either activated or with the trail not
        // auto-hidden, and always in preview.
        if ((Standing && (Activated || (TrailNotAutoHidden))) || (_bEditorPreview))
        {
            // The direction's integer value selects the Neighbour row that gives the step for both
            // the search and the trail end.
            int _iDirId = (int)m_direction;
            m_trailDirX = ActorBase.Neighbour[_iDirId, 0];
            m_trailDirY = ActorBase.Neighbour[_iDirId, 1];

            ActorBase reachedActor;
            reachedActor = m_level.GetFirstActorInDirection(GlobalLiID, GlobalCoID, m_trailDirX, m_trailDirY, null, 0, _filterReachedActor, true, false, this);

            if (reachedActor != null)
            {
                // A moving block crossing the segment between the antenna and the reached actor
                // cuts the beam short, unless the filter accepts that block itself.
                ActorBase movingBlock = m_level.BlockManager.GetMovingBlockCrossing(x, y, reachedActor.x, reachedActor.y, true);
                if ((movingBlock != null) && _filterReachedActor(movingBlock))
                {
                    // moving block cannot cross electric ray
                    // however if a psychobot, box or crate is present, electric ray is stopped by the moving block
                    movingBlock = null;
                }
                if (movingBlock == null)
                    movingBlock = reachedActor;
                if (movingBlock != null)
                {
                    float X;
                    float Y;
                    // The collider hit becomes an absolute span along the axis, which is then
                    // applied with the direction's sign. Example: an antenna at x 2 facing east
                    // (step 1, 0) with a hit at x 5.5 gives X 3.5 and an end at 2 + 1 × 3.5 = 5.5;
                    // the zero step leaves y unchanged.
                    movingBlock.RayCastCollider(x, y, m_trailDirX, m_trailDirY, out X, out Y);
                    X = Mathf.Abs(x - X);
                    Y = Mathf.Abs(y - Y);
                    m_trail.Show();
                    m_trail.Join(x, y, x + m_trailDirX * X, y + m_trailDirY * Y, 0.0f, false, BeamImpactEndInstance, BeamImpactStartInstance);
                }
            }
            // Contact events go to the actor found along the line, even when a moving block
            // shortened the drawn beam.
            _setReachedActor(reachedActor, _bEditorPreview);
        }
        else
        {
            // Clearing the reached actor sends it a contact end outside preview.
            _setReachedActor(null, _bEditorPreview);
        }      
    }

    public override void Start()
    {
        base.Start();

        // The trail starts at zero width and hidden. _onActivatedChanged below then sets the width
        // target from the current activation, which requires the trail to exist first.
        m_trail = new WindTrail(this, 1.0f * BtmMain.Instance.GameplayTable.ElecTrailWitdh, m_rayColor);
        m_trail.SetMaterial(EletricMaterial);
        m_trail.SetUVscale(BtmMain.Instance.GameplayTable.ElecTrailUvScale);
        m_trail.SetUVperturbator(0.05f, 0.1f);
        m_trail.SetScaleWidthTarget(0.0f, 0.0f, true);
        m_trail.Hide();

        _updateOffset();

        _onActivatedChanged();
    }

    //
    // border collision implementation
    // 
    protected bool _filterReachedActor(ActorBase _actor)
    {
        // The Psychobot is told about the beam inside the filter itself, each time the search
        // evaluates it.
        if (_actor.ID == PsychobotID)
        {
            _actor.OnElementContact(this, eElement.HighVoltageBeam, m_trailDirX, m_trailDirY);
            return true;
        }
        else if (_actor.ID == 30)
        {
            // PsychoBall
            return true;
        }
        else if (_actor.Material == eMaterial.Fence)
        {
            return true;
        }
        return false;
    }

    protected void _setReachedActor(ActorBase other, bool _bEditorPreview)
    {
        // While deactivated, a new non-null target is ignored and the previous one is kept; null
        // is always accepted.
        if ((other != null) && (Activated == false))
            return;

        // On a change, the old target gets a contact end and a pass-through feedback, then the new
        // target gets a contact begin. Both steps are skipped in preview, though the field still
        // updates.
        if (m_reachedActor != other)
        {
            if ((m_reachedActor != null)&&(_bEditorPreview == false))//else clamp will modifiy inspector who refare to python
            {
                m_reachedActor.OnElementContactEnd(this, eElement.HighVoltageBeam);
				Manager.feedback.helperPlayPassThrough(other, this, FeedbackBank.block.elecBlockPassThrough);
            }
            m_reachedActor = other;
            if ((m_reachedActor != null) && (_bEditorPreview == false))//else clamp will modifiy inspector who refare to python
            {
                other.OnElementContact(this, eElement.HighVoltageBeam, m_trailDirX, m_trailDirY);
            }
        }

        // Every call with a target sends a continue event, including the call that just sent the
        // begin event.
        if ((other != null) && (_bEditorPreview == false))//else clamp will modifiy inspector who refare to python
            other.OnElementContactContinue(this, eElement.HighVoltageBeam, m_trailDirX, m_trailDirY);
    }

    protected void _powerOn()
    {
        // The width grows toward full at the gameplay table's appearing speed.
        if (m_trail != null)
            m_trail.SetScaleWidthTarget(1.0f, BtmMain.Instance.GameplayTable.ElecScaleSpeedAppearing, false);
        // The looping origin feedback starts only in play mode and only while no instance is held;
        // _powerOff stops it.
        if ((m_feedbackInstance == null) && (m_level != null) && (m_level.IsInEditMode() == false))
        {
            Vector3 pos = transformPos(m_beamOriginOffset);
            m_feedbackInstance = Manager.feedback.play(FeedbackBank.block.elecOrigin, this.getScreen(), pos, this.rotation, this);
        }
    }

    protected void _powerOff()
    {
        m_trail.SetScaleWidthTarget(0.0f, BtmMain.Instance.GameplayTable.ElecScaleSpeedDisappearing, false);
        if (m_feedbackInstance != null)
        {
            Manager.feedback.stop(ref m_feedbackInstance);
        }
    }

    private FeedbackManager.LoopInstance m_feedbackInstance = null;
    protected static BeamImpact BeamImpactStartInstance;
    protected static BeamImpact BeamImpactEndInstance;
    public BeamImpact BeamImpactStartPrefab;
    public BeamImpact BeamImpactEndPrefab;
}
