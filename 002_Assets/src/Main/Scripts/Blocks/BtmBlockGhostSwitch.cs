/*
 * A switch that turns on when a standing, non-shaking block sits on its own cell in the physics
 * layer, and off when none does. The check runs in a two-pass late update instead of in the
 * contact callbacks. Each pass first confirms that the block remembered from the last pass is
 * still standing and not shaking, and sets Activated from that. It then records whichever block is
 * on the cell now, for the next pass. The block also builds a connected mesh from a bitmask of
 * matching neighbors, and in edit mode it makes neighbors rebuild theirs when it starts or is
 * destroyed.
 */
using UnityEngine;


public class BtmBlockGhostSwitch : BtmBlockSwitch
{
    public tk2dSprite EditorVisualSprite;

    /// <summary>
    /// Set only while Start runs the first activation check, so _playActivationFeedback stays
    /// silent for a switch already pressed at level start. Being static, it is shared by every
    /// instance.
    /// </summary>
    static bool IsStarting = false;

    [SerializeField, HideInInspector]
    bool m_bInvisibleVisual;
    
    /// <summary>
    /// One bit per neighbor cell, indexed [column offset + 1, line offset + 1]. The centre is 0, so
    /// the block finding itself adds nothing. Example: matching neighbors at column +1 on the same
    /// line and at the same column on line -1 give 64 + 8 = 72.
    /// </summary>
    static readonly int[,] meshMask = new int[,] { { 1, 8, 32 }, { 2, 0, 64 }, { 4, 16, 128 } };

    /// <summary>
    /// Block seen on this switch's cell by the previous _updateActivations.
    /// _updateActivationsLastFrame reads it and then clears it.
    /// </summary>
    BtmBlockBase m_blockCheckNextFrame;

    [BtmEditorData("InvisibleVisual")]
    public bool InvisibleVisual
    {
        get
        {
            return m_bInvisibleVisual;
        }
        set
        {
            if (m_bInvisibleVisual != value)
            {
                m_bInvisibleVisual = value;

                // In edit mode the visual stays shown and the editor sprite carries the state:
                // opaque black when invisible, white at alpha 41/255 otherwise. Outside edit mode
                // the visual is simply hidden when invisible.
                if (BtmMain.Instance != null &&
                    BtmMain.Instance.Level != null &&
                    BtmMain.Instance.Level.IsInEditMode())
                {
                    VisualBase.gameObject.SetActive(true);

                    Color color;

                    if (value)
                    {
                        color = Color.black;
                        color.a = 1.0f;
                    }
                    else
                    {
                        color = Color.white;
                        color.a = 41.0f / 255.0f;
                    }
                    
                    EditorVisualSprite.color = color;
                }
                else
                {
                    VisualBase.gameObject.SetActive(!value);
                }
            }
        }
    }

    public PlaygroundPalette palette;
    public MeshFilter meshFilter;

    public override void Awake()
    {
        base.Awake();
    }
    
    public override void Init()
    {
        base.Init();

        // Activation comes from the Activated setter, driven by the cell checks, rather than from
        // contact events.
        _setRequireManualActivation(true);
    }

    public override void Start()
    {
        IsStarting = true;

        base.Start();

        _checkStartActivated();

        IsStarting = false;

        _initMesh();
    }

    protected override bool _alwaysUseInterrogationMark()
    {
        return true;
    }
    
    void _checkStartActivated()
    {
        // Runs both passes back to back, so a block already on the cell activates the switch
        // during Start without waiting a frame. _updateActivationsLastFrame clears
        // m_blockCheckNextFrame, so the value is saved and restored to let the next TacLateUpdate
        // confirm the same block.
        _updateActivations();
        BtmBlockBase blockNextframe = m_blockCheckNextFrame;
        _updateActivationsLastFrame();
        m_blockCheckNextFrame = blockNextframe;
    }
    
    protected override bool needTacLateUpdate()
    {
        return true;
    }

    protected override void TacLateUpdate()
    {
        // Only editor searches can find this block.
        CanBeFoundInSearchQuery = m_level!=null && m_level.IsInEditMode();

        if (m_level != null &&
            !ToggleActivation)
        {
            // Order matters: the remembered block is judged before the cell is sampled again. A
            // block must be seen on the cell in one late update and still be standing and not
            // shaking in the next before the switch turns on.
            _updateActivationsLastFrame();
            _updateActivations();
        }
    }

    public bool Activated
    {
        get
        {
            return IsSwitchActive();
        }
        set
        {
            if (IsSwitchActive() != value)
            {
                // Outside edit mode the change is also passed to _switchActiveChanged; in edit
                // mode only the manual activation is stored.
                _setManualActivation(value);
                if (m_level != null && !m_level.IsInEditMode())
                {
                    _switchActiveChanged(value);
                }
            }
        }
    }

