/*
 * Keeps per-frame pointer state for two inputs and decides which control scheme supplies it. In
 * Touch mode the position comes from the mouse and the two inputs are mouse buttons 0 and 1. In
 * Classic mode the action profile's move axis drives a virtual cursor, which is kept inside the
 * level's playable area and eased onto the nearest grid cell when idle, while the interact and
 * reject actions act as the two buttons. update must be called from outside once per frame: it
 * settles the scheme, then the position, then the button edges and the double-tap count, and every
 * property reads what it stored. The same state feeds UICamera through IMouseOrGamepad, and a
 * stack of listeners lets the most recently pushed one claim input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class BtmInputManager : MonoBehaviour, IMouseOrGamepad
{
    private const int inputCount = 2; // first and second mouse or multitouch

    /// <summary>
    /// Index 0 is the primary input and 1 the secondary. Down is sampled in update, and the
    /// just-down and just-up flags are true only in the frame where down changes.
    /// </summary>
    private readonly bool[] m_bInputDownLast = new bool[inputCount];
    private readonly bool[] m_bInputDown = new bool[inputCount];
    private readonly bool[] m_bInputJustDown = new bool[inputCount];
    private readonly bool[] m_bInputJustUp = new bool[inputCount];


    private Vector3 m_inputPosition;
    private Vector3 m_inputWorldPositionLast;
    private Vector3 m_inputWorldPosition;
    private Vector3 m_inputHudPosition;

    /// <summary>
    /// The count of presses that each came within m_maxDelayBetweenTouchCombo seconds of the one
    /// before, that count as it was at the previous update, and the seconds since the last press or
    /// reset.
    /// </summary>
    private int m_touchComboLast;
    private int m_touchCombo;
    private float m_delayTouch;
    private const float m_maxDelayBetweenTouchCombo = 0.5f;
    private const float targetFramerate = 60f;

    private List<BtmInputListener> m_listenerPriorities = new List<BtmInputListener>(10);
    private BtmInputListener m_maxPrioListener;

    public BtmInputProfile defaultMouseProfile;
    public BtmInputProfile defaultGamepadProfile;


    private bool _paused;
    private bool _pausedThisFrame;
    private int _forcePausedFrame;

    /// <summary>
    /// UICamera reads clicks and pointer position through these members, so in Classic mode the
    /// interact and reject actions and the virtual cursor stand in for the mouse.
    /// </summary>
    bool IMouseOrGamepad.GetMouseButton(int _index)
    {
        return isInputDown(_index);
    }

    bool IMouseOrGamepad.GetMouseButtonUp(int _index)
    {
        return isInputJustUp(_index);
    }

    bool IMouseOrGamepad.GetMouseButtonDown(int _index)
    {
        return isInputJustDown(_index);
    }

    Vector2 IMouseOrGamepad.mousePosition
    {
        get { return m_inputPosition; }
    }

    protected void Awake()
    {
        init();
    }

    protected void OnEnable()
    {
        init();
    }

    /// <summary>
    /// Runs on both Awake and OnEnable, so every enable registers the globals again and
    /// re-initializes both profiles.
    /// </summary>
    private void init()
    {
        Manager.input = this;
        UICamera.mouseInterface = this;
        loadProfile();
    }

    public BtmInputProfile mouseProfile { get; private set; }
    public BtmInputProfile gamepadProfile { get; private set; }

    /// <summary>
    /// Manager.action follows the current control scheme; any scheme other than Touch or Classic
    /// throws.
    /// </summary>
    private void loadProfile()
    {
        defaultMouseProfile.init(_isGamepad: false);
        defaultGamepadProfile.init(_isGamepad: true);

        mouseProfile = defaultMouseProfile;
        gamepadProfile = defaultGamepadProfile;

        switch (controlScheme)
        {
            case ControlScheme.Touch:
                Manager.action = mouseProfile;
                break;
            case ControlScheme.Classic:
                Manager.action = gamepadProfile;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    private BtmCamera MainCamera
    {
        get { return BtmMain.Instance.MainCamera; }
    }

    public bool InputDown
    {
        get { return m_bInputDown[0]; }
    }

    public bool InputJustDown
    {
        get { return m_bInputJustDown[0]; }
    }

    public bool InputJustUp
    {
        get { return m_bInputJustUp[0]; }
    }

    public bool InputUp
    {
        get { return !m_bInputDown[0]; }
    }

    /// <summary>
    /// True only in the update where the press count goes from 1 to 2. For example, press once and
    /// press again 0.3 s later, and the second press's frame reports a double.
    /// </summary>
    public bool InputJustDoubleDown
    {
        get { return (m_touchCombo == 2 && m_touchComboLast == 1); }
    }
    
    public bool isInputDown(int _index)
    {
        return m_bInputDown[_index];
    }
    
    public bool isInputJustDown(int _index)
    {
        return m_bInputJustDown[_index];
    }

    public bool isInputJustUp(int _index)
    {
        return m_bInputJustUp[_index];
    }

    public Vector3 InputWorldPosition
    {
        get { return m_inputWorldPosition; }
    }

    public float InputWorldPositionX
    {
        get { return m_inputWorldPosition.x; }
    }

    public float InputWorldPositionY
    {
        get { return m_inputWorldPosition.y; }
    }

    public float InputHudPositionX
    {
        get { return m_inputHudPosition.x; }
    }

    public float InputHudPositionY
    {
        get { return m_inputHudPosition.y; }
    }

    public float InputWorldPositionDeltaX
    {
        get { return m_inputWorldPosition.x - m_inputWorldPositionLast.x; }
    }

    public float InputWorldPositionDeltaY
    {
        get { return m_inputWorldPosition.y - m_inputWorldPositionLast.y; }
    }


    public Vector3 InputScreenPosition
    {
        get { return m_inputPosition; }
    }

    public float InputScreenPositionX
    {
        get { return m_inputPosition.x; }
    }

    public float InputScreenPositionY
    {
        get { return m_inputPosition.y; }
    }

    /// <summary>
    /// returns true if we are not busy with other listeners or if this is the one listening
    /// </summary>
    public bool CanListen(BtmInputListener _listener)
    {
        return m_maxPrioListener != null ? _listener == m_maxPrioListener : true;
    }

    public int ListenerCount { get { return m_listenerPriorities.Count; } }
    public InputListenerType ListenerType { get { return m_maxPrioListener != null ? m_maxPrioListener.Type : InputListenerType.Unknown; } }

    /// <summary>
    /// The listener pushed last gets priority. Null and already pushed listeners are ignored, so
    /// pushing an existing listener again does not bring it back to the top.
    /// </summary>
    public void PushListener(BtmInputListener _listener)
    {
        if (_listener != null && !m_listenerPriorities.Contains(_listener))
        {
            m_listenerPriorities.Add(_listener);
            m_maxPrioListener = _listener;
        }
    }

    /// <summary>
    /// After a removal, priority passes to the most recently pushed listener still on the list, or
    /// to none when the list is empty. Removing an unknown listener changes nothing.
    /// </summary>
    public void RemoveListener(BtmInputListener _listener)
    {
        if (m_listenerPriorities.Remove(_listener))
        {
            int index = m_listenerPriorities.Count - 1;
            m_maxPrioListener = index >= 0 ? m_listenerPriorities[index] : null;
        }
    }

    /// <summary>
    /// Reports true while either the lasting flag or the one-frame flag is set; the setter only
    /// changes the lasting flag.
    /// </summary>
    public bool paused
    {
        get { return _paused || _pausedThisFrame; }
        set { _paused = value; }
    }

    /// <summary>To be called in Update(), forces _pauseThisFrame to true until next update so it is not overwritten when InputManager is updated</summary>
    public bool pausedThisFrame
    {
        // Setting false has no effect; only update in a later frame clears the flag. Set in frame
        // 100, it survives an update in frame 100 and is cleared by the update in frame 101.
        set
        {
            if (value == true)
            {
                _pausedThisFrame = true;
                _forcePausedFrame = Time.frameCount;
            }
        }
    }

    public void update(float _deltaTime)
    {
        if (_forcePausedFrame < Time.frameCount)
            _pausedThisFrame = false;

        // The scheme is settled first so that the position and the button states below come from
        // the same scheme within one frame.
        updateControlScheme();
        Vector3 mousePosition;
        switch (controlScheme)
        {
            case ControlScheme.Touch:
            {
                mousePosition = clampToScreenBounds(Input.mousePosition);
                break;
            }
            case ControlScheme.Classic:
            {
                mousePosition = getClassicInputPosition();
                break;
            }
            default:
                throw new ArgumentOutOfRangeException();
        }

        updateInputPosition(mousePosition);

        // Edges are computed against the states saved here, so a second call to update in the same
        // frame would clear the just-down and just-up flags.
        for (int i = 0; i < inputCount; i++)
        {
            m_bInputDownLast[i] = m_bInputDown[i];
        }

        m_touchComboLast = m_touchCombo;

        switch (controlScheme)
        {
            case ControlScheme.Touch:
            {
                m_bInputDown[0] = Input.GetMouseButton(0);
                m_bInputDown[1] = Input.GetMouseButton(1);
                break;
            }
            case ControlScheme.Classic:
            {
                m_bInputDown[0] = Manager.action.interact.isPressed;
                m_bInputDown[1] = Manager.action.reject.isPressed;
                break;
            }
            default:
                throw new ArgumentOutOfRangeException();
        }

        for (int i = 0; i < inputCount; i++)
        {
            m_bInputJustDown[i] = (m_bInputDown[i] && !m_bInputDownLast[i]);
            m_bInputJustUp[i] = (!m_bInputDown[i] && m_bInputDownLast[i]);
        }

        // A press that comes within 0.5 s of the last press or reset raises the count, and 0.5 s
        // without a press sets it back to 0. The timer grows by _deltaTime on every call, the
        // press frame included.
        if (InputJustDown)
        {
            if (m_delayTouch < m_maxDelayBetweenTouchCombo)
                ++m_touchCombo;

            m_delayTouch = 0f;
        }
        else if (m_delayTouch > m_maxDelayBetweenTouchCombo)
        {
            m_delayTouch = 0f;
            m_touchCombo = 0;
        }

        m_delayTouch += _deltaTime;
    }

    /// <summary>
    /// The old world position is saved first because the world-position delta properties measure
    /// the change from it.
    /// </summary>
    private void updateInputPosition(Vector3 _screenPosition)
    {
        m_inputWorldPositionLast = m_inputWorldPosition;
        m_inputPosition = _screenPosition;

        m_inputWorldPosition = MainCamera.m_MainCamera.ScreenToWorldPoint(m_inputPosition);

        /// due to some limitations, the hud camera sees the same place the shader camera does (because of the way we use renderTexture)
        /// we convert a position with the shader camera than get it back in hud camera space
        m_inputHudPosition = BtmMain.Instance.MainCamera.m_HudCamera.ScreenToWorldPoint(m_inputPosition) - MainCamera.m_HudCamera.transform.position;
    }

    public bool isInMenu { get { return Manager.mainMenu != null || Manager.ingameMenu != null || Manager.levelEnd != null; } }

    /// <summary>
    /// Leaving the paused state arms a wait, so a stick still held from the pause does not move the
    /// cursor until it is released.
    /// </summary>
    public bool classicPaused
    {
        get
        {
            return _classicPaused;
        }
        set
        {
            if (_classicPaused == value) return;

            _classicPaused = value;
            if (!_classicPaused)
            {
                // just became not paused again, wait for releasing axis
                classicWaitForAxisRelease = true;
            }
        }
    }

    /// <summary>
    /// The Classic cursor stays where it is while paused, or while it is waiting for the move input
    /// to be released.
    /// </summary>
    private Vector3 getClassicInputPosition()
    {
        if (classicPaused)
            return m_inputPosition;

        if (classicWaitForAxisRelease)
        {
            if (Manager.action.isMove)
                return m_inputPosition;

            classicWaitForAxisRelease = false;
        }

        Vector2 axis = Manager.action.moveRaw;
        bool hasMove = !axis.approx(Vector2.zero);
        Vector3 pos = m_inputPosition;
        // Speed is in screen heights per second: axis (1, 0) at classicSpeed 10, 60 fps and a
        // 1080-pixel screen moves 10 * 1080 / 60 = 180 pixels per frame.
        if (hasMove)
            pos = m_inputPosition + (Vector3) (axis*classicSpeed*Time.deltaTime*Screen.height);

        BtmLevel level = BtmMain.Instance ? BtmMain.Instance.Level : null;
        // With no level loaded or a menu open, the cursor is only kept on screen and no cell
        // centering runs.
        if (level == null || isInMenu)
        {
            classicCenterOnCellTimer = 0f;
            return clampToScreenBounds(pos);
        }

        Vector2 playableMin;
        Vector2 playableMax;
        level.CurrentScreen.getPlayableBounds(out playableMin, out playableMax);

        Vector2 worldPos = screenToWorld(pos);

        // bound input pos to bounds of play area
        worldPos.x = Mathf.Max(worldPos.x, playableMin.x + 0.01f);
        // The bounds are inset by 0.01 on each side so the point stays strictly inside the
        // playable area.
        worldPos.x = Mathf.Min(worldPos.x, playableMax.x - 0.01f);
        worldPos.y = Mathf.Max(worldPos.y, playableMin.y + 0.01f);
        worldPos.y = Mathf.Min(worldPos.y, playableMax.y - 0.01f);

        pos = worldToScreen(worldPos);

        if (hasMove)
        {
            classicCenterOnCellTimer = 0f;
            return pos;
        }

        // Centering starts only after the input has been idle for classicCenterOnCellDelay
        // seconds, and any movement restarts that wait.
        classicCenterOnCellTimer += Time.deltaTime;
        if (classicCenterOnCellTimer < classicCenterOnCellDelay)
            return pos;

        // time to center on cell

        // center on cell
        BtmCellID cellID = BtmGridUtil.GetCellID(worldPos.x, worldPos.y);
        Vector2 cellPos = BtmGridUtil.SnapToGrid(cellID);
        // Moves a fraction of the remaining distance each frame, scaled by 60 * deltaTime. With
        // smooth 0.1 at 60 fps, a point 0.2 units from the cell centre moves 0.02 toward it.
        worldPos = worldPos + (cellPos - worldPos)*classicCenterOnCellSmooth*Time.deltaTime*targetFramerate;

        return worldToScreen(worldPos);
    }

    /// <summary>
    /// Puts the cursor on the centre of the given cell at once, and the next update takes that spot
    /// as the last world position, so its delta starts from the cell.
    /// </summary>
    public void teleportClassicInput(BtmCellID _cell)
    {
        if (controlScheme != ControlScheme.Classic)
        {
            Debug.LogWarning("controlScheme must be Classic");
            return;
        }

        Vector2 worldPos = BtmGridUtil.SnapToGrid(_cell);
        updateInputPosition(worldToScreen(worldPos));
    }

    private Vector3 worldToScreen(Vector2 _worldPos)
    {
        return MainCamera.m_MainCamera.WorldToScreenPoint(_worldPos);
    }

    private Vector3 screenToWorld(Vector2 _screenPos)
    {
        return MainCamera.m_MainCamera.ScreenToWorldPoint(_screenPos);
    }

    private Vector3 clampToScreenBounds(Vector3 _screenPos)
    {
        _screenPos.x = Mathf.Clamp(_screenPos.x, 0f, Screen.width);
        _screenPos.y = Mathf.Clamp(_screenPos.y, 0f, Screen.height);

        return _screenPos;
    }

    #region ControlScheme

    public ControlScheme controlScheme { get; private set; }
    private bool isConfiguringGamepad;
    public static Action onControlSchemeChange;

    /// <summary>
    /// While configuring, automatic scheme switching is off and the scheme is held at Touch. A
    /// successful end switches to Classic; otherwise Touch is kept.
    /// </summary>
    public void startGamepadConfiguration()
    {
        isConfiguringGamepad = true;
        setControlScheme(ControlScheme.Touch);
    }

    public void endGamepadConfiguration(bool _success)
    {
        if (_success)
        {
            setControlScheme(ControlScheme.Classic);
        }
        isConfiguringGamepad = false;
    }

    public float classicSpeed = 10f;
    public float classicCenterOnCellDelay = 0.1f;
    public float classicCenterOnCellSmooth = 0.1f;
    private float classicCenterOnCellTimer = 0f;
    private bool _classicPaused;
    private bool classicWaitForAxisRelease = false;

    private static bool anyTouchInput
    {
        get { return Input.GetMouseButton(0) || Input.GetMouseButton(1); }
    }

    private bool anyClassicInput
    {
        get { return gamepadProfile.anyButtonThatChangeControlScheme; }
    }

    /// <summary>
    /// Switches only when one kind of input is active and the other is not, so pressing both
    /// changes nothing. The disable-gamepad setting forces Touch on every call.
    /// </summary>
    public void updateControlScheme()
    {
        if (isConfiguringGamepad) 
            return;

        if (Manager.settings.data.disableGamepad)
        {
            setControlScheme(ControlScheme.Touch);
            return;
        }

        switch (controlScheme)
        {
            case ControlScheme.Touch:
                if (anyClassicInput && !anyTouchInput)
                    setControlScheme(ControlScheme.Classic);
                break;
            case ControlScheme.Classic:
                if (anyTouchInput && !anyClassicInput)
                    setControlScheme(ControlScheme.Touch);
                break;
        }
    }

    /// <summary>
    /// Does nothing when the scheme is unchanged, so subscribers to onControlSchemeChange are told
    /// only of a real change, and only after Manager.action points to the new profile.
    /// </summary>
    private void setControlScheme(ControlScheme _newScheme)
    {
        if (controlScheme == _newScheme)
            return;

        controlScheme = _newScheme;
        switch (controlScheme)
        {
            case ControlScheme.Classic:
                Debug.Log("switch to ControlScheme.Classic");
                controlScheme = ControlScheme.Classic;
                Manager.action = gamepadProfile;
                if (onControlSchemeChange != null)
                    onControlSchemeChange();
                break;
            case ControlScheme.Touch:
                Debug.Log("switch to ControlScheme.Touch");
                controlScheme = ControlScheme.Touch;
                Manager.action = mouseProfile;
                if (onControlSchemeChange != null)
                    onControlSchemeChange();
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    #endregion
}
