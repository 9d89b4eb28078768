
/*
 * Draws one straight segment of a laser beam on the level grid, and chains further segments when
 * the beam hits a mirror that reflects it. Each LaserTrail owns a WindTrail for its visuals. The
 * root segment starts at the owner block, and each child, created lazily by _checkChildCreated,
 * starts at the mirror that reflected its parent. Every frame, Expands on the root casts along the
 * direction to the first actor the filter does not skip, sizes the trail to that actor or to a
 * screen bound, and animates glow and UV scroll. It then recurses into the child only when the
 * child's NeedExpands allows. Contact begin, continue and end events for hit actors go through
 * _setReachedActor and _checkOnContectBeginTriggered, and are not sent in editor preview.
 */
using UnityEngine;

public class LaserTrail
{
    /// <summary>
    /// Compared against actor IDs to decide whether a reached actor is a mirror that may spawn a
    /// child segment.
    /// </summary>
    protected const int BlockMirrorID = 8;

    /// <summary>
    /// The emitting block. Children are built with the same owner, so every contact event in the
    /// chain names it as the source.
    /// </summary>
    protected OrientedBlockWithSwitchElectricBase m_owner;

    protected BeamImpact m_endImpact;

    protected BeamImpact m_crossImpact;

    protected BeamImpact m_startImpact;

    /// <summary>
    /// Null for the root. Only the root shows the start impact and resets the starting depth each
    /// frame.
    /// </summary>
    protected LaserTrail m_parent;

    /// <summary>
    /// Next segment after a reflection. The chain is a singly linked list walked by the recursive
    /// helpers, GetBeamCount and EvaluateDistance.
    /// </summary>
    protected LaserTrail m_child;

    /// <summary>
    /// Cell the segment starts from: the owner for the root, or the reflecting mirror once a child
    /// is attached.
    /// </summary>
    protected BtmBlockBase m_blockStart;

    protected Color m_color;

    protected Material m_material;

    protected float m_width;

    protected float m_uvScale = 1f;

    protected float m_glowSpeed = 20f;

    protected float m_glowAmplitude = 0.2f;

    protected WindTrail m_trail;

    protected float m_uvScrollSpeed;

    protected float m_uvOffset;

    protected ActorBase m_reachedActor;

    /// <summary>
    /// Makes OnElementContact fire at most once per reached actor. It is reset whenever the reached
    /// actor changes.
    /// </summary>
    protected bool m_reachActorOnContactEventDone;

    protected bool m_bActive;

    /// <summary>
    /// Unit grid step of the beam, such as (1,0). m_direction is derived from this pair in Attach.
    /// </summary>
    protected int m_dirx;

    protected int m_diry;

    protected eDirection m_direction;

    protected float m_glowTime;

    /// <summary>
    /// Set by _filterReachedActor during a cast when void water is skipped. It is cleared before
    /// each cast and then passed to CheckVoidOffset.
    /// </summary>
    private bool goThroughWater;

    public eDirection AttachDirection
    {
        get
        {
            return this.m_direction;
        }
    }

    public WindTrail Trail
    {
        get
        {
            return this.m_trail;
        }
    }

    public bool EditorPreview
    {
        get;
        set;
    }

    public bool Active
    {
        get
        {
            return this.m_bActive;
        }
        set
        {
            if (this.m_bActive != value)
            {
                this.m_bActive = value;
                if (this.m_bActive)
                {
                    // Turning on clears any previous contact and starts the glow sine at a random
                    // phase between 0 and 2π.
                    this._setReachedActor(null);
                    this.m_glowTime = Random.value * 2f * Mathf.PI;
                    this.m_trail.SetScaleWidthTarget(1f, BtmMain.Instance.GameplayTable.LaserScaleSpeedAppearing, this.EditorPreview);
                    this.m_trail.Show();
                }
                else
                {
                    // The width shrinks toward zero at the disappearing speed. The trail is hidden
                    // here only if that target is already reached; otherwise AutoHide, polled in
                    // NeedExpands, hides it later.
                    this.m_trail.SetScaleWidthTarget(0f, BtmMain.Instance.GameplayTable.LaserScaleSpeedDisappearing, this.EditorPreview);
                    this._setReachedActor(null);
                    if (this.m_trail.ScaleWitdhTargetReached())
                    {
                        this.m_trail.Hide();
                    }
                    // Deactivation cascades down the whole chain of reflected segments.
                    if (this.m_child != null)
                    {
                        this.m_child.Active = false;
                    }
                }
            }
        }
    }

