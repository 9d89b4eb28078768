/*
 * Models a pipe tile on the level grid whose open ends are held in a four-bit link mask. The bit
 * values 1, 2, 4 and 8 match the PipeN, PipeS, PipeW and PipeE flags and the direction ids 0 to 3.
 * Every editor property and edit-time helper writes that mask, and each real change runs
 * _onDirMaskChanged, which picks the animation and rotation and reloads the beam collider and
 * light placement stored in the database under the same mask. At Start and after each rewind load,
 * _setup refreshes the visuals, lets subclasses compute links, and decides whether the pipe may
 * fall. In the editor, pipes on border void cells are extended across screens, shaped by the
 * cursor's recent moves, and turned back into void blocks when removed; at runtime, contacts and
 * destruction ask the two linked entrances to recompute the chain.
 */
using System.Collections.Generic;
using UnityEngine;


public class BtmBlockPipe : BtmBlockBase
{
    /// <summary>
    /// U coordinate that _checkSubSpriteClamp writes into the sub-sprite's tLeft; the sprite is
    /// rebuilt only when its current value differs.
    /// </summary>
    private const float tLeft = 0.23f;    
    private const int PipeID = BtmBlockPalette.PipeID;
    /// <summary>
    /// Actor ID that OnContact treats as a pipe entrance, alongside PipeID; a contact with either
    /// ID is cast to BtmBlockPipe.
    /// </summary>
    private const int PipeEntranceID = 33;

    public tk2dAnimatedSprite AnimSprite;
    public tk2dAnimatedSprite LightSprite;
    public BtmBeamBoxCollider BeamBoxCollider;
    public BtmBeamBoxCollideDatabase BeamBoxColliderDatabase;

    /// <summary>
    /// The two entrances of the chain this pipe belongs to; SetEntrances sets them and rewind load
    /// start clears them, and the light plays "on" only while both are set.
    /// </summary>
    protected BtmBlockPipeEntrance m_entrance1 = null;
    protected BtmBlockPipeEntrance m_entrance2 = null;

    /// <summary>
    /// Starts true and is cleared by _setup for pipes that must stay put; it is never set back to
    /// true in this class, so a rewind re-run of _setup cannot make a held pipe fall again.
    /// </summary>
    protected bool m_bCanFall = true;

    [BtmEditorDataAttribute("Orientation", true, false, typeof(OrientationFilter))]
    public eOrientation Orientation
    {
        get
        {
            // Only the six two-bit masks map to an orientation; any other mask (0, one bit, three
            // or four bits) reads as Horizontal, so the editor can show Horizontal for a mask that
            // is not 4|8.
            switch (m_availableLinksMask)
            {
                case 4 | 8:
                    return eOrientation.Horizontal;
                case 1 | 2:
                    return eOrientation.Vertical;
                case 1 | 8:
                    return eOrientation.NorthEast;
                case 1 | 4:
                    return eOrientation.NorthWest;
                case 2 | 8:
                    return eOrientation.SouthEast;
                case 2 | 4:
                    return eOrientation.SouthWest;
            }
            return eOrientation.Horizontal;
        }
        set
        {
            // Goes through _setMask(int), so choosing the orientation already held changes nothing
            // and fires no refresh; an enum value outside the six leaves the mask as it is.
            switch (value)
            {
                case eOrientation.Horizontal:
                    _setMask(4 | 8);
                    break;
                case eOrientation.Vertical:
                    _setMask(1 | 2);
                    break;
                case eOrientation.NorthEast:
                    _setMask(1 | 8);
                    break;
                case eOrientation.NorthWest:
                    _setMask(1 | 4);
                    break;
                case eOrientation.SouthEast:
                    _setMask(2 | 8);
                    break;
                case eOrientation.SouthWest:
                    _setMask(2 | 4);
                    break;
            }
        }
    }

    /// <summary>
    /// Bit set of open ends, with values 1, 2, 4 and 8 for direction ids 0 to 3, tested as 1
    /// &lt;&lt; dir by CanConnectFromDir; the default 4|8 is the Horizontal shape.
    /// </summary>
    [SerializeField, HideInInspector] protected int m_availableLinksMask = 4 | 8;

