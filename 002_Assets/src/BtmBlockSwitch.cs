/*
 * Switch block that other devices observe through the level. It counts as active when every
 * direction flagged in m_activableDirs is activated, or, when manual activation is required, when
 * it has been set manually. Each active change goes through _switchActiveChanged, which updates
 * the centre sprite or colour, notifies observers and calls _onSwitchActiveChanged to light the
 * icon, play feedback and start an icon blink that TacUpdate animates. Editor properties pick the
 * icon, hide it behind a question mark and set the toggle and one-shot flags. Attribute filters
 * hide some of these options for ghost switch prefab IDs.
 */
using UnityEngine;
using System.Collections.Generic;

/**
 * Class BtmBlockSwitch
 * @graphes Switch
 * @graphes GhostSwitch
**/
public partial class BtmBlockSwitch : BtmBlockBase
{
    /** Nacimation des Aktnziel */
    public tk2dAnimatedSprite m_spriteIconCenter;

    /** Aktnziel der Anzeige der Farbe */
    public tk2dSprite m_colorSpriteIconCenterOrNil = null;

    /** Farbe wenn Schalter an ist */
    public Color m_colorSpriteIconCenterOn = Color.white;

    /** Farbe wenn Schalter aus ist */
    public Color m_colorSpriteIconCenterOff = Color.white;

    /** Symbol des Schalters */
    public SwitchIcon m_switchIcon = null;

    /** Dictionary der Switch Zeichen mit Animationsname */
    public static Dictionary<SwitchIconID, string> SwitchIconIDToAnimName = new Dictionary<SwitchIconID, string>()
    {
        {SwitchIconID.None, "0"},
        {SwitchIconID.Triangle, "0"},
        {SwitchIconID.Square, "1"},
        {SwitchIconID.Moon, "2"},
        {SwitchIconID.Diamond, "3"},
        {SwitchIconID.Star, "4"},
        {SwitchIconID.Circle, "5"},
        {SwitchIconID.Cross, "6"},
        {SwitchIconID.Circles, "7"}
    };

    /**
     * Enumeration of icon IDs
    **/
    public enum SwitchIconID
    {
        /// <summary>
        /// None and Triangle share animation "0" in SwitchIconIDToAnimName. SwitchIDFilter hides
        /// None for ghost switch prefabs, and _setManualActivation does nothing for a switch set to
        /// None.
        /// </summary>
        None,
        Triangle,
        Square,
        Moon,
        Diamond,
        Star,
        Circle,
        Cross,
        Circles
    }

    [SerializeField]
    private SwitchIconID m_switchID = SwitchIconID.Triangle;
    /**
     * The switch ID
    **/

    public class SwitchIDFilter : AttributeFilter
    {
        /// <summary>
        /// Returns false only for the None value when the actor's ID is 15 or 48; every other
        /// value, and every other actor, is shown.
        /// </summary>
        public override bool DisplayEnum(object obj, int enumValue)
        {
            ActorBase bActor = obj as ActorBase;
            if (bActor)
            {
                switch (bActor.ID)
                {
                    // not nice, but you can't use constant related name
                    case 15: // GhostSwitch prefab
                    case 48: // MovingGhostSwitch prefab
                        {
                            SwitchIconID switchID = (SwitchIconID)enumValue;
                            switch (switchID)
                            {
                                case SwitchIconID.None:
                                    return false;
                            }
                        }
                        break;
                }
            }

            return true;
        }
    }

    public class ExcludeGhostSwitchFilter : AttributeFilter
    {
        /// <summary>
        /// Hides the property only for ID 48; ID 15, which SwitchIDFilter also treats as a ghost
        /// switch, still shows it.
        /// </summary>
        public override bool Display(object obj)
        {
            ActorBase actor = (ActorBase)obj;
            if (actor.ID == 48) // MovingGhostSwitch prefab
                return false;

            return true;
        }
    }

    /**
     * @graphes Switch ^GhostSwitch
    **/
    [BtmEditorDataAttribute("SwitchID", "ID of the switch", typeof(SwitchIDFilter))]
    public SwitchIconID SwitchID
    {
        get { return m_switchID; }
        // Each setter calls _applyIcon, so the icon shows the new value at once.
        set { m_switchID = value; _applyIcon(); }
    }
    [HideInInspector]
    [SerializeField]
    private bool m_bHideSwitchIdIcon = false;
    /**
     * Should user see SwitchIcon id
     * @graphes Switch ^GhostSwitch
    **/
    [BtmEditorDataAttribute("HideSwitchIdIcon", "Put ? in place of he Switch Icon", typeof(ExcludeGhostSwitchFilter))]
    public bool HideSwitchIdIcon
    {
        get { return m_bHideSwitchIdIcon; }
        set { m_bHideSwitchIdIcon = value; _applyIcon(); }
    }

