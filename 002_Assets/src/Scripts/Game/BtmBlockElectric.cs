/*
 * Models a grid block that carries electric charge to neighbouring electric blocks through four
 * connectors, indexed 0 north, 1 south, 2 west and 3 east. Charge comes from three places: distant
 * contacts counted in m_distantConnectionCount, a charged matching neighbour found by
 * _checkReconnectLink or _checkElectrifiedNeighbours, or a neighbour's _propagateElectrified
 * calling OnNeighbourElectricContact. Every change of charge goes through _goToElectricState,
 * which runs _onElectricStateChanged only on a real transition; that guard is what ends the chain
 * when charge spreads from block to block. _recomputeLinks floods the charged network to find
 * generators and uncharges any link that no generator still reaches. The cogs visual follows the
 * connector flags.
 */
using System.Collections.Generic;
using UnityEngine;

public class BtmBlockElectric : BtmBlockBase
{
    public tk2dAnimatedSprite m_linksSprite;
    /// <summary>
    /// Scratch lists for _recomputeLinks, kept per instance and cleared before each use so the
    /// flood fill does not allocate. m_HelperLinks holds the charged non-generator blocks reached
    /// from this one, m_HelperGenerator the generators, and m_HelperLinkedLinks the links reachable
    /// from those generators.
    /// </summary>
    List<BtmBlockElectric> m_HelperLinks = new List<BtmBlockElectric>(100);
    List<BtmBlockElectric> m_HelperGenerator = new List<BtmBlockElectric>(100);
    List<BtmBlockElectric> m_HelperLinkedLinks = new List<BtmBlockElectric>(100);
    /// <summary>
    /// Number of distant contacts currently feeding this block. The OnDistantElectricContact
    /// handlers and the protected helpers raise and lower it, and decrements stop at zero.
    /// </summary>
    private int m_distantConnectionCount = 0;
    [SerializeField]
    protected bool[] m_connect = new bool[4];
    protected Cogs m_cogs;

    public enum eElectricState
    {
        Charged = 0,
        Uncharged = 1
    }

    /// <summary>
    /// Only _goToElectricState assigns this field, so every change passes through its transition
    /// guard.
    /// </summary>
    protected eElectricState m_electricState = eElectricState.Uncharged;

    public int DistantConnectionCount
    {
        get { return m_distantConnectionCount; }
    }

    //
    // update the connector based on python selection
    // 
    [BtmEditorDataAttribute("ConnectorN", "Electric Connector North", null, true, true, null, -1)]
    public bool ConnectorN
    {
        get { return m_connect[0]; }
        set { _setConnector(0, value); }
    }

    [BtmEditorDataAttribute("ConnectorS", "Electric Connector South", null, true, true, null, -1)]
    public bool ConnectorS
    {
        get { return m_connect[1]; }
        set { _setConnector(1, value); }
    }

    [BtmEditorDataAttribute("ConnectorW", "Electric Connector West", null, true, true, null, -1)]
    public bool ConnectorW
    {
        get { return m_connect[2]; }
        set { _setConnector(2, value); }
    }

    [BtmEditorDataAttribute("ConnectorE", "Electric Connector East", null, true, true, null, -1)]
    public bool ConnectorE
    {
        get { return m_connect[3]; }
        set { _setConnector(3, value); }
    }

    public eElectricState ElectricState
    {
        get { return m_electricState; }
    }

    //
    // check if at least one connector is linked, used when gridAlign
    // 
    public bool AnyConnectorLink
    {
        get
        {
            // Reads the raw flags only, so a block whose connectors were made unusable by
            // _setConnectorsUsable still counts as linked.
            for (int i = 0; i < 4; ++i)
                if (m_connect[i])
                    return true;
            return false;
        }
    }

    //
    // check cogs visibility
    //
    public override void Awake()
    {
        base.Awake();

        // Builds or removes the cogs from the serialized connector flags before any property
        // setter has run.
        _checkCogs();
    }

    protected override void TacUpdate()
    {
        base.TacUpdate();
        if (m_cogs != null)
            m_cogs.Update();
    }

    //
    // utility methods
    // 
    public bool IsCharged()
    {
        return m_electricState == eElectricState.Charged;
    }