    public override BtmBeamBoxCollider GetBeamCollider()
    {
        return BeamBoxCollider;
    }

    [BtmEditorData("PipeN", false, false)]
    public bool PipeN
    {
        get { return (m_availableLinksMask & 1) > 0; }
        // Passes the current flag so that the bit is touched, and the visuals refreshed, only when
        // the flag really flips.
        set { _setMask(value, 1, PipeN); }
    }

    [BtmEditorData("PipeS", false, false)]
    public bool PipeS
    {
        get { return (m_availableLinksMask & 2) > 0; }
        set { _setMask(value, 2, PipeS); }
    }

    [BtmEditorData("PipeW", false, false)]
    public bool PipeW
    {
        get { return (m_availableLinksMask & 4) > 0; }
        set { _setMask(value, 4, PipeW); }
    }

    [BtmEditorData("PipeE", false, false)]
    public bool PipeE
    {
        get { return (m_availableLinksMask & 8) > 0; }
        set { _setMask(value, 8, PipeE); }
    }

    [BtmEditorData("DirMask", false, true)]
    public int DirMask
    {
        get { return m_availableLinksMask; }
        // Replaces the whole mask; unlike the single flags, this can set any combination,
        // including three or four bits, which _onDirMaskChanged then leaves unrendered.
        set { _setMask(value); }
    }

    /// <summary>
    /// Changes one bit only when the requested flag differs from _refValue; e.g. mask 12 with PipeW
    /// set to false clears 4, giving 8, then refreshes.
    /// </summary>
    protected void _setMask(bool value, int _mask, bool _refValue)
    {
        if (value != _refValue)
        {
            if (value)
            {
                m_availableLinksMask |= _mask;
            }
            else
            {
                m_availableLinksMask &= ~_mask;
            }
            _onDirMaskChanged();            
        }
    }

    /// <summary>
    /// Whole-mask setter; an equal mask is a no-op, so no sprite replay or database reload happens.
    /// </summary>
    protected void _setMask(int _mask)
    {
        if (m_availableLinksMask != _mask)
        {
            m_availableLinksMask = _mask;
            _onDirMaskChanged();            
        }
    }

    [BtmEditorLiveTweakData("LightOffset")]
    public Vector2 LightOffset
    {
        get { return LightSprite.gameObject.transform.localPosition; }
        set
        {
            // Keeps the sprite's z so its depth ordering is unchanged; only x and y come from the
            // tweak.
            Vector3 lightLocalPosition = LightSprite.gameObject.transform.localPosition;
            lightLocalPosition.x = value.x;
            lightLocalPosition.y = value.y;
            LightSprite.gameObject.transform.localPosition = lightLocalPosition;
            // Each light or collider tweak is saved at once to the database entry for the current
            // mask, so every pipe with that mask reloads it in _rebuildBeamBoxCollider.
            WriteBeamColliderToDB = true;
        }
    }

    [BtmEditorLiveTweakData("LightAngle")]
    public float LightAngle
    {
        get { return LightSprite.gameObject.transform.localEulerAngles.z; }
        set
        {
            Vector3 lightLocalAngles = LightSprite.gameObject.transform.localEulerAngles;
            lightLocalAngles.z = value;
            LightSprite.gameObject.transform.localEulerAngles = lightLocalAngles;
            WriteBeamColliderToDB = true;
        }
    }

    [BtmEditorLiveTweakData("RayColliderCenter")]
    public Vector2 RayColliderCenter
    {
        get { return BeamBoxCollider.Center; }
        set
        {
            // Writes only on a change, so an unchanged value does not trigger a database save.
            if (BeamBoxCollider.Center != value)
            {
                BeamBoxCollider.Center = value;
                WriteBeamColliderToDB = true;
            }
        }
    }

    [BtmEditorLiveTweakData("RayColliderSize")]
    public Vector2 RayColliderSize
    {
        get { return BeamBoxCollider.Size; }
        set
        {
            if (BeamBoxCollider.Size != value)
            {
                BeamBoxCollider.Size = value;
                WriteBeamColliderToDB = true;
            }
        }
    }