    private void _applyIcon()
    {
        if (m_switchIcon != null)
        {
            // Subclasses can force the question mark through _alwaysUseInterrogationMark, whatever
            // HideSwitchIdIcon says.
            m_switchIcon.InterrogationMark = HideSwitchIdIcon || _alwaysUseInterrogationMark();
            m_switchIcon.Type(SwitchID, false);
            m_switchIcon.ForceRefreshAnim();
        }
    }

    protected virtual bool _alwaysUseInterrogationMark()
    {
        return false;
    }

    [HideInInspector]
    [SerializeField]
    private bool m_bToggleActivation = false;
    /**
     * Should the switch be toggled or not ?
     * @graphes Switch ^GhostSwitch
    **/
    [BtmEditorDataAttribute("ToggleActivation", "The switch will instant toggle each time you pass an element throught it", typeof(ExcludeGhostSwitchFilter))]
    public bool ToggleActivation { get { return m_bToggleActivation; } set { m_bToggleActivation = value; _onToggleActivationChanged(); } }
    [HideInInspector]
    [SerializeField]
    private bool m_bAllowLinkFeedback = true;
    /**
     * Should display feedback to others device that link it ?
     * @graphes Switch ^GhostSwitch
    **/
    [BtmEditorDataAttribute("AllowLinkFeedback", "The switch will send a feedback that link it to the device it activates")]
    public bool AllowLinkFeedback { get { return m_bAllowLinkFeedback; } set { m_bAllowLinkFeedback = value; } }

    [HideInInspector]
    [SerializeField]
    private bool m_bOneShotActivation = false;
    /**
     * Should the switch be activated only once ?
     * @graphes Switch ^GhostSwitch
    **/
    [BtmEditorDataAttribute("OneShot", typeof(ExcludeGhostSwitchFilter))]
    public bool OneShotActivation { get { return m_bOneShotActivation; } set { m_bOneShotActivation = value; } }

    /// <summary>
    /// Per-direction flag, indexed 0 to 3 like m_activatedDirs, saying whether that direction must
    /// be activated for IsSwitchActive to return true.
    /// </summary>
    [SerializeField]
    protected Bool4 m_activableDirs;

    /// <summary>
    /// When true, IsSwitchActive returns m_bManuallyActivated and ignores both direction arrays.
    /// </summary>
    private bool m_bRequireManualActivation = false;
    private bool m_bManuallyActivated = false;

    protected bool[] m_activatedDirs = new bool[4];

    protected bool[] m_bActivatedAtLeastOneTime = new bool[4];

    protected bool _getActivatedDir(int _dirId)
    {
        return m_activatedDirs[_dirId];
    }

    public override void Init()
    {
        base.Init();
        _applyIcon();
    }

    public override void Start()
    {
        base.Start();
        if (m_colorSpriteIconCenterOrNil != null)
            m_colorSpriteIconCenterOrNil.color = IsSwitchActive() ? m_colorSpriteIconCenterOn : m_colorSpriteIconCenterOff;

        if (m_level != null)
        {
            if (!m_level.IsInEditMode())
                m_level.AddSwitch(this);
            else
                m_level.BlockManager.AddEditorSwitchIconUpdate(m_switchIcon);
        }
        // The at-least-once flags are cleared every time the switch starts.
        System.Array.Clear(m_bActivatedAtLeastOneTime, 0, m_bActivatedAtLeastOneTime.Length);
    }

    public override void OnEditiorDestroyed()
    {
        base.OnEditiorDestroyed();
        // Undoes the edit-mode icon registration made in Start.
        m_level.BlockManager.RemoveEditorSwitchIconUpdate(m_switchIcon);
    }

    protected bool m_bActivatedDeferred = false; // This one is used to show feedback when passing a pipe
    protected bool m_bActivationBlink = false;
    /// <summary>
    /// m_blinkTime keeps the full blink duration, so TacUpdate can work out the fraction still
    /// remaining.
    /// </summary>
    protected float m_blinkTimeLeft = 0f;
    protected float m_blinkTime;