    protected void _updateActivationsLastFrame()
    {
        BtmBlockBase blockLastFrame = m_blockCheckNextFrame;
        if (blockLastFrame != null)
        {
            // A block that began shaking or stopped standing since it was recorded no longer
            // counts.
            if (blockLastFrame.Shaking ||
                !blockLastFrame.Standing)
            {
                blockLastFrame = null;
            }
        }

        // Only real changes reach the setter: an active switch with no valid block turns off, and
        // an inactive one with a valid block turns on.
        if (IsSwitchActive())
        {
            if (blockLastFrame == null)
            {
                Activated = false;
            }
        }
        else if (blockLastFrame != null)
        {
            Activated = true;
        }

        m_blockCheckNextFrame = null;
    }

    protected void _updateActivations()
    {
        m_blockCheckNextFrame = (BtmBlockBase)m_level.GetActorAt(BtmLayer.eBtmLayerType.BLT_Physics, GlobalLiID, GlobalCoID, null);

        if (m_blockCheckNextFrame != null)
        {
            if (m_blockCheckNextFrame.Shaking ||
                !m_blockCheckNextFrame.Standing)
            {
                m_blockCheckNextFrame = null;
            }
        }
    }

    public override bool IsPlayerCanCollectThrough()
    {
        return true;
    }
    
    public override void OnMoveContinue(ActorBase _actor, int _dirx, int _diry)
    {
        if (ToggleActivation)
        {
            // Switch is handled by _updateActivations() in TacLateUpdate()
        }
    }

    public override void OnContact(ActorBase _actorContact, int _dirx, int _diry)
    {
        if (ToggleActivation)
        {
            // Switch is handled by _updateActivations() in TacLateUpdate()
        }
    }

    public override void OnContactEnd(ActorBase _actorContact)
    {
        if (ToggleActivation)
        {
            // Switch is handled by _updateActivations() in TacLateUpdate()
        }
    }

    /// <summary>
    /// Empty overrides with no base call, so no direction handling runs for this switch.
    /// </summary>
    protected override void _onActivatedDirChanged(int _dir)
    {
        
    }

    protected override void _onActivableDirChanged(int _dir)
    {
        
    }

    protected override void  _playActivationFeedback(bool _isActive)
    {
        // Nothing plays during Start, and only turning on has feedback; turning off is silent.
        if(IsStarting)
        {
            return;
        }
        if(_isActive)
        {
            Manager.feedback.play(FeedbackBank.block.switchGhostOn, getScreen(), position, this);
        }
    }

    void _initMesh()
    {
        _updateMesh();
        _editModePropagate();
    }

    protected override void OnDestroy()
    {
        // Refreshing neighbors here lets connected ghost switches rebuild their meshes when this
        // block is removed in the editor.
        _editModePropagate();

        base.OnDestroy();
    }

    int   getNeighborsMask()
    {
        int co = GlobalCoID;
        int li = GlobalLiID;
        int mask = 0;
        for (int j = -1; j <= 1; ++j)
        {
            int colIdx = co + j;

            // Negative column and line indices are skipped.
            if (colIdx < 0)
            {
                continue;
            }

            for (int i = -1; i <= 1; ++i)
            {
                int lineIdx = li + i;

                if (lineIdx < 0)
                {
                    continue;
                }

                ActorBase block = m_level.GetActorAt(m_layer, lineIdx, colIdx, null);

                // Only actors with the same ID and the same InvisibleVisual connect, so visible
                // and invisible ghost switches side by side draw as separate shapes.
                if (block == null ||
                    block.ID != ID) // IsSpecialBlock is not enough
                {
                    continue;
                }

                BtmBlockGhostSwitch blockObstacle = (BtmBlockGhostSwitch)block;

                if (blockObstacle.InvisibleVisual != InvisibleVisual)
                {
                    continue;
                }

                mask += meshMask[j + 1, i + 1];
            }
        }

        return mask;
    }

    protected void _updateMesh()
    {
        int co = GlobalCoID;
        int li = GlobalLiID;
        int mask = getNeighborsMask();

        // The palette turns the cell coordinates and mask into the mesh written to meshFilter.
        palette.computeOffsettedMesh(co, li, mask, meshFilter);
    }

    protected void _editModePropagate()
    {
        // Neighbors rebuild only in edit mode; during play each block builds its mesh once, in
        // Start.
        if (m_level == null ||
            !m_level.IsInEditMode())
        {
            return;
        }

        for (int j = -1; j <= 1; ++j)
        {
            for (int i = -1; i <= 1; ++i)
            {
                if (i != 0 ||
                    j != 0)
                {
                    ActorBase actor = m_level.GetActorAt(m_layer, GlobalLiID + i, GlobalCoID + j, null);

                    if (actor != null)
                    {
                        // Refreshes the blocks in the eight surrounding cells that share this ID
                        // or material; the centre cell is skipped.
                        if (actor.ID == ID ||
                            actor.Material == Material)
                        {
                            ((BtmBlockGhostSwitch)actor)._updateMesh();
                        }
                    }
                }
            }
        }
    }
}