    [BtmEditorLiveTweakData("RebuildBeamColliderFromDB")]
    public bool RebuildBeamCollider
    {
        // Always reads false, so the editor shows a button-like toggle: setting it to true reloads
        // the collider and light from the database for the current mask.
        get { return false; }
        set
        {
            if (value)
            {
                Debug.Log("Mask " + m_availableLinksMask);
                _rebuildBeamBoxCollider();
            }
        }
    }

    /// <summary>
    /// Reads the collider shape and the light offset and angle for the current mask from the
    /// database; _onDirMaskChanged calls this, so each rendered mask change reloads both.
    /// </summary>
    protected void _rebuildBeamBoxCollider()
    {
        BeamBoxColliderDatabase.TweakBeamCollider(m_availableLinksMask, ref BeamBoxCollider);
        BeamBoxColliderDatabase.TweakLightOffsetsAngle(m_availableLinksMask, LightSprite.transform);
    }

    [BtmEditorLiveTweakData("WriteBeamColliderToDB")]
    public bool WriteBeamColliderToDB
    {
        // Button-like: it reads false, and setting it to true stores the current collider and
        // light transform under the current mask, overwriting what other pipes with that mask
        // load.
        get { return false; }
        set
        {
            if (value)
            {
                Debug.Log("Mask " + m_availableLinksMask);
                BeamBoxColliderDatabase.WriteBeamColliderTweak(m_availableLinksMask, BeamBoxCollider);
                BeamBoxColliderDatabase.WriteLightOffsetsAngle(m_availableLinksMask, LightSprite.transform);
            }
        }
    }

    [BtmEditorLiveDebugViewData("LinkMask")]
    public string DbgLinkMask
    {
        get
        {
            // Lists the set bits in N, S, W, E order, each followed by a bar; e.g. mask 5 gives
            // "N|W|", 12 gives "W|E|", and 0 gives "none".
            string res = string.Empty;
            if(m_availableLinksMask == 0)
            {
                res = "none";
            }

            if ((m_availableLinksMask & 1) > 0)
            {
                res += "N|";
            }
            if ((m_availableLinksMask & 2) > 0)
            {
                res += "S|";
            }
            if ((m_availableLinksMask & 4) > 0)
            {
                res += "W|";
            }
            if ((m_availableLinksMask & 8) > 0)
            {
                res += "E|";
            }

            return res;
        }
    }

    public override void Start()
    {
        base.Start();
        // Registered before _setup and removed in OnDestroy, so the static rewind events do not
        // keep calling a destroyed pipe.
        registerRewindCallbacks();        
        _setup(true);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        unregisterRewindCallbacks();
    }

    void registerRewindCallbacks()
    {
        BtmRewind.onRewindLoadBegin += onRewindLoadBegin;
        BtmRewind.onRewindLoadEnd += onRewindLoadEnd;
    }

    void unregisterRewindCallbacks()
    {
        BtmRewind.onRewindLoadBegin -= onRewindLoadBegin;
        BtmRewind.onRewindLoadEnd -= onRewindLoadEnd;
    }

    /// <summary>
    /// Dropping both entrances at rewind start also switches the light off; onRewindLoadEnd then
    /// re-runs _setup.
    /// </summary>
    void onRewindLoadBegin()
    {
        SetEntrances(null, null);        
    }

    protected virtual void onRewindLoadEnd()
    {
        _setup(true);        
    }

