/*
 * Battery block that acts as an electric generator. Start puts it in the Charged or Uncharged
 * state from StartsCharged, enables timed toggling, checks electrified neighbours and sets the
 * LED, and propagates electricity only when it starts charged. Contact with a connectable electric
 * neighbour switches it to Electrified and Charged. Once it has been charged with a ToggleFreq
 * above zero, TacUpdate flips its electric state every ToggleFreq of frozen time. Coming back to a
 * standing state asks uncharged neighbours to recheck their links.
 */
using UnityEngine;

/**
 * Class BtmBlockBattery
 * @graphes Battery
**/
public class BtmBlockBattery : BtmBlockElectric
{
    /** Anchor at the top of the battery*/
    public Transform m_anchorN;
    /** Anchor at the bottom of the battery */
    public Transform m_anchorS;
    /** Anchor at the left of the battery */
    public Transform m_anchorW;
    /** Anchor at the right of the battery */
    public Transform m_anchorE;
    /** Anchor at the center of the battery */
    public Transform m_anchorCenter;

    /// <summary>
    /// LED sprite that _updateAnimLink plays as "On" while charged and "Off" while uncharged; any
    /// other electric state leaves it as it was.
    /// </summary>
    public tk2dAnimatedSprite m_ledC;

    #region Editor
    [SerializeField]
    protected bool m_startsCharged = true;
    [BtmEditorDataAttribute("StartCharged", "Battery Starts charged")]
    public bool StartsCharged
    {
        get { return m_startsCharged; }
        set { m_startsCharged = value; }
    }

    [SerializeField]
    protected bool m_canBeUncharged = false;
    [BtmEditorDataAttribute("CanBeUncharged", "Battery Can be uncharged if not connected to something")]
    public bool CanBeUncharged
    {
        get { return m_canBeUncharged; }
        set { m_canBeUncharged = value; }
    }

    /// <summary>
    /// Toggle period in the same units as BtmTime.frozenDeltaTime; a value of zero or less keeps
    /// _checkCanToggle from ever enabling toggling.
    /// </summary>
    [SerializeField]
    protected float m_toggleTime = 0f;
    [BtmEditorDataAttribute("ToggleFreq", "Toggle On/Off Time")]
    public float ToggleFreq
    {
        get { return m_toggleTime; }
        set { m_toggleTime = value; }
    }
    #endregion

    /// <summary>
    /// Only ever set to true in this class, so once a charged battery starts toggling it keeps
    /// toggling through its uncharged phases.
    /// </summary>
    protected bool m_bCanToggle = false;
    protected float m_toggleTimeElapsed = 0f;

    #region BtmEditorElement
    public override void Start()
    {
        base.Start();
        if (m_startsCharged)
            _goToElectricState(eElectricState.Charged);
        else
            _goToElectricState(eElectricState.Uncharged);

        // Runs after the initial state is set, so a battery that starts charged with a positive
        // ToggleFreq toggles from the first update.
        _checkCanToggle();
        _checkElectrifiedNeighbours();
        _updateAnimLink();

        if (m_startsCharged)
            _propagateElectrified();
    }
    #endregion

    protected void _checkCanToggle()
    {
        if (!m_bCanToggle && ToggleFreq > 0f)
            if (m_electricState == eElectricState.Charged)
                m_bCanToggle = true;
    }

    /// <summary>
    /// Rechecked on every electric state change, so a battery that starts uncharged begins toggling
    /// the moment it becomes charged.
    /// </summary>
    protected override void _onElectricStateChanged()
    {
        _checkCanToggle();
        base._onElectricStateChanged();
    }

    public override void OnNeighbourElectricContact(BtmBlockElectric _other)
    {
        if (CanConnectWith(_other))
        {
            _goToState(eBlockState.BS_Electrified);
            _goToElectricState(eElectricState.Charged);
            _updateAnimLink();
        }
    }

    protected override bool IsGenerator()
    {
        return true;
    }

    protected override void _updateAnimLink()
    {
        base._updateAnimLink();

        switch (ElectricState)
        {
            case eElectricState.Charged:
                m_ledC.Play("On");
                break;
            case eElectricState.Uncharged:
                m_ledC.Play("Off");
                break;
        }
    }

    /// <summary>
    /// A standing state reached from a known state, rather than from the initial BS_Unkown, wakes
    /// uncharged neighbours; entering a removing state recomputes links instead.
    /// </summary>
    protected override void _onStateChange(eBlockState _previousState, eBlockState _nextState)
    {
        if (_previousState != eBlockState.BS_Unkown && _nextState == eBlockState.BS_Standing)
            _check();
        else if (IsRemovingState(_nextState))
            _recomputeLinks();
    }

    protected void _check()
    {
        if (m_level != null)
        {
            BtmBlockElectric electricNeighboor;
            for (int idDir = 0; idDir < 4; ++idDir)
                if (_canConnect(idDir))
                {
                    // Neighbour gives the column offset in index 0 and the row offset in index 1
                    // for each direction. Only electric blocks survive the cast, and only
                    // uncharged ones are asked to recheck their links.
                    electricNeighboor = m_level.GetActorAt(m_layer,
                         m_globalCellID.y + ActorBase.Neighbour[idDir, 1],
                         m_globalCellID.x + ActorBase.Neighbour[idDir, 0]
                        ) as BtmBlockElectric;
                    if (electricNeighboor != null && electricNeighboor.ElectricState == eElectricState.Uncharged)
                        electricNeighboor.CheckLinks();
                }
        }
    }

    protected override void TacUpdate()
    {
        base.TacUpdate();

        if (m_bCanToggle)
        {
            m_toggleTimeElapsed += BtmTime.frozenDeltaTime;
            if (m_toggleTimeElapsed > ToggleFreq)
            {
                // Subtracting keeps the overshoot. With ToggleFreq 2 and the elapsed time reaching
                // 2.1, the state toggles and 0.1 carries into the next period.
                m_toggleTimeElapsed -= ToggleFreq;
                _toggleElectricalState();
            }
        }
    }
}