    //
    // check if 2 connectors are compatible
    // 
    static protected bool _ConnectorMatch(BtmBlockBase _actor1, ref bool[] _connectorArray1, BtmBlockBase _actor2, ref bool[] _connectorArray2)
    {
        // Only the sign of the offset on the shared axis is read, not the distance.
        int deltaX = _actor1.GlobalCellIDx - _actor2.GlobalCellIDx;
        int deltaY = _actor1.GlobalCellIDy - _actor2.GlobalCellIDy;

        // A zero product means the cells share a row or a column, so diagonal offsets fail here.
        // Example: actor1 at x 5 and actor2 at x 4 on the same row give deltaX 1, so actor1's west
        // flag (2) and actor2's east flag (3) must both be set.
        if ((deltaX * deltaY) == 0)
        {
            if (deltaX != 0)
            {
                if (deltaX > 0)
                    return ((_connectorArray1[2]) && (_connectorArray2[3]));
                else
                    return ((_connectorArray1[3]) && (_connectorArray2[2]));
            }
            else if (deltaY != 0)
            {
                if (deltaY > 0)
                    return ((_connectorArray1[1]) && (_connectorArray2[0]));
                else
                    return ((_connectorArray1[0]) && (_connectorArray2[1]));
            }
        }
        // Reached for diagonal offsets and for two actors in the same cell.
        return false;
    }

    public bool CanConnectWith(BtmBlockElectric _other)
    {
        // The other block must already be charged, and the connector match is checked from both
        // sides.
        if ((_other.ElectricState == eElectricState.Charged) && (ConnectorMatch(_other)))
            return true;
        return false;
    }

    //
    // check if 2 connectors are compatible with current actor
    // 
    public bool ConnectorMatch(BtmBlockElectric _other)
    {
        return _ConnectorMatch(this, ref this.m_connect, _other, ref _other.m_connect);
    }

    //
    // connector getters and setters
    // 
    public void SetConnector(int _id, bool _value)
    {
        _setConnector(_id, _value);
    }

    //
    // search for available connections do to all around
    // 
    public void CheckLinks()
    {
        _checkReconnectLink();
    }
    
    //
    // notify from _processGridAlignment
    // 
    protected override bool _onMoveGridAlign(int _dirx, int _diry, bool _bDeferredGroupHandling)
    {
        bool bTmp = base._onMoveGridAlign(_dirx, _diry, _bDeferredGroupHandling);
        // After a grid-aligned move, the block reads its new neighbours so it can pick up charge
        // there. It does not uncharge here.
        _checkReconnectLink();
        return bTmp;
    }

    //
    // Methods to update state and reactivity
    // 
    protected virtual void _onConnectorChanged()
    {
        _updateAnimLink();
    }

    protected virtual void _onElectricStateChanged()
    {
        if (m_electricState == eElectricState.Charged)
        {
            // Pushes the charge outward. A neighbour that takes the charge comes back into this
            // method, and the chain stops at blocks already charged because _goToElectricState
            // ignores a repeated state.
            _propagateElectrified();
        }

        if (m_cogs != null)
        {
            if (ElectricState == eElectricState.Charged)
                m_cogs.StartRotate();
            else
                m_cogs.StopRotate();
        }

    }

    /// <summary>
    /// Subclasses returning true act as sources in _recomputeLinks: the generator flood starts from
    /// them and does not walk through them.
    /// </summary>
    protected virtual bool IsGenerator()
    {
        return false;
    }

    public virtual void OnDistantElectricContactBegin(int _dirID)
    {
        // The contact counts only if the connector facing _dirID exists and is usable. The end
        // handler applies the same test, which keeps begin and end balanced.
        if (_canConnect(_dirID))
        {
            m_distantConnectionCount++;
            if (ElectricState == eElectricState.Uncharged)
            {
                // Only the first counted contact changes state; later contacts just raise the
                // count.
                _goToElectricState(eElectricState.Charged);
                _goToState(eBlockState.BS_Electrified);
            }
        }
    }