    public ActorBase ReachedActor
    {
        get
        {
            return this.m_reachedActor;
        }
    }

    /// <summary>
    /// A new segment starts hidden at zero width, anchored at the owner until Attach moves it.
    /// </summary>
    public LaserTrail(OrientedBlockWithSwitchElectricBase _owner, Color _color, float _width)
    {
        this.m_owner = _owner;
        this.m_blockStart = _owner;
        this.m_color = _color;
        this.m_width = _width;
        this.m_trail = new WindTrail(_owner, _width, _color, null, true);
        this.m_trail.SetScaleWidthTarget(0f, 0f, true);
        this.m_trail.Hide();
        this.m_uvScrollSpeed = BtmMain.Instance.GameplayTable.LaserScrollSpeed;
        this._hideChildRecurse(false);
    }

    /// <summary>
    /// The cross impact is used where the beam ends on a reflecting mirror, the end impact at any
    /// other stop, and the start impact only on the root.
    /// </summary>
    public void SetImpact(BeamImpact _cross, BeamImpact _end, BeamImpact _start)
    {
        this.m_crossImpact = _cross;
        this.m_endImpact = _end;
        this.m_startImpact = _start;
    }

    /// <summary>
    /// Re-anchors the segment at a block and direction. The zero-length Join collapses the trail
    /// onto the start cell until the next expand sizes it.
    /// </summary>
    public void Attach(BtmBlockBase _actor, int _dirx, int _diry)
    {
        this.m_blockStart = _actor;
        this.m_dirx = _dirx;
        this.m_diry = _diry;
        this.m_direction = (eDirection)ActorBase.DirIdFromDirxDiry(this.m_dirx, this.m_diry);
        this.m_trail.Join(this.m_blockStart.x, this.m_blockStart.y, this.m_blockStart.x, this.m_blockStart.y, 0f, false, null, null);
    }

    /// <summary>
    /// Color propagates down the chain, while material is handed to a child only when it is
    /// created.
    /// </summary>
    public void SetColor(Color _color)
    {
        this.m_color = _color;
        this.m_trail.SetColor(_color);
        if (this.m_child != null)
        {
            this.m_child.SetColor(_color);
        }
    }

    public void SetMaterial(Material _laserMaterial)
    {
        this.m_material = _laserMaterial;
        this.m_trail.SetMaterial(_laserMaterial);
    }

    public void SetUvScale(float _uvScale)
    {
        this.m_uvScale = _uvScale;
        this.m_trail.SetUVscale(_uvScale);
        if (this.m_child != null)
        {
            this.m_child.SetUvScale(_uvScale);
        }
    }

    /// <summary>
    /// Passed to GetFirstActorInDirection as the filter. Returning true drops the actor from the
    /// cast, so void water, glass, fence, portals and Psychobot never become the reached actor.
    /// Psychobot still receives a laser contact directly here.
    /// </summary>
    protected bool _filterReachedActor(ActorBase _actor)
    {
        if (_actor.Material == eMaterial.VoidWater)
        {
            this.goThroughWater = true;
            return true;
        }
        if (_actor.Material == eMaterial.Glass || _actor.Material == eMaterial.Fence)
        {
            return true;
        }
        if (_actor.ID == (int)BtmBlockPalette.PaletteSlot.Portal)
        {
            return true;
        }
        if (_actor.ID == (int)BtmBlockPalette.PaletteSlot.Psychobot)
        {
            _actor.OnElementContact(this.m_blockStart ?? this.m_owner, eElement.LaserBeam, this.m_dirx, this.m_diry);
            return true;
        }
        return false;
    }