    private void _setup(bool _bStart)
    {
        // Refreshes the visuals for the stored mask first; _computeLinkMask is empty here, and
        // subclasses may rewrite the mask.
        _onDirMaskChanged();
        _computeLinkMask(_bStart);
        // A zero mask is reset directly, without _onDirMaskChanged, so the visuals from the
        // earlier refresh stay until the next mask change.
        if (m_availableLinksMask == 0)
        {
            //force valid values for outmost pipe
            //pipe handling may have failed
            m_availableLinksMask = 4 | 8;
        }

        if (m_bCanFall && m_level != null)
        {
            // For a mask with values 1 and 2 (direction ids 0 and 1), the pipe becomes static if
            // it sits on border void, or if the cells one column to either side both hold
            // BtmBlockVoid actors; a void on one side only is not enough.
            if (CanConnectFromDir(0) && CanConnectFromDir(1))
            {
                // horizontal pipes
                if (BtmGridUtil.IsBorderVoidAt(m_level, GlobalLiID, GlobalCoID) == true)
                {
                    m_bCanFall = false;
                    _checkSubSpriteClamp();
                }
                else
                {
                    BtmBlockVoid actor = m_level.GetActorAt(m_layer, GlobalLiID, GlobalCoID-1) as BtmBlockVoid;
                    if (actor != null)
                    {
                        actor = m_level.GetActorAt(m_layer, GlobalLiID, GlobalCoID + 1) as BtmBlockVoid;
                        if (actor != null)
                        {
                            m_bCanFall = false;
                        }
                    }
                } 
            }
            else if (CanConnectFromDir(3) && CanConnectFromDir(2))
            {
                // vertical tube
                if (BtmGridUtil.IsBorderVoidAt(m_level, GlobalLiID, GlobalCoID) == true)
                {
                    // For a mask with values 8 and 4, only border void holds the pipe, and
                    // neighbouring voids are not checked; corner shapes keep m_bCanFall true.
                    m_bCanFall = false;
                    _checkSubSpriteClamp();
                }
            }
        }
    }
    
    void _checkSubSpriteClamp()
    {
        // Subclasses with another ID keep their sprite unchanged; AnimSprite is cast to the
        // sub-sprite type only for plain pipes.
        if(ID != PipeID)
        {
            return;
        }

        // Applies on the first column of a screen or on its last row; e.g. with FullScreenW 16,
        // column 32 gives 32 % 16 == 0 and qualifies, while column 33 does not.
        if (GlobalCoID % m_level.FullScreenW == 0 || GlobalLiID % m_level.FullScreenH == m_level.FullScreenH - 1)
        {
            tk2dAnimatedSubSpriteSimple subSprite = AnimSprite as tk2dAnimatedSubSpriteSimple;
            if (subSprite.tLeft != tLeft)
            {
                subSprite.tLeft = tLeft;
                subSprite.Build();
            }
        }
    }

    public override void RayCastCollider(float _fromx, float _fromy, int _dirx, int _diry, out float _x, out float _y)
    {
        // Beam ray casts hit the tweakable box collider, not the block's grid cell.
        BeamBoxCollider.RayCast(_fromx, _fromy, _dirx, _diry, out _x, out _y);
    }

    public override bool IsPlayerCollectable()
    {
        // Inside a group, the pipe cannot be collected while any open end meets a neighbouring
        // pipe whose facing end is also open; otherwise the base rule decides.
        if (Group != null)
        {            
            for (int dir = 0; dir < 4; ++dir)
            {
                if (CanConnectFromDir(dir) == true)
                {
                    int lociY = GlobalLiID + Neighbour[dir, 1];
                    int locx = GlobalCoID + Neighbour[dir, 0];
                    BtmBlockPipe a2 = m_level.GetActorAt(m_layer, lociY, locx) as BtmBlockPipe;
                    if (a2 != null && a2.CanConnectFromDir(m_OppositeNSWE[dir]) == true)
                    {
                        return false;
                    }
                }
            }            
        }


        return base.IsPlayerCollectable();
    }

    /// <summary>
    /// Default answers for subclasses: a plain pipe cannot be exited, and
    /// EvaluateDirectionnalChoice returns -1, meaning no directional choice.
    /// </summary>
    public virtual bool CanBeExited()
    {
        return false;
    }

    public virtual int EvaluateDirectionnalChoice(Arrows _arrows)
    {
        return -1;
    }
        
    void _editorCheckVoid()
    {
        // Only plain pipes are shaped automatically when placed on a border void cell.
        if (ID != PipeID)
        {
            return;
        }

        eDirection dir = BtmGridUtil.BorderVoidDirection(m_level, GlobalLiID, GlobalCoID, true);
        if (dir == eDirection.Unknown)
        {
            return;
        }

        // The void direction picks a straight shape along it, then _onLinkToOtherScreenChanged
        // extends the pipe across the void toward the neighbouring screen.
        switch (dir)
        {
            case eDirection.North:
            case eDirection.South:
                {
                    Orientation = eOrientation.Vertical;
                    _onLinkToOtherScreenChanged();
                    break;
                }
            case eDirection.West:
            case eDirection.East:
                {
                    Orientation = eOrientation.Horizontal;
                    _onLinkToOtherScreenChanged();
                    break;
                }
        }
    }

