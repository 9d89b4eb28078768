/*
 * Shows grab hints over the nearest grabbable block on each side of the owner, and runs the grab
 * of one of those blocks. While enabled and not grabbing, TryShow asks the level for the first
 * filtered actor east and west within the manual collect range. For each side, _tryPositionateOver
 * updates that side's hint, actor, cell and frame delay through ref parameters, so one helper
 * serves both sides. StartGrab accepts only an actor that one side currently highlights, then
 * hides both hints and aims the circle trail at it. GrabUpdate is then polled until the actor is
 * attracted or stops attracting.
 */
using UnityEngine;

/// <summary>
/// Gestion de l'affichage du Feedback et des interactions de l'utilisateur sur les blocks qui peuvent etre attirés
/// L'association utilisateur sur block est faite ici : les block sont selectable, puis pointé, puis decoleté dans
/// l'utilisateur prend le controle et en a hérité.
/// </summary>
public class BtmGrabHandler
{
    /// <summary>
    /// Each side's hint, last snapped cell, highlighted actor and frame delay travel together as
    /// ref arguments into the helper methods.
    /// </summary>
    GrabHint m_feedbackEast;
    BtmCellID m_idEast;
    ActorBase m_actorEast;
    GrabHint m_feedbackWest;
    BtmCellID m_idWest;
    ActorBase m_actorWest;

    readonly Psychobot m_owner;
    readonly Transform m_root;
    bool m_bEnabled = false; // The system is disabled until the Psychobot reaches its final position (from the gateway)

    /// <summary>
    /// Set by a successful StartGrab and cleared when the actor is attracted or on ReinitState;
    /// while it is set, TryShow hides the hints instead of searching.
    /// </summary>
    ActorBase m_grabingActor;
    /// <summary>
    /// Counts the calls on which a new grabbable block has been seen before its hint is shown;
    /// _hideHint resets it to zero.
    /// </summary>
    int m_frameDelayEast = 0;
    int m_frameDelayWest = 0;
    CircleTrail m_circleTrail = null;

    // ------------ INIT ------------

    public BtmGrabHandler(Psychobot _owner, Transform _root)
    {
        m_owner = _owner;
        m_root = _root;
        // _build needs m_owner and m_root already assigned, because it parents the hints to the
        // root and creates the trail from the owner.
        _build();
    }

    public bool Enabled
    {
        get
        {
            return m_bEnabled;
        }
        set
        {
            // Acts only on a real change; disabling hides the hints and clears both highlighted
            // actors, while enabling shows nothing until the next TryShow.
            if (m_bEnabled != value)
            {
                m_bEnabled = value;
                if (m_bEnabled == false)
                {
                    _hide();
                }
            }
        }
    }

    public float ApparitionFactor()
    {
        // Takes the larger of the two sides, so the result is nonzero while either hint is
        // appearing.
        return Mathf.Max(m_feedbackEast.ApparitionFactor, m_feedbackWest.ApparitionFactor);
    }

    public bool IsHilightedActor(ActorBase _actor)
    {
        return _actor != null && (_actor == m_actorEast || _actor == m_actorWest);
    }

    public bool StartGrab(ActorBase _actorToGrab)
    {
        m_grabingActor = null;
        if (_actorToGrab != null)
        {
            // Metagame collectable always works even if inventory full
            if (!ActorBase.IsMaterialMetaGameCollectable(_actorToGrab.Material))
            {
                // If inventory for more than the number of block in attraction
                if (m_owner.Inventory.IsFull() || !m_owner.Inventory.RoomForMoreThan(m_owner.Level.BlockManager.BlocksInAttractionNumber))
                {
                    // Refuses the grab when the inventory cannot take more than the blocks already
                    // in attraction, and blinks the inventory as a signal.
                    m_owner.Inventory.InventoryNoGrabBlink();
                    return false;
                }
            }

            // After _hide both side actors are null, so only an actor highlighted since the last
            // TryShow can start a grab.
            if (_actorToGrab == m_actorEast || _actorToGrab == m_actorWest)
            {
                m_grabingActor = _actorToGrab;
                // The owner turns east when the grabbed actor's x is greater than its own.
                m_owner.facingRight = (m_grabingActor.x > m_owner.x);
                m_owner.SetAttractionSource(m_grabingActor.x, m_grabingActor.y);
                m_grabingActor.ShakeAttrack(m_owner);
                m_circleTrail.SetTarget(m_grabingActor);
                m_circleTrail.Show();
                // Runs after m_grabingActor is set, so the hints disappear for the duration of the
                // grab.
                _hide();
                return true;
            }
        }
        return false;
    }

    public void ReinitState()
    {
        m_grabingActor = null;
        m_circleTrail.Hide(true);
    }