    public virtual void OnDistantElectricContactEnd(int _dirID)
    {
        if (_canConnect(_dirID))
        {
            if (m_distantConnectionCount > 0)
                m_distantConnectionCount--;
            // The block stays charged while another distant contact remains or while a standing,
            // charged, matching neighbour still feeds it.
            if ((m_distantConnectionCount == 0) && (ElectricState == eElectricState.Charged) && !_atLeastOnElectirifiedNeighbour())
            {
                _goToElectricState(eElectricState.Uncharged);
                _goToState(eBlockState.BS_Standing);
            }
        }
    }

    /// <summary>
    /// Called from a charged neighbour's _propagateElectrified. The base block ignores it, and
    /// BtmBlockElectricLink overrides it to take the charge.
    /// </summary>
    public virtual void OnNeighbourElectricContact(BtmBlockElectric _other)
    {
        // nothing
    }

    //
    // comp current state with neighbourhood
    // 
    protected void _checkReconnectLink()
    {
        if (m_level != null)
        {
            for (int i = 0; i < 4; ++i)
            {
                if (_canConnect(i))
                {
                    // GetActorAt takes the row (y) before the column (x). This search uses the
                    // block's own layer, unlike the physics-layer searches below.
                    BtmBlockElectric actor = (m_level.GetActorAt(m_layer, m_globalCellID.y + ActorBase.Neighbour[i, 1], m_globalCellID.x + ActorBase.Neighbour[i, 0], null)) as BtmBlockElectric;
                    if ((actor != null) && CanConnectWith(actor))
                    {
                        // The block state is set before the electric state. For a link, entering
                        // BS_Electrified already charges it, so the second call changes nothing.
                        _goToState(eBlockState.BS_Electrified);
                        _goToElectricState(eElectricState.Charged);
                    }
                }
            }
        }
        else
        {
            Debug.Log("foo");
        }
    }

    //
    // Check if actor should have cog animm
    // 
    protected void _checkCogs()
    {
        if (AnyConnectorLink)
        {
            // The cogs object is created once and reused; each later call only refreshes which
            // cogs are visible.
            if (m_cogs == null)
                m_cogs = new Cogs(this, VisualBase, -0.0002f);
            m_cogs.Visibility(true, ConnectorN, ConnectorS, ConnectorE, ConnectorW);
        }
        else if (m_cogs != null)
        {
            // With no connector left, the cogs are destroyed and the field is cleared, so a later
            // connector creates them again.
            m_cogs.Destroy();
            m_cogs = null;
        }
    }

    //
    // update connectors usability
    // 
    private bool m_connectorsUsable = true;
    /// <summary>
    /// Usability gates every _canConnect check without touching the stored flags, so turning it
    /// back on restores the same connections. The sprite refreshes only on a real change.
    /// </summary>
    protected void _setConnectorsUsable(bool _bUsable)
    {
        if (m_connectorsUsable != _bUsable)
        {
            m_connectorsUsable = _bUsable;
            _updateAnimLink();
        }
    }

    protected void IncreaseDistantConnectionCount()
    {
        m_distantConnectionCount++;
    }

    protected void DecreaseDistantConnectionCount()
    {
        if (m_distantConnectionCount > 0)
            m_distantConnectionCount--;
    }

    //
    // check connectivity
    // 
    protected void _setConnector(int id, bool _value)
    {
        // The change hook fires only when the flag flips, but the cogs check runs on every call.
        if (m_connect[id] != _value)
        {
            m_connect[id] = _value;
            _onConnectorChanged();
        }
        _checkCogs();
    }

    //
    // update state of this
    // 
    protected void _goToElectricState(eElectricState _electricState)
    {
        // Hooks run only on a real transition; this guard is what stops charge propagation from
        // looping between two linked blocks.
        if (m_electricState != _electricState)
        {
            m_electricState = _electricState;
            _onElectricStateChanged();
        }
    }