    public bool NeedExpands
    {
        get
        {
            // While the trail is shown, AutoHide reports whether it has finished disappearing. A
            // fully hidden root also clears its contact and force-hides every child.
            if (this.m_trail != null && this.m_trail.Visible)
            {
                bool bHidden = this.m_trail.AutoHide();
                if (this.m_parent == null && bHidden)
                {
                    this._setReachedActor(null);
                    this._hideChildRecurse(true);
                }
                return !bHidden;
            }
            // Only a hidden child gets here. It reappears when active and its start mirror is
            // standing and not shaking; an inactive hidden child drops its reached actor.
            if (this.m_parent != null)
            {
                if (this.m_trail.Visible)
                {
                    if (!this.m_blockStart.Standing || this.m_blockStart.Shaking)
                    {
                        this.m_trail.Hide();
                        this._hideChildRecurse(false);
                        return false;
                    }
                }
                else
                {
                    if (this.Active)
                    {
                        if (this.m_blockStart.Standing && !this.m_blockStart.Shaking)
                        {
                            this.m_trail.Show();
                            return true;
                        }
                    }
                    else
                    {
                        this._setReachedActor(null);
                    }
                }
            }
            return false;
        }
    }

    public void Expands(bool _bEditorUpdate = false)
    {
        if (this.m_trail != null)
        {
            // A start block with no Level has left the level, so contact is cleared and the whole
            // chain is hidden immediately.
            if (this.m_blockStart.Level != null)
            {
                this._expandSelf(_bEditorUpdate);
            }
            else
            {
                this._setReachedActor(null);
                this._hideChildRecurse(true);
                this.m_trail.Hide();
            }
        }
        if (this.m_child != null && this.m_child.NeedExpands)
        {
            this.m_child.Expands(false);
        }
    }

    /// <summary>
    /// Tests each visible segment down the chain against the block's collider. The first overlap
    /// sends a laser contact with that segment's direction and returns true, and the walk stops at
    /// the first hidden segment.
    /// </summary>
    public bool CanTriggerMaterialChange(BtmBlockBase _block)
    {
        if (this.m_trail.Visible)
        {
            if (_block.m_collider.OverlapRay(this.m_trail.StartX, this.m_trail.StartY, this.m_trail.EndX, this.m_trail.EndY))
            {
                _block.OnElementContact(this.m_owner, eElement.LaserBeam, this.m_dirx, this.m_diry);
                return true;
            }
            if (this.m_child != null)
            {
                return this.m_child.CanTriggerMaterialChange(_block);
            }
        }
        return false;
    }

