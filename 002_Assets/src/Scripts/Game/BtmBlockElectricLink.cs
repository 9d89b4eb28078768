/*
 * Defines a passive electric link that takes charge and passes it on through BtmBlockElectric's
 * propagation. It charges when a charged, matching neighbour contacts it, when it enters
 * BS_Electrified, or when it returns to standing next to such a neighbour. On losing charge it
 * runs _recomputeLinks, so links that no generator still feeds lose charge too. The AutoConnect
 * editor field sets connectors toward adjacent electric blocks.
 */
using System.Collections.Generic;

public class BtmBlockElectricLink : BtmBlockElectric
{

    [BtmEditorLiveTweakDataAttribute("AutoConnect", null)]
    public bool AutoConnect
    {
        // Always reads false, so the editor field works as a one-shot trigger; writing true runs
        // the connector helper.
        get { return false; }
        set
        {
            if (value)
                _autoConnectHelper();
        }
    }
    //
    // initialize electric state and link sprite
    // 
    public override void Start()
    {
        base.Start();
        _checkElectrifiedNeighbours();
        _updateAnimLink();
    }

    //
    // notify from BtmBlockBase::_gotostate
    // 
    protected override void _onStateChange(eBlockState _previousState, eBlockState _nextState)
    {
        // A previous state of BS_Unkown is skipped, so the first state assignment does not scan
        // neighbours; Start does that scan instead.
        if ((_previousState != eBlockState.BS_Unkown) && (_nextState == eBlockState.BS_Standing))
        {
            _checkElectrifiedNeighbours();
        }
        else if (_nextState == eBlockState.BS_Electrified)
        {
            _goToElectricState(eElectricState.Charged);
        }
        else if (BtmBlockBase.IsRemovingState(_nextState))
        {
            _goToElectricState(eElectricState.Uncharged);
        }
    }

    //
    // nofity from BtmBlockElectric::_propagateElectrified
    // 
    public override void OnNeighbourElectricContact(BtmBlockElectric _other)
    {
        if (CanConnectWith(_other))
        {
            _goToElectricState(eElectricState.Charged);
        }
    }

    //
    // notify from BtmBlockElectric::_goToElectricState
    // 
    protected override void _onElectricStateChanged()
    {
        base._onElectricStateChanged();
        // Losing charge rechecks the network, so links cut off from every generator follow.
        if (m_electricState == eElectricState.Uncharged)
            _recomputeLinks();
        _updateAnimLink();
    }

    //
    // notify from BtmBlockElectric::_setConnector
    // 
    protected override void _onConnectorChanged()
    {
        _updateAnimLink();
    }

    //
    // Connector Helper
    //
    protected void _autoConnectHelper()
    {
        List<BtmBlockElectric> list = new List<BtmBlockElectric>(10);
        _autoConnectBuildListRecurceHelper(this, ref list, true);
    }

    /// <summary>
    /// Flood over adjacent electric blocks. Each visited block gets a connector set toward every
    /// adjacent electric block and cleared elsewhere, and the flood continues only into neighbours
    /// with the same block ID. The list is the visited set, and neighbours with another ID get no
    /// connector change of their own.
    /// </summary>
    static protected void _autoConnectBuildListRecurceHelper(BtmBlockElectric _from, ref List<BtmBlockElectric> _list, bool _bSameBlockIdOnly)
    {
        if (!_list.Contains(_from))
        {
            _list.Add(_from);
            for (int i = 0; i < 4; ++i)
            {
                BtmBlockElectric actor = (_from.Level.GetActorAt(_from.LayerID, _from.GlobalCellIDy + ActorBase.Neighbour[i, 1], _from.GlobalCellIDx + ActorBase.Neighbour[i, 0], null)) as BtmBlockElectric;
                if (actor != null)
                {
                    _from.SetConnector(i, true);
                    if (_bSameBlockIdOnly && (actor.ID == _from.ID))
                        _autoConnectBuildListRecurceHelper(actor, ref _list, _bSameBlockIdOnly);
                }
                else
                {
                    _from.SetConnector(i, false);
                }
            }
        }
    }

}