    //
    // propagate signal to connected actors
    //
    protected void _propagateElectrified()
    {
        // Only a charged block pushes charge, and the search needs a level.
        if ((ElectricState == eElectricState.Uncharged) || (m_level == null))
            return;
        for (int i = 0; i < 4; ++i)
        {
            if (_canConnect(i))
            {
                int dirx = ActorBase.Neighbour[i, 0];
                int diry = ActorBase.Neighbour[i, 1];
                {
                    // Neighbours are looked up on the physics layer by line and column IDs, and
                    // the source block itself is skipped.
                    ActorBase actorOnRay = m_level.GetActorAt(BtmLayer.eBtmLayerType.BLT_Physics, GlobalLiID + diry, GlobalCoID + dirx, null);
                    if ((actorOnRay != null) && (actorOnRay != this))
                    {
                        BtmBlockElectric electric = actorOnRay.GetComponent<BtmBlockElectric>();
                        if (electric != null)
                        {
                            // Each neighbour decides for itself whether to take the charge;
                            // passing this block lets the receiver test the connector match.
                            electric.OnNeighbourElectricContact(this);
                        }
                    }
                }
            }
        }
    }

    //
    // check if one o more available neighbour is charged
    // 
    protected void _checkElectrifiedNeighbours()
    {
        if (m_level == null)
            return;
        // A block that is already charged has nothing to gain, so the scan is skipped.
        if (m_electricState == eElectricState.Charged)
            return;
        for (int i = 0; i < 4; ++i)
        {
            if (_canConnect(i))
            {
                int dirx = ActorBase.Neighbour[i, 0];
                int diry = ActorBase.Neighbour[i, 1];
                {
                    ActorBase actorOnRay = m_level.GetActorAt(BtmLayer.eBtmLayerType.BLT_Physics, GlobalLiID + diry, GlobalCoID + dirx, null);
                    if ((actorOnRay != null) && (actorOnRay != this))
                    {
                        BtmBlockElectric electric = actorOnRay as BtmBlockElectric;
                        // A neighbour counts only when it is charged, standing, and matches this
                        // block's connector on the shared side.
                        if ((electric != null) && (electric.ElectricState == eElectricState.Charged) && (electric.Standing) && electric.ConnectorMatch(this))
                        {
                            _goToState(eBlockState.BS_Electrified);
                            _goToElectricState(eElectricState.Charged);
                        }
                    }
                }
            }
        }
    }

    //
    // non intrusif version
    // 
    protected bool _atLeastOnElectirifiedNeighbour()
    {
        // Same test as _checkElectrifiedNeighbours, but it only reports the result and leaves
        // state alone. OnDistantElectricContactEnd uses it to decide whether to uncharge.
        for (int i = 0; i < 4; ++i)
        {
            if (_canConnect(i))
            {
                int dirx = ActorBase.Neighbour[i, 0];
                int diry = ActorBase.Neighbour[i, 1];
                {
                    ActorBase actorOnRay = m_level.GetActorAt(BtmLayer.eBtmLayerType.BLT_Physics, GlobalLiID + diry, GlobalCoID + dirx, null);
                    if ((actorOnRay != null) && (actorOnRay != this))
                    {
                        BtmBlockElectric electric = actorOnRay.GetComponent<BtmBlockElectric>();
                        if ((electric != null) && (electric.ElectricState == eElectricState.Charged) && (electric.Standing) && electric.ConnectorMatch(this))
                        {
                            return true;
                        }
                    }
                }
            }
        }
        return false;
    }

    //
    // helper method
    // 
    protected bool _canConnect(int _idDir)
    {
        // Both the usability switch and the per-direction flag must be on.
        return m_connectorsUsable && m_connect[_idDir];
    }