    private void _expandSelf(bool _bEditorUpdate = false)
    {
        if (this.m_trail.Visible)
        {
            this.goThroughWater = false;
            // Casts from the start cell along the direction, skipping filtered actors. The start
            // block is passed in as well.
            ActorBase firstActorInDirection = this.m_owner.Level.GetFirstActorInDirection(this.m_blockStart.GlobalLiID, this.m_blockStart.GlobalCoID, this.m_dirx, this.m_diry, null, 0, new BtmLevel.IsActorFilteredDelegate(this._filterReachedActor), true, false, this.m_blockStart);
            this.m_glowTime += Time.deltaTime * this.m_glowSpeed;
            // Sin maps to 0..1, which is scaled by the amplitude. With amplitude 0.2, alpha pulses
            // between 0.8 and 1.
            this.m_color.a = 1f - (Mathf.Sin(this.m_glowTime) * 0.5f + 0.5f) * this.m_glowAmplitude;
            this.m_trail.SetColor(this.m_color);
            this.m_uvOffset += Time.deltaTime * this.m_uvScrollSpeed;
            this.m_trail.SetUVoffset(this.m_uvOffset);
            float endx;
            float endy;
            BeamImpact startImpact = (this.m_parent == null) ? this.m_startImpact : null;
            BeamImpact endImpact = this.m_endImpact;
            this.m_trail.CheckVoidOffset(this.goThroughWater);
            this.m_trail.SetCustomEndingDepth(0f);
            if (this.m_parent == null)
            {
                this.m_trail.SetCustomStartingDepth(0f);
            }
            if (firstActorInDirection != null)
            {
                float cx;
                float cy;
                // A mirror that can reflect from this direction stops the beam at the mirror's
                // center with the cross impact. Depths are set relative to the mirror's sprite.
                if (firstActorInDirection.Material == eMaterial.Mirror && ((BtmBlockLaserMirror)firstActorInDirection).CanReflect(this.m_dirx, this.m_diry, false))
                {
                    if (this.m_parent == null)
                    {
                        float z = this.m_owner.VisualBase.position.z;
                        // For negative x or positive y directions the root starts 0.02 below the
                        // owner's z; otherwise it starts 0.04 above the mirror's z.
                        if (this.m_dirx < 0 || this.m_diry > 0)
                        {
                            this.m_trail.SetCustomStartingDepth(z - 0.02f);
                        }
                        else
                        {
                            this.m_trail.SetCustomStartingDepth(firstActorInDirection.VisualBase.position.z + 0.04f);
                        }
                    }
                    cx = firstActorInDirection.x;
                    cy = firstActorInDirection.y;
                    endImpact = this.m_crossImpact;
                    this.m_trail.AddEndOffset(true);
                    this.m_trail.SetCustomEndingDepth(firstActorInDirection.VisualBase.position.z - 0.01f);
                    // In editor updates the child is re-aimed from the mirror's reflection right
                    // away, without waiting for the reached actor to change.
                    if (_bEditorUpdate && this.m_child != null)
                    {
                        int outDirx = 0;
                        int outDiry = 0;
                        ((BtmBlockLaserMirror)firstActorInDirection).Reflect(this.m_dirx, this.m_diry, ref outDirx, ref outDiry, true);
                        this.m_child.CheckEditorOrientation(outDirx, outDiry);
                    }
                }
                else
                {
                    // Any other actor stops the beam where a ray from the start cell meets its
                    // collider.
                    firstActorInDirection.RayCastCollider(this.m_blockStart.x, this.m_blockStart.y, this.m_dirx, this.m_diry, out cx, out cy);
                    this.m_trail.AddEndOffset(false);
                }
                // Only the distance along the beam axis survives. Start (2,5), direction (1,0),
                // hit (6,5.3) gives cx 4 and cy 0.3, so the end is (6,5).
                cx = Mathf.Abs(this.m_blockStart.x - cx);
                cy = Mathf.Abs(this.m_blockStart.y - cy);
                endx = this.m_blockStart.x + (float)this.m_dirx * cx;
                endy = this.m_blockStart.y + (float)this.m_diry * cy;
            }
            else
            {
                BtmLevelScreen lastScreenInDirection = this.m_owner.Level.GetLastScreenInDirection(this.m_blockStart.GlobalLiID, this.m_blockStart.GlobalCoID, this.m_dirx, this.m_diry);
                float bound;
                float dx;
                float dy;
                if (lastScreenInDirection != null)
                {
                    // With nothing hit, the beam runs to the far bound of the last screen in that
                    // direction. Abs of the direction zeroes the perpendicular axis: start x 3,
                    // bound 20, direction (1,0) gives dx 17 and dy 0.
                    bound = lastScreenInDirection.GetBoundInDirID(ActorBase.DirIdFromDirxDiry(this.m_dirx, this.m_diry));
                    dx = (bound - this.m_blockStart.x) * Mathf.Abs((float)this.m_dirx);
                    dy = (bound - this.m_blockStart.y) * Mathf.Abs((float)this.m_diry);
                    endx = this.m_blockStart.x + dx;
                    endy = this.m_blockStart.y + dy;
                }
                else
                {
                    // Without any screen in that direction, the beam extends one full level screen
                    // width or height.
                    endx = this.m_blockStart.x + (float)this.m_dirx * 1f * (float)this.m_owner.Level.FullScreenW;
                    endy = this.m_blockStart.y + (float)this.m_diry * 1f * (float)this.m_owner.Level.FullScreenH;
                }
            }
            this.m_trail.Join(this.m_blockStart.x, this.m_blockStart.y, endx, endy, 0f, false, endImpact, startImpact);
            // Re-evaluates when the hit actor changed, or when the same mirror's reflect state no
            // longer matches the child's visibility.
            if (this.m_reachedActor != firstActorInDirection || this._reachedActorNeedReflect(firstActorInDirection))
            {
                this._setReachedActor(firstActorInDirection);
                if (!(this.m_reachedActor != null))
                {
                    // With nothing reached, no reflected segment can exist, so the chain is
                    // hidden.
                    this._hideChildRecurse(false);
                }
                else
                {
                    if (this.m_reachedActor.ID == BlockMirrorID)
                    {
                        BtmBlockLaserMirror reachedActor = (BtmBlockLaserMirror)this.m_reachedActor;
                        int outDirx = 0;
                        int outDiry = 0;
                        // On reflection the child is created or reused and its stale descendants
                        // are hidden. It is then re-attached at the mirror with the outgoing
                        // direction, placed 0.01 below the mirror's depth, and activated.
                        if (reachedActor.Reflect(this.m_dirx, this.m_diry, ref outDirx, ref outDiry, false))
                        {
                            this._checkChildCreated();
                            this._hideChildRecurse(false);
                            this.m_child.Attach(reachedActor, outDirx, outDiry);
                            this.m_child.Trail.AddStartOffset(true);
                            this.m_child.Trail.SetCustomStartingDepth(reachedActor.VisualBase.position.z - 0.01f);
                            this.m_child.Active = true;
                        }
                        else
                        {
                            this._hideChildRecurse(false);
                        }
                    }
                    else
                    {
                        this._hideChildRecurse(false);
                    }
                }
            }
            // Rechecked on every expand, because a reached actor may not overlap the ray yet when
            // it is first found.
            this._checkOnContectBeginTriggered();
        }
    }