    protected virtual void _editorClean()
    {
        // Only pipes on border void are candidates for removal.
        if (BtmGridUtil.IsBorderVoidAt(m_level, GlobalLiID, GlobalCoID) == false)
        {
            return;
        }

        bool res = false;
        int lociY, locx;
        int dirx, diry;
        for (int dir = 0; dir < 4; ++dir)
        {
            if ((m_availableLinksMask & 1 << dir) > 0)
            {
                diry = Neighbour[dir, 1];
                dirx = Neighbour[dir, 0];
                lociY = GlobalLiID;
                locx = GlobalCoID;

                BtmBlockPipe a2 = null;

                // Walks outward while cells hold pipes; it succeeds on a pipe that faces back and
                // lies outside border void, meaning the void run reaches a real pipe. A pipe that
                // does not face back does not stop the walk.
                do
                {
                    lociY += diry;
                    locx += dirx;
                    a2 = m_level.GetActorAt(m_layer, lociY, locx) as BtmBlockPipe;
                    if (a2 != null && a2.CanConnectFromDir(OppositeDirId(dir)))
                    {
                        if (!BtmGridUtil.IsBorderVoidAt(m_level, lociY, locx))
                        {
                            res = true;
                        }
                    }
                } while (!res && a2 != null);
                if (res)
                {
                    break;
                }
            }
        }

        if (res)
        {
            return;
        }
        else
        {
            // The position is copied before DestroyEditor so that the replacement void goes into
            // the same cell.
            float _x = x;
            float _y = y;
            DestroyEditor();
            BtmFactory.CreateActor(BtmBlockPalette.VoidID, _x, _y, m_level, m_layer, true, false);
        }
    }
    
    protected virtual void _onLinkToOtherScreenChanged()
    {
        // Runs only while editing and not during level loading, so loaded levels keep their saved
        // pipes.
        if (m_level == null || m_level.IsInEditMode() == false || m_level.Loading == true)
        {
            return;
        }

        if (BtmGridUtil.IsBorderVoidAt(this) == false)
        {
            return;
        }

        // The pre and post hooks bracket the whole batch of created pipes.
        if (BtmMain.onPreLinkPipe != null)
        {
            BtmMain.onPreLinkPipe();
        }

        //test link with pipes
        for (int dir = 0; dir < 4; ++dir)
        {
            if (!CanConnectFromDir(dir))
            {
                continue;
            }

            int lociY = GlobalLiID + Neighbour[dir, 1];
            int locx = GlobalCoID + Neighbour[dir, 0];

            if (BtmGridUtil.IsBorderVoidAt(m_level, lociY, locx) == false)
            {
                continue;
            }

            int dirx = Neighbour[dir, 0];
            int diry = Neighbour[dir, 1];

            // Ids of the step and of its reverse; each created pipe gets both bits, which makes a
            // straight run along dir.
            int neighbourMask = DirIdFromDirxDiry(dirx, diry);
            int oppositeNeighbourMask = OppositeDirId(neighbourMask);

            int currentLociY = lociY;
            int currentLocx = locx;
            // Fills successive border void cells, replacing any actor in the way, until it leaves
            // the level's screens or reaches a non-void cell; each created pipe gets its mask
            // through _initMask, so it is refreshed even when the mask is equal.
            while (true)
            {
                BtmLevelScreen screen = m_level.GetScreenAtSafe(currentLociY, currentLocx);
                if (screen == null)
                {
                    break;
                }

                if (BtmGridUtil.IsBorderVoidAt(m_level, currentLociY, currentLocx) == false)
                {
                    break;
                }

                ActorBase other = m_level.GetActorAt(m_layer, currentLociY, currentLocx);
                if (other != null)
                {
                    other.DestroyEditor();
                }

                float x, y;
                BtmGridUtil.SnapToGrid(currentLociY, currentLocx, out x, out y);

                BtmBlockPipe pipe = BtmFactory.CreateActor(PipeID, x, y, m_level, m_layer, true, false) as BtmBlockPipe;

                currentLociY += diry;
                currentLocx += dirx;

                pipe._initMask((1 << oppositeNeighbourMask) | (1 << neighbourMask));
            }
        }

        if (BtmMain.onPostLinkPipe != null)
        {
            BtmMain.onPostLinkPipe();
        }
    }