    protected void _recomputeLinks()
    {
        if (m_level == null)
            return;

        // The flood starts from this block's neighbours and takes only charged blocks.
        // BtmBlockElectricLink runs it after this block has become uncharged, so the block itself
        // is left out of both lists.
        m_HelperLinks.Clear();
        m_HelperGenerator.Clear();
        _generateLinksAndGeneratorList(this, ref m_HelperLinks, ref m_HelperGenerator);

        // When some generator is still in the network, only the links it cannot reach lose charge.
        if (m_HelperGenerator.Count > 0)
        {
            m_HelperLinkedLinks.Clear();

            // fill m_LinkedLinks with links linked to all generators
            for (int iGenerator = 0; iGenerator < m_HelperGenerator.Count; ++iGenerator)
            {
                // Each generator adds the charged links it reaches without passing through another
                // generator. The shared list's Contains check keeps a link from being added twice
                // when several generators reach it.
                _generateLinksAttachedToGeneratorList(m_HelperGenerator[iGenerator], ref m_HelperLinkedLinks);
            }

            // if one or more link aren't in the list, just desactivate them and propagate
            if (m_HelperLinkedLinks.Count != m_HelperLinks.Count)
            {
                for (int iLink = 0; iLink < m_HelperLinks.Count; ++iLink)
                {
                    BtmBlockElectric link = m_HelperLinks[iLink];
                    if (!m_HelperLinkedLinks.Contains(link))
                    {
                        // Setting Standing while the link is still charged makes
                        // BtmBlockElectricLink's Standing handler skip its neighbour scan, which
                        // returns early for charged blocks. Uncharging the link then runs that
                        // link's own _recomputeLinks.
                        link._goToState(eBlockState.BS_Standing);
                        link._goToElectricState(eElectricState.Uncharged);
                    }
                }
            }
        }
        else if (m_HelperLinks.Count > 0)
        {
            // With no generator in the network, every link found loses charge.
            foreach (BtmBlockElectric link in m_HelperLinks)
            {
                link._goToState(eBlockState.BS_Standing);
                link._goToElectricState(eElectricState.Uncharged);
            }
        }
    }

    protected void _toggleElectricalState()
    {
        if (m_electricState == eElectricState.Charged)
        {
            _goToElectricState(eElectricState.Uncharged);
        }
        else
        {
            _goToElectricState(eElectricState.Charged);
        }
    }

    //
    // update sprite
    // 
    protected virtual void _updateAnimLink()
    {
        //derived class do it
    }

    /// <summary>
    /// Depth-first flood from a generator over charged, non-generator neighbours, reached through
    /// _item's own usable connectors; the neighbour's connector is not checked. The list also
    /// serves as the visited set.
    /// </summary>
    static private void _generateLinksAttachedToGeneratorList(BtmBlockElectric _item, ref List<BtmBlockElectric> _linksAttachedToGenerator)
    {
        for (int i = 0; i < 4; ++i)
        {
            if (_item._canConnect(i))
            {
                BtmBlockElectric neighbourActor = (_item.Level.GetActorAt(_item.m_layer, _item.GlobalCellIDy + ActorBase.Neighbour[i, 1], _item.GlobalCellIDx + ActorBase.Neighbour[i, 0], null)) as BtmBlockElectric;
                if ((neighbourActor != null) && (neighbourActor.IsCharged()) && (!neighbourActor.IsGenerator()) && (!_linksAttachedToGenerator.Contains(neighbourActor)))
                {
                    _linksAttachedToGenerator.Add(neighbourActor);
                    _generateLinksAttachedToGeneratorList(neighbourActor, ref _linksAttachedToGenerator);
                }
            }
        }
    }

    /// <summary>
    /// Depth-first flood over charged neighbours reached through the item's own usable connectors.
    /// It files each block once, into either generators or links, and continues through both kinds.
    /// Recursion depth grows with the size of the charged network.
    /// </summary>
    static private void _generateLinksAndGeneratorList(BtmBlockElectric _item, ref List<BtmBlockElectric> _links, ref List<BtmBlockElectric> _generators)
    {
        for (int i = 0; i < 4; ++i)
        {
            if (_item._canConnect(i))
            {
                BtmBlockElectric neighbourActor = (_item.Level.GetActorAt(_item.m_layer, _item.GlobalCellIDy + ActorBase.Neighbour[i, 1], _item.GlobalCellIDx + ActorBase.Neighbour[i, 0], null)) as BtmBlockElectric;
                if ((neighbourActor != null) && (neighbourActor.IsCharged()))
                {
                    if (neighbourActor.IsGenerator())
                    {
                        if (!_generators.Contains(neighbourActor))
                        {
                            _generators.Add(neighbourActor);
                            _generateLinksAndGeneratorList(neighbourActor, ref _links, ref _generators);
                        }
                    }
                    else if (!_links.Contains(neighbourActor))
                    {
                        _links.Add(neighbourActor);
                        _generateLinksAndGeneratorList(neighbourActor, ref _links, ref _generators);
                    }
                }
            }
        }
    }
}