    /// <summary>
    /// Ignores a zero direction and an unchanged one, so Attach only runs on a real turn.
    /// </summary>
    private void CheckEditorOrientation(int _dirx, int _diry)
    {
        if (this.m_blockStart == null)
        {
            return;
        }
        if (_dirx == 0 && _diry == 0)
        {
            return;
        }
        if (this.m_dirx != _dirx || this.m_diry != _diry)
        {
            this.Attach(this.m_blockStart, _dirx, _diry);
        }
    }

    /// <summary>
    /// True when the mirror's ability to reflect disagrees with the child: it can reflect but no
    /// child is visible, or a child is visible but it cannot reflect.
    /// </summary>
    protected bool _reachedActorNeedReflect(ActorBase _actor)
    {
        if (_actor != null && _actor.ID == BlockMirrorID)
        {
            BtmBlockLaserMirror btmBlockLaserMirror = (BtmBlockLaserMirror)_actor;
            bool bCanReflect = btmBlockLaserMirror.CanReflect(this.m_dirx, this.m_diry, false);
            if (this.m_child == null || !this.m_child.Trail.Visible)
            {
                if (bCanReflect)
                {
                    return true;
                }
            }
            if (this.m_child != null && this.m_child.Trail.Visible && !bCanReflect)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A non-null actor is ignored while inactive. On a change, the previous actor gets a contact
    /// end and the once-only begin flag is reset. Every call with a non-null actor also sends a
    /// contact-continue.
    /// </summary>
    protected void _setReachedActor(ActorBase reachedActor)
    {
        if (reachedActor != null && !this.Active)
        {
            return;
        }
        if (this.m_reachedActor != reachedActor)
        {
            if (this.m_reachedActor != null && !this.EditorPreview)
            {
                this.m_reachedActor.OnElementContactEnd(this.m_owner, eElement.LaserBeam);
                Manager.feedback.helperPlayPassThrough(reachedActor, this.m_owner, FeedbackBank.block.laserBlockPassThrough);
            }
            this.m_reachedActor = reachedActor;
            this.m_reachActorOnContactEventDone = false;
        }
        this._checkOnContectBeginTriggered();
        if (reachedActor != null && !this.EditorPreview)
        {
            reachedActor.OnElementContactContinue(this.m_owner, eElement.LaserBeam, this.m_dirx, this.m_diry);
        }
    }

    /// <summary>
    /// Sends OnElementContact once per reached actor, and only after the ray from the start cell
    /// overlaps it with a -0.09 margin.
    /// </summary>
    private void _checkOnContectBeginTriggered()
    {
        if (!this.EditorPreview)
        {
            if (this.m_reachedActor != null && !this.m_reachActorOnContactEventDone && this.m_reachedActor.OverlapRay(this.m_blockStart, this.m_dirx, this.m_diry, -0.09f))
            {
                this.m_reachActorOnContactEventDone = true;
                this.m_reachedActor.OnElementContact(this.m_owner, eElement.LaserBeam, this.m_dirx, this.m_diry);
            }
        }
    }

    /// <summary>
    /// A child inherits owner, color, width, cross and end impacts, material and UV scale, but gets
    /// no start impact. Each reuse snaps its width to zero and regrows it at the appearing speed.
    /// </summary>
    protected void _checkChildCreated()
    {
        if (this.m_child == null)
        {
            this.m_child = new LaserTrail(this.m_owner, this.m_color, this.m_width);
            this.m_child.m_parent = this;
            this.m_child.SetImpact(this.m_crossImpact, this.m_endImpact, null);
            this.m_child.SetMaterial(this.m_material);
            this.m_child.SetUvScale(this.m_uvScale);
        }
        this.m_child.Trail.SetScaleWidthTarget(0f, 0f, true);
        this.m_child.Trail.SetScaleWidthTarget(1f, BtmMain.Instance.GameplayTable.LaserScaleSpeedAppearing, false);
    }

    /// <summary>
    /// Deactivates every descendant. With _bForce it also snaps each width to zero, clears its
    /// contact and hides it at once instead of letting it shrink.
    /// </summary>
    protected void _hideChildRecurse(bool _bForce = false)
    {
        if (this.m_child != null)
        {
            if (_bForce)
            {
                this.m_child.m_trail.SetScaleWidthTarget(0f, 0f, true);
                this.m_child._setReachedActor(null);
                this.m_child.m_trail.Hide();
            }
            this.m_child.Active = false;
            this.m_child._hideChildRecurse(_bForce);
        }
    }

    /// <summary>
    /// Returns float.MaxValue when the owner is outside the level or off the current screen.
    /// Otherwise it returns the smallest distance from the node to any visible segment, stopping at
    /// the first hidden one.
    /// </summary>
    public float EvaluateDistance(AudioNode _node)
    {
        if (this.m_owner.Level == null)
        {
            return float.MaxValue;
        }
        if (!this.m_owner.Level.CurrentScreen.Contains(this.m_owner.x, this.m_owner.y))
        {
            return float.MaxValue;
        }
        Psychobot mainPlayer = this.m_owner.Level.Main.MainPlayer;
        float minDist = float.MaxValue;
        for (LaserTrail laserTrail = this; laserTrail != null && laserTrail.Trail != null && laserTrail.Trail.Visible; laserTrail = laserTrail.m_child)
        {
            WindTrail trail = laserTrail.Trail;
            float dist = ActorBase.DistanceFromTrail(_node, trail.StartX, trail.StartY, trail.EndX, trail.EndY, laserTrail.AttachDirection, mainPlayer);
            if (dist < minDist)
            {
                minDist = dist;
            }
        }
        return minDist;
    }

    /// <summary>
    /// Counts consecutive active segments from this one. An active root with an active child and an
    /// inactive grandchild gives 2.
    /// </summary>
    public int GetBeamCount()
    {
        int count = 0;
        LaserTrail laserTrail = this;
        if (!laserTrail.Active)
        {
            return 0;
        }
        do
        {
            count++;
            laserTrail = laserTrail.m_child;
            if (laserTrail != null && !laserTrail.Active)
            {
                laserTrail = null;
            }
        }
        while (laserTrail != null);
        return count;
    }

    /// <summary>
    /// Follows _beamId child links; 0 returns this segment. If the chain ends first, null comes
    /// back.
    /// </summary>
    public LaserTrail GetChildBeamFromId(int _beamId)
    {
        if (_beamId == 0)
        {
            return this;
        }
        int index = 0;
        LaserTrail laserTrail = this;
        do
        {
            index++;
            laserTrail = laserTrail.m_child;
            if (index == _beamId)
            {
                return laserTrail;
            }
        }
        while (laserTrail != null);
        return null;
    }

    public void GetBeamStart(out int _liStart, out int _coStart)
    {
        _liStart = this.m_blockStart.GlobalLiID;
        _coStart = this.m_blockStart.GlobalCoID;
    }

    /// <summary>
    /// Reports 0,0 when the beam has reached no actor.
    /// </summary>
    public void GetBeamEnd(out int _liEnd, out int _coEnd)
    {
        if (this.m_reachedActor != null)
        {
            _liEnd = this.m_reachedActor.GlobalLiID;
            _coEnd = this.m_reachedActor.GlobalCoID;
        }
        else
        {
            _liEnd = 0;
            _coEnd = 0;
        }
    }
}