    /// <summary>
    /// Counts the set bits among the four direction bits; e.g. 13 (1|4|8) gives 3.
    /// </summary>
    protected int _numBitInMask()
    {
        int num = 0;
        for (int dir = 0; dir < 4; ++dir)
        {
            if ((m_availableLinksMask & 1 << dir) > 0)
            {
                num++;
            }
        }
        return num;
    }

    protected virtual void _onDirMaskChanged()
    {
        // Masks 0, 1 and 2 are skipped, and so are masks with three or four bits, so T and cross
        // shapes keep their previous animation and collider.
        if (m_availableLinksMask >= 3)
        {
            if (_numBitInMask() > 2)
            {
                return;
            }

            // The animation is looked up by the mask value itself.
            AnimSprite.Play(AnimLinkDictionnary[m_availableLinksMask]);            
            if (m_availableLinksMask == (1 | 2)) //vertical flips textures
            {
               VisualBase.eulerAngles = new Vector3(0f, 0f, -90f);
            }
            else
            {
                // Every other shape resets the rotation, so a pipe changed from vertical is no
                // longer rotated.
                VisualBase.eulerAngles = Vector3.zero;
            }

            _rebuildBeamBoxCollider();
        }
    }

    /// <summary>
    /// Hook for subclasses; _setup passes true at Start and after a rewind, and the entrance
    /// recompute passes false.
    /// </summary>
    protected virtual void _computeLinkMask(bool _bStart=false)
    {
        
    }

    public bool CanConnectWith(BtmBlockPipe _other)
    {
        // Takes the direction id from this pipe to _other from the column and row differences; the
        // facing end here and the opposite end there must both be open.
        int dirx = _other.GlobalCoID - GlobalCoID;
        int diry = _other.GlobalLiID - GlobalLiID;
        int dirid = DirIdFromDirxDiry(dirx, diry);

        return CanConnectFromDir(dirid) && _other.CanConnectFromDir( OppositeDirId(dirid) );
    }

    /// <summary>
    /// Virtual so that subclasses can change connectivity; here it tests bit 1 &lt;&lt; _dir, e.g.
    /// dir 2 tests 4.
    /// </summary>
    public virtual bool CanConnectFromDir(int _dir)
    {
        return (m_availableLinksMask & 1 << _dir) > 0;
    }

    public override void OnContact(ActorBase _actorContact, int _dirx, int _diry)
    {
        base.OnContact(_actorContact, _dirx, _diry);

        if (_actorContact.ID == PipeID || _actorContact.ID == PipeEntranceID)
        {
            // dirid points from the contact toward this pipe, so this pipe needs the opposite end
            // open and the other pipe needs the dirid end open.
            int dirx = GlobalCoID - _actorContact.GlobalCoID;
            int diry = GlobalLiID - _actorContact.GlobalLiID;
            // The cast is direct, so an actor with one of these IDs must be a BtmBlockPipe.
            BtmBlockPipe otherPipe = (BtmBlockPipe)_actorContact;
            int dirid = DirIdFromDirxDiry(dirx, diry);
            int oppositeDirId = OppositeDirId(dirid);
            if (CanConnectFromDir(oppositeDirId) && otherPipe.CanConnectFromDir(dirid))
            {
                // A contact between two pipes whose ends meet asks both entrances to recompute the
                // chain.
                _recomputeLinkFromEntrance();
            }
        }
    }

    public override void OnElementContact(ActorBase _sourceOrNil, eElement _element, int _dirx, int _diry)
    {
        base.OnElementContact(_sourceOrNil, _element, _dirx, _diry);

        // Once the base handling has marked this block as destroying, the entrances recompute so
        // that the chain no longer counts on it.
        if (State == eBlockState.BS_Destroying)
        {
            _recomputeLinkFromEntrance();            
        }
    }