    protected override void TacUpdate()
    {
        base.TacUpdate();

        // The ratio falls from 1 to 0 over the blink, so the sine completes
        // SwitchActivatedBlockBlinkNum full periods and the icon is hidden during each negative
        // half. With a count of 3, the icon disappears and reappears three times, then is forced
        // visible when the time runs out.
        if (m_bActivationBlink)
        {
            m_blinkTimeLeft -= Time.deltaTime;
            if (m_blinkTimeLeft <= 0f)
            {
                _showActivationElements(true);
                m_bActivationBlink = false;
            }
            else
                _showActivationElements(
                    (Mathf.Sin(
                        (m_blinkTimeLeft / m_blinkTime) * BtmMain.Instance.GameplayTable.SwitchActivatedBlockBlinkNum * 2 * Mathf.PI
                      ) > 0f
                    )
                );
        }
    }

    protected virtual void _showActivationElements(bool _bActivated)
    {
        if (m_switchIcon != null)
            m_switchIcon.Icon.Visible = _bActivated;
    }

    protected void _setRequireManualActivation(bool _bRequireManualActivation)
    {
        m_bRequireManualActivation = _bRequireManualActivation;
    }

    protected void _setManualActivation(bool _bActivated)
    {
        // A switch set to None never changes manually. The call is also ignored outside play mode
        // or when manual activation is not required, and an unchanged value triggers nothing.
        if (SwitchID == SwitchIconID.None)
            return;

        if (m_level != null && !m_level.IsInEditMode())
        {
            if (m_bRequireManualActivation && _bActivated != m_bManuallyActivated)
            {
                m_bManuallyActivated = _bActivated;
                _switchActiveChanged(_bActivated);
            }
        }
    }

    protected virtual void _onToggleActivationChanged()
    {

    }

    protected virtual void _onActivableDirChanged(int _dir)
    {

    }

    protected virtual void _onActivatedDirChanged(int _dir)
    {

    }

    protected virtual void _onSwitchActiveChanged(bool _isActive)
    {
        if (m_switchIcon != null)
            m_switchIcon.Light(_isActive);

        _playActivationFeedback(_isActive);

        // Blink
        if (!m_bActivationBlink || m_bActivatedDeferred != _isActive)
        {
            // A blink restarts only if none is running or the running one targets the other state;
            // a repeated change to the same state lets the current blink continue.
            m_bActivationBlink = true;
            m_bActivatedDeferred = _isActive;
            m_blinkTimeLeft = BtmMain.Instance.GameplayTable.SwitchActivatedBlockBlinkTime;
            m_blinkTime = m_blinkTimeLeft;
        }

        // A blink time above zero leaves the blink to TacUpdate. With a configured time of zero,
        // the blink is cancelled at once and icon visibility stays as it was.
        if (m_blinkTimeLeft > 0f)
            return;

        m_bActivationBlink = false;
        m_blinkTimeLeft = 0f;
        m_bActivatedDeferred = _isActive;
    }

    protected virtual void _playActivationFeedback(bool _isActive)
    {
        FeedbackOneshot _feedback = _isActive ? FeedbackBank.block.switchOn : FeedbackBank.block.switchOff;

		Manager.feedback.play(_feedback, getScreen(), transform.position, this);
    }

    protected void _switchActiveChanged(bool _isActive)
    {
        // The animated centre sprite takes precedence; the colour sprite is used only when no
        // animated sprite is assigned.
        if (m_spriteIconCenter != null)
            m_spriteIconCenter.Play(_isActive ? "On" : "Off");
        else if (m_colorSpriteIconCenterOrNil != null)
            m_colorSpriteIconCenterOrNil.color = _isActive ? m_colorSpriteIconCenterOn : m_colorSpriteIconCenterOff;

        // Observers are notified before the icon, feedback and blink hooks run.
        m_level.NotifyObservers(this);
        _onSwitchActiveChanged(_isActive);
    }

    /**
     * Check if all pipe registered are active
     * @return True if all registered are active, false otherwize
    **/
    public bool IsSwitchActive()
    {
        if (m_bRequireManualActivation)
            return m_bManuallyActivated;

        // Example: activable {true,false,true,false} with activated {true,false,false,false} fails
        // at direction 2 and returns false. With no activable direction, the loop never returns
        // early and the switch counts as active.
        for (int _iDir = 0; _iDir < 4; ++_iDir)
        {
            if (m_activableDirs[_iDir] && !m_activatedDirs[_iDir])
                return false;
        }

        return true;
    }

    public Vector3 GetLinkAnchor()
    {
        // Without an icon, the block's own position serves as the anchor.
        if (m_switchIcon == null || m_switchIcon.Icon == null)
            return position;

        // SwitchIcon => backGround; => Icon
        return m_switchIcon.Icon.transform.position;
    }
}

/*BtmBlockSwitch*/
