using System;
using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class BtmBlockLaserBase : OrientedBlockWithSwitchElectricBase, IBlockMoveHandler
{
    public Material             m_laserMaterial;
    public Vector3              m_laserOriginOffset;
    public BeamImpact           BeamImpactStartPrefab;
    public BeamImpact           BeamImpactEndPrefab;
    public BeamImpact           BeamImpactCrossPrefab;
    [SerializeField, HideInInspector]
    Color                           m_rayColor = Color.white;
    [SerializeField, HideInInspector]
    Vector4                         m_offsetN = Vector4.zero;
    [SerializeField, HideInInspector]
    Vector4                         m_offsetS = Vector4.zero;
    [SerializeField, HideInInspector]
    Vector4                         m_offsetE = Vector4.zero;
    [SerializeField, HideInInspector]
    Vector4                         m_offsetW = Vector4.zero;

    protected static BeamImpact     BeamImpactStartInstance = null;
    protected static BeamImpact     BeamImpactEndInstance = null;
    protected static BeamImpact     BeamImpactCrossInstance = null;
    private LaserTrail              m_baseTrail = null;
    private FeedbackManager.LoopInstance m_feedbackInstance;


    [BtmEditorLiveTweakData("RayColor")]
    public Color RayColor
    {
        get
        {
            return m_rayColor;
        }
        set
        {
            if (value != m_rayColor)
            {
                m_rayColor = value;
                m_baseTrail.SetColor(value);
            }
        }
    }

    [BtmEditorLiveTweakData("OffsetN")]
    public Vector4 OffsetN
    {
        get
        {
            return m_offsetN;
        }
        set
        {
            m_offsetN = value;
            _updateOffset();
        }
    }

    [BtmEditorLiveTweakData("OffsetS")]
    public Vector4 OffsetS
    {
        get
        {
            return m_offsetS;
        }
        set
        {
            m_offsetS = value;
            _updateOffset();
        }
    }

    [BtmEditorLiveTweakData("OffsetE")]
    public Vector4 OffsetE
    {
        get
        {
            return m_offsetE;
        }
        set
        {
            m_offsetE = value;
            _updateOffset();
        }
    }

    [BtmEditorLiveTweakData("OffsetW")]
    public Vector4 OffsetW
    {
        get
        {
            return m_offsetW;
        }
        set
        {
            m_offsetW = value;
            _updateOffset();
        }
    }

    public override void Start()
    {
        if (m_level != null)
        {
            _attachBase();

            if (!m_level.IsInEditMode())
            {
                _onActivatedChanged();
                m_level.BlockManager.AddBlockMoveHandler(this);
            }
        }

        base.Start();
    }

    public override int GetBeamCount()
    {
        return m_baseTrail.GetBeamCount();
    }

    public override void GetBeamStart(int _beamId, out int _liStart, out int _coStart)
    {
        LaserTrail trail = m_baseTrail.GetChildBeamFromId(_beamId);
        if (trail != null)
        {
            trail.GetBeamStart(out _liStart, out _coStart);
        }
        else
        {
            _liStart = _coStart = 0;
        }
    }

    public override void GetBeamEnd(int _beamId, out int _liEnd, out int _coEnd)
    {
        LaserTrail trail = m_baseTrail.GetChildBeamFromId(_beamId);
        if (trail != null)
        {
            trail.GetBeamEnd(out _liEnd, out _coEnd);
        }
        else
        {
            _liEnd = _coEnd = 0;
        }
    }

    public override void Init()
    {
        base.Init();

        if (BeamImpactEndInstance == null)
        {
            if (BeamImpactEndPrefab != null)
            {
                BeamImpactEndInstance = UnityEngine.Object.Instantiate(BeamImpactEndPrefab) as BeamImpact;
                BeamImpactEndInstance.gameObject.SetActive(false);
            }
        }

        if (BeamImpactCrossInstance == null)
        {
            if (BeamImpactCrossPrefab != null)
            {
                BeamImpactCrossInstance = UnityEngine.Object.Instantiate(BeamImpactCrossPrefab) as BeamImpact;
                BeamImpactCrossInstance.gameObject.SetActive(false);
            }
        }

        if (BeamImpactStartInstance == null)
        {
            if (BeamImpactStartPrefab != null)
            {
                BeamImpactStartInstance = UnityEngine.Object.Instantiate(BeamImpactStartPrefab) as BeamImpact;
                BeamImpactStartInstance.gameObject.SetActive(false);
            }
        }

        m_baseTrail = new LaserTrail(this, m_rayColor, 1.0f* BtmMain.Instance.GameplayTable.LaserTrailWidth);

        m_baseTrail.SetMaterial(m_laserMaterial);
        m_baseTrail.SetUvScale(BtmMain.Instance.GameplayTable.LaserTrailUvScale);
        m_baseTrail.SetImpact(BeamImpactCrossInstance, BeamImpactEndInstance, BeamImpactStartInstance);
        _powerOff();

        if (m_level != null)
        {
            if (m_level.IsInEditMode())
            {
                m_level.RegisterEditorUpdate(this);
            }
            else
            {       
                m_level.BlockManager.AddToLateUpdateManaged(this);
            }
        }
    }

    /// **********************************************************************
    /// @brief  When a block is at position 'audioNode', what's the distance between the laser 
    ///  and this block
    /// **********************************************************************
    public override float EvalutateDistance(AudioNode _node)
    {
        if(m_baseTrail != null)
        {
            return m_baseTrail.EvaluateDistance(_node);
        }
        return float.MaxValue;
    }

    public override void EditorUpdate()
    {
        if(m_baseTrail == null)
        {
            return;
        }

        bool  active = false;
        if(StartClosed || SwitchID == BtmBlockSwitch.SwitchIconID.None)
        {
            m_baseTrail.EditorPreview = true;
            m_baseTrail.Active = true;
            m_baseTrail.Expands(true);
            active = true;
        }
        else
        {
            m_baseTrail.Active = false;
        }
        if(m_linksCentralSprite != null)
            m_linksCentralSprite.Visible = active;        
    }

    public override void LateUpdateManaged()
    {
        if(BtmTime.frozenDeltaTime > 0.0f)
        {
            if(Standing)
            { 
                if(Activated || m_baseTrail.NeedExpands)
                {
                    m_baseTrail.Expands(false);
                }
            }                
        }
    }

    protected override void _onActivatedChanged()
    {
        base._onActivatedChanged();
        if(Activated)
        {
            _powerOn();
        }
        else
        {
            _powerOff();
        }
        m_linksCentralSprite.Visible = Activated;        
    }

    protected override void _onDirectionChanged()
    {
        base._onDirectionChanged();
        m_linksCentralSprite.Play(ActorBase.AnimLinkDictionnary[(1<<(int)m_direction)]+"_output");
        if(m_level != null && m_level.IsInEditMode())
        {
            _attachBase();
        }
    }

    public void UpdateHandleBlockMoveArea()
    {
    }

    public bool CanTriggerMaterialChange(BtmBlockBase _block)
    {
        if(_block.Material == eMaterial.Sand||
           _block.Material == eMaterial.Ice)
        {
            return m_baseTrail.CanTriggerMaterialChange(_block);
        }

        return false;
    }

    public bool CanHandleBlockMove(BtmBlockBase _block, MoveInfo _moveInfo, out int _dirx, out int _diry)
    {
        _dirx = 0;
        _diry = 0;
        return false;
    }

    public void HandleBlockMove(BtmBlockBase _block, int _dirx, int _diry)
    {
    }

    protected void _attachBase()
    {
        int index = (int)m_direction;
        int offX = ActorBase.Neighbour[index, 0];
        int offy = ActorBase.Neighbour[index, 1];
        m_baseTrail.Attach(this, offX, offy);
        _updateOffset();
    }

    protected void _powerOn()
    {
        if(m_level != null && m_level.IsInEditMode())
        {
            return;
        }

        m_baseTrail.Active = true;
        if(m_feedbackInstance == null)
        {
            if(m_level != null && !m_level.IsInEditMode())
            {
                Vector3 pos = transformPos(m_laserOriginOffset);        
                m_feedbackInstance = Manager.feedback.play(FeedbackBank.block.laserOrigin, getScreen(), pos, rotation, this);
            }
        }
    }

    protected void _powerOff()
    {
        m_baseTrail.Active = false;
        if(m_feedbackInstance != null)
        {
            Manager.feedback.stop(ref m_feedbackInstance);
        }
    }

    protected void _updateOffset()
    {
        if (m_baseTrail == null ||
            m_baseTrail.Trail == null)
        {
            return;
        }

        switch (m_direction)
        {
            case eDirection.North:
                {
                    m_baseTrail.Trail.SetOffset(m_offsetN);
                }
                break;
            case eDirection.South:
                {
                    m_baseTrail.Trail.SetOffset(m_offsetS);
                }
                break;
            case eDirection.East:
                {
                    m_baseTrail.Trail.SetOffset(m_offsetE);
                }
                break;
            case eDirection.West:
                {
                    m_baseTrail.Trail.SetOffset(m_offsetW);
                }
                break;
        }
    }
}