    protected override bool ConsideredAsStaticOverride()
    {
        // Pipes held in place by _setup count as static and never fall.
        return !m_bCanFall;
    }

    protected override bool CanBeDestroyedByTNTOverride()
    {
        // Blocks that take part in pipe handling cannot be destroyed by TNT.
        return !m_level.BlockManager.IsInvolvedInPipeHandling(this);
    }

    protected override bool CanFallOverride()
    {
        return m_bCanFall;
    }

    protected override bool _canSameMaterialStickInDir(BtmBlockBase _other, int _dirId)
    {
        // Same-material sticking needs the base rule plus a pipe neighbour whose end meets an open
        // end here; any other neighbour, pipe or not, is refused.
        if (base._canSameMaterialStickInDir(_other, _dirId) == false)
        {
            return false;
        }
        
        BtmBlockPipe pipeotherside = _other as BtmBlockPipe;
        if (pipeotherside != null)
        {
            int dirBetweenObject = ActorBase.DirIdFromDirxDiry(_other.GlobalCoID - GlobalCoID, _other.GlobalLiID - GlobalLiID);
            int opposite = ActorBase.OppositeDirId(dirBetweenObject);
            if (CanConnectFromDir(dirBetweenObject) && pipeotherside.CanConnectFromDir(opposite))
            {
                return true;
            }
        }
        return false;
    }

    public override void OnEditiorInstanciated()
    {
        base.OnEditiorInstanciated();
        _editorCheckVoid();
    }

    /***
     * other pipe may be a void link and may not exist at this point
     * look up at x2 order computation
     */
    public override void OnEditorInstanciateDir(BtmEditorCursor _cursor)
    {
        // Cursor shaping is skipped for border void pipes, which _editorCheckVoid shapes instead.
        if (BtmGridUtil.IsBorderVoidAt(this))
        {
            return;
        }

        int num = _cursor.MoveHistoryCount;
        int dirx = 0;
        int diry = 0;

        // Move history index 0 is the step into this cell, since the previous cell is read one
        // step against it. With two moves the previous pipe becomes a corner: e.g. moving along A
        // and then along B, it gets the B end toward this pipe plus the end facing back along A.
        if(num > 1)
        {
            _cursor.GetMoveHistory(0, out dirx, out diry);
            int dir = DirIdFromDirxDiry(dirx, diry);

            _cursor.GetMoveHistory(1, out dirx, out diry);
            int dirNeighbour = OppositeDirId(DirIdFromDirxDiry(dirx, diry));
            int opposite = OppositeDirId(dir);            
            _initMask((1 << dir) | (1 << opposite));

            BtmBlockPipe a2 = m_level.GetActorAt(m_layer, GlobalLiID + Neighbour[opposite, 1], GlobalCoID + Neighbour[opposite, 0]) as BtmBlockPipe;
            if (a2 != null)
            {
                a2._initMask( (1 << dir) | (1 << dirNeighbour) );
            }
        }
        else if(num > 0)
        {
            // With a single move, both pipes become straight along the move direction.
            _cursor.GetMoveHistory(0, out dirx, out diry);
            int dir = DirIdFromDirxDiry(dirx, diry);
            int opposite = OppositeDirId(dir);
            _initMask((1 << dir) | (1 << opposite));

            BtmBlockPipe a2 = m_level.GetActorAt(m_layer, GlobalLiID + Neighbour[opposite, 1], GlobalCoID + Neighbour[opposite, 0]) as BtmBlockPipe;
            if (a2 != null)
            {
                a2._initMask((1 << dir) | (1 << opposite));
            }
        }
    }