    /// <summary> Met a jour l'etat de l'action Grab </summary>
    /// <returns> true si l'action est terminée </returns>
    public bool GrabUpdate()
    {
        if (m_grabingActor != null)
        {
            _circleTrailUpdate();
            // Once the actor is attracted the grab ends and the field is cleared. If the actor
            // merely stops attracting, true is returned but the field stays set, so TryShow keeps
            // hiding hints until ReinitState or the next StartGrab.
            if (m_grabingActor.IsAttracted())
            {
                m_grabingActor = null;
                return true;
            }
            if (!m_grabingActor.IsAttracting())
            {
                return true;
            }
        }
        return false;
    }

    public bool DebugGrab(ActorBase underCursor)
    {
        BtmBlockBase block = underCursor as BtmBlockBase;

        // Applies the same inventory test as StartGrab, but it also rejects metagame collectables,
        // does not require the block to be highlighted, and counts a move hack on the level.
        if (block != null && (block.IsPlayerCollectable() == true &&
            ActorBase.IsMaterialMetaGameCollectable(block.Material) == false &&
            m_owner.Inventory.IsFull() == false &&
            m_owner.Inventory.RoomForMoreThan(m_owner.Level.BlockManager.BlocksInAttractionNumber)))
        {
            block.DebugGrab(m_owner);
            m_owner.Level.IncreaseMoveHack();
            return true;
        }
        return false;
    }

    /// <summary> Cherche les block affichable sur les cotés et les affiche, s'ils ont déjà été afficher, rien ne se passe. </summary>
    public void TryShow()
    {
        // ne pas montrer si l'attraction est désactivé
        if (!Enabled)
        {
            return;
        }


        if (m_grabingActor == null)
        {
            // The level search is called with the direction pairs (1, 0) and (-1, 0), and the code
            // names the results east and west.
            ActorBase underEastActor = m_owner.Level.GetFirstActorInDirection(m_owner.GlobalLiID, m_owner.GlobalCoID, 1, 0, m_owner, m_owner.ManualCollectRange, _filterCollectable);
            ActorBase underWestActor = m_owner.Level.GetFirstActorInDirection(m_owner.GlobalLiID, m_owner.GlobalCoID, -1, 0, m_owner, m_owner.ManualCollectRange, _filterCollectable);

            _tryPositionateOver(underEastActor, ref m_actorEast, ref m_feedbackEast, ref m_idEast, ref m_frameDelayEast);
            _tryPositionateOver(underWestActor, ref m_actorWest, ref m_feedbackWest, ref m_idWest, ref m_frameDelayWest);

            // cherche des block a l'ouest et a l'est
            m_feedbackWest.FeedbackHint = null;
            m_feedbackEast.FeedbackHint = null;

            // Exactly one side carries the grab hint feedback: west whenever west is visible,
            // alone or with east, and otherwise east, even when the east hint is not visible.
            if (m_feedbackEast.Visible && m_feedbackWest.Visible)
            {
                // Deux blocks disponible, affiche le feedback double sur les deux
                m_feedbackWest.FeedbackHint = FeedbackBank.block.blockGrabHint;
            }
            else if (m_feedbackWest.Visible) // Bloque a l'ouest seulemen, donne au west la destinction, sinon utilise le feedback normal, EST
            {
                m_feedbackWest.FeedbackHint = FeedbackBank.block.blockGrabHint;
            }
            else
            {
                m_feedbackEast.FeedbackHint = FeedbackBank.block.blockGrabHint;
            }
        }
        else
        {
            _hide();
        }
    }

    private bool _filterCollectable(ActorBase _actor)
    {
        // Only actors that the player can collect through pass the filter used by the directional
        // search.
        if (_actor.IsPlayerCanCollectThrough())
        {
            return true;
        }
        return false;
    }

    /// <summary> Construction des element VISUELS </summary>
    void _build()
    {
        GameObject feedback = BtmMain.Instance.GameplayTable.m_decorationPalette.GetItem(eDecorationSlot.Hint_Grab);

        // Both hints are instantiated from the same palette prefab, and each plays its feedback
        // hint once.
        m_feedbackEast = ((GameObject)GameObject.Instantiate(feedback)).GetComponent<GrabHint>();
        m_feedbackWest = ((GameObject)GameObject.Instantiate(feedback)).GetComponent<GrabHint>();

        m_feedbackEast.transform.parent = m_root;
        m_feedbackWest.transform.parent = m_root;

        m_feedbackEast.FeedbackHintPlayOnce = true;
        m_feedbackWest.FeedbackHintPlayOnce = true;

        m_circleTrail = new CircleTrail(m_owner, m_owner.CircleTrailPrefab);
        _updateCircleTrailParams();
        _hide();
    }