    public override void OnEditiorDestroyed()
    {
        base.OnEditiorDestroyed();

        //try link concerned block ( _pipe dir: void_to_pipe_destination )
        if (BtmGridUtil.IsBorderVoidAt(this))
        {
            // On border void, this pipe and each void-side run of pipes beyond its open ends are
            // turned back into void blocks.
            List<BtmBlockPipe> listpipe = new List<BtmBlockPipe>();
            listpipe.Add(this);

            int lociY, locx, diry, dirx;
            int dstActorID = BtmBlockPalette.VoidID;

            for (int dirpipe = 0; dirpipe < 4; ++dirpipe)
            {
                if (CanConnectFromDir(dirpipe))
                {
                    dirx = Neighbour[dirpipe, 0];
                    diry = Neighbour[dirpipe, 1];

                    lociY = diry + GlobalLiID;
                    locx = dirx + GlobalCoID;

                    // The walk starts at the neighbour and continues while cells hold pipes on
                    // border void; the first cell that is not a pipe, or not on border void, ends
                    // it.
                    if (BtmGridUtil.IsBorderVoidAt(m_level, lociY, locx))
                    {
                        BtmBlockPipe a2 = null;
                        do
                        {
                            a2 = m_level.GetActorAt(m_layer, lociY, locx) as BtmBlockPipe;
                            if (a2 != null)
                            {
                                if (BtmGridUtil.IsBorderVoidAt(m_level, lociY, locx))
                                {
                                    listpipe.Add(a2);
                                }
                                else
                                {
                                    a2 = null;
                                }
                            }
                            lociY += diry;
                            locx += dirx;
                        } while (a2 != null);
                    }

                    if (listpipe.Count > 0)
                    {
                        foreach (BtmBlockPipe p in listpipe)
                        {
                            float lx = p.x;
                            float ly = p.y;

                            // This pipe is already being destroyed, so it is only unregistered
                            // before a void block takes its place.
                            if (p != this)
                            {
                                p.DestroyEditor();
                            }
                            else
                            {
                                Unregister();
                            }

                            BtmFactory.CreateActor(dstActorID, lx, ly, m_level, m_layer, true, false);
                        }
                    }

                    // After Clear this pipe is not added again, so it is replaced only in the pass
                    // for the first open direction.
                    listpipe.Clear();
                }
            }
        }
    }

    /// <summary>
    /// Unlike _setMask, this always runs the refresh, even for an equal mask.
    /// </summary>
    protected void _initMask(int value)
    {
        m_availableLinksMask = value;
        _onDirMaskChanged();
    }

    protected void _recomputeLinkFromEntrance()
    {
        // Snapshot taken so that the second call still goes to the entrance held on entry, even if
        // the first recompute reassigns the fields.
        BtmBlockPipeEntrance entrance1 = m_entrance1;
        BtmBlockPipeEntrance entrance2 = m_entrance2;

        if (entrance1 != null)
        {
            entrance1._computeLinkMask(false);
        }

        if (entrance2 != null)
        {
            entrance2._computeLinkMask(false);
        }
    }

    public virtual void SetEntrances(BtmBlockPipeEntrance _e1, BtmBlockPipeEntrance _e2)
    {
        m_entrance1 = _e1;
        m_entrance2 = _e2;
        // The light is on only when both entrances are known.
        if (_e1 != null && _e2 != null)
        {
            LightSprite.Play("on");
        }
        else
        {
            LightSprite.Play("off");
        }
    }

    public BtmBlockPipeEntrance GetEntranceInScreen(BtmLevelScreen _screen)
    {
        // Entrance 1 wins if both entrances are in the same screen; the result is null when
        // neither is in it or both are unset.
        if (_isEntranceInScreen(m_entrance1, _screen))
        {
            return m_entrance1;
        }
        if (_isEntranceInScreen(m_entrance2, _screen))
        {
            return m_entrance2;
        }

        return null;
    }

    bool _isEntranceInScreen(BtmBlockPipeEntrance _entrance, BtmLevelScreen _screen)
    {
        if (_entrance != null && _entrance.getScreen() == _screen)
        {
            return true;
        }
        return false;
    }

    public enum eOrientation
    {
        Horizontal,
        Vertical,
        NorthEast,
        NorthWest,
        SouthEast,
        SouthWest
    };

    public class OrientationFilter : AttributeFilter
    {
        /// <summary>
        /// Shows the Orientation editor field only for actors with PipeID; the cast requires obj to
        /// be an ActorBase.
        /// </summary>
        public override bool Display(object obj)
        {
            ActorBase block = (ActorBase)obj;
            return block.ID == PipeID;
        }
    }
}