    void _updateCircleTrailParams()
    {
        // Trail settings are read from the gameplay table only here, so later table changes take
        // effect only if this method runs again.
        m_circleTrail.RecomputeTargetLiCo = true;
        m_circleTrail.UseTargetScaleFactor = true;
        m_circleTrail.ConservativeCircleNumber = true;
        m_circleTrail.SetParams(
            BtmGameplayTable.Current.PsyGrabBeamNumTrailItemPerCell, BtmGameplayTable.Current.PsyGrabBeamShiftSpeed,
            BtmGameplayTable.Current.PsyGrabBeamMinMaxScale, BtmGameplayTable.Current.PsyGrabBeamMinMaxScaleOffset,
            BtmGameplayTable.Current.PsyGrabBeamMinMaxScaleOffsetSpeeds, BtmGameplayTable.Current.PsyGrabBeamFadeCurve);
    }

    void _circleTrailUpdate()
    {
        if (BtmGameplayTable.Current.PsyGrabBeamActive)
        {
            // The trail starts at the owner's anchor, expressed as an offset above the owner's y.
            m_circleTrail.FromYOffset = m_owner.GetAnchorY(m_owner) - m_owner.y;
            m_circleTrail.Update();
        }
    }

    void _hide()
    {
        m_feedbackEast.Hide(false);
        m_feedbackWest.Hide(false);
        m_actorEast = null;
        m_actorWest = null;
    }

    void _tryPositionateOver(ActorBase _overActor, ref ActorBase _oldActor, ref GrabHint _hint, ref BtmCellID _cell, ref int _frameDelay)
    {
        BtmBlockBase block = null;
        // Any actor that is not a collectable block leaves block null, which hides the hint.
        if (_overActor != null && _overActor.IsPlayerCollectable())
            block = _overActor as BtmBlockBase;

        if (block != null)
        {
            bool bForbidden = false;
            if (!ActorBase.IsMaterialMetaGameCollectable(block.Material))
            {
                // If inventory for more than the number of block in attraction, the
                // collectable hovering is changed to 'forbidden look'
                if (m_owner.Inventory.IsFull() || !m_owner.Inventory.RoomForMoreThan(m_owner.Level.BlockManager.BlocksInAttractionNumber))
                {
                    bForbidden = true;
                }
            }

            // A block that is not grabbable hides the hint and resets the delay, so its hint must
            // wait out the full delay again.
            if (!block.GrabableState)
            {
                // Hide hint and re-start display latency
                _hideHint(ref _oldActor, ref _hint, ref _frameDelay);
            }
            else if (_oldActor != block)
            {
                // Worked example: for a new block, the first call raises the delay from 0 to 1,
                // the second to 2, and the third shows the hint because 2 > 1. After that
                // _oldActor equals the block, so this branch is skipped.
                if (_frameDelay > 1)
                {
                    _showHint(block, ref _oldActor, ref _hint, ref _cell, bForbidden);
                }
                else
                {
                    ++_frameDelay;
                }
            }

            // Change between standard attract and forbidden attract hint setting
            if (_hint.Visible && (bForbidden != _hint.ForbiddenVisible))
            {
                if (bForbidden)
                {
                    _hint.ShowForbidden();
                }
                else
                {
                    _hint.HideForbidden();
                }
            }
        }
        else
        {
            _hideHint(ref _oldActor, ref _hint, ref _frameDelay);
        }
    }

    void _showHint(BtmBlockBase block, ref ActorBase _oldActor, ref GrabHint _hint, ref BtmCellID _cell, bool _bForbidden)
    {
        // The hint moves only when the block's cell changes; the cell is snapped to a grid
        // position and given a fixed z of -5.
        if (block.GlobalCoID != _cell.x || _cell.y != block.GlobalLiID)
        {
            _cell.x = block.GlobalCoID;
            _cell.y = block.GlobalLiID;
            Vector3 newPos = Vector3.zero;

            BtmGridUtil.SnapToGrid(ref _cell, out newPos.x, out newPos.y);

            newPos.z = -5f;

            _hint.transform.position = newPos;
            _hint.FeedbackSource = block;
        }

        // With this table flag set, the hint stays invisible but _oldActor is still recorded, so
        // the block still counts as highlighted and StartGrab can still take it.
        if (!m_owner.Level.Main.GameplayTable.HudHideEditorInfoInChapter)
            _hint.Show(_bForbidden);

        _oldActor = block;
    }

    void _hideHint(ref ActorBase _oldActor, ref GrabHint _hint, ref int _frameDelay)
    {
        // The delay resets even when no hint was showing.
        _frameDelay = 0;
        if (_oldActor != null)
        {
            _oldActor = null;
            _hint.Hide();
            _hint.FeedbackSource = null;
        }
    }

    public ActorBase GetHilightedActor(bool _facing)
    {
        // A true argument selects the east actor and false selects the west actor.
        return (_facing == true) ? m_actorEast : m_actorWest;
    }

    public bool HasHilightedActor()
    {
        // True when either side has a highlighted actor.
        return m_actorEast || m_actorWest;
    }
}
