/*
 * Drives the game's main orthographic camera and its HUD camera. It sizes the view to a level's
 * playable screen, places the viewport, moves between level screens, fades a full-screen sprite,
 * shakes, and saves and restores its own state. Init must run before Update because Update reads
 * m_main and the cached transforms. Each Update runs the current state's delegate, applies pending
 * viewport changes, recomputes the world bounds and checks for a resize, and LateUpdate then
 * advances the fade. Every centering call ends in _center, which either snaps the camera or enters
 * CS_ScreenTransition; leaving that state tells the level to change screen. While the camera is
 * not idle it blocks input, and Load stores a screen that Unpause applies later.
 */
using UnityEngine;
using System.Collections;

public class BtmCamera : MonoBehaviour, IInputBlocker, IArchivable
{
	/// <summary>
	/// Picks which centering routine CenterOnItemWithScreenTickness dispatches to; None leaves the
	/// camera where it is.
	/// </summary>
	public enum eFollowType
	{
		None = 0,
		Screen_HalfScreen = 1,
		CenterOnScreen = 2,
		GlobalBounds = 3,
		GlobalBoundsOrNulScreens = 4,
	}
	
    /// <summary>
    /// Fade callback. _onLeaveState clears the field before invoking it, so each callback fires at
    /// most once per fade and may safely start another fade.
    /// </summary>
    public delegate void OnFadeDone();

	public Camera m_MainCamera;
	public Camera m_HudCamera;
	public Camera m_EditorInGameMenuCamera;
	public Camera m_CursorCamera;
	public Camera m_EditorCamera;
    public TestVignetting m_Vignettage;

	public GameObject m_FadeSprite;

	public DockBar m_PrefabDockBar;
	public BtmEditorMiniMap m_editorMinimap;
	public BtmEditorGrid m_editorGrid;
	
    /// <summary>
    /// Fraction of the screen height the main viewport uses. The property setter clamps it to [0.1,
    /// max], and _adjustViewport may lower it when the matching width is too wide.
    /// </summary>
    [HideInInspector][SerializeField] protected float m_viewportPercHeight = 1.0f;
    [HideInInspector][SerializeField] protected float m_maxViewportPercHeight = 0.9f;
    [HideInInspector][SerializeField] protected float m_maxViewportPercWidth = 0.95f;
	[SerializeField][HideInInspector] protected AnimationCurve m_animCurve;
    /// <summary>
    /// Derived in _adjustViewport from the height fraction and the aspects; it is not serialized.
    /// </summary>
    protected float m_viewportPercWidth = 1.0f;
	/// <summary>
	/// Dirty flag set by the viewport setters and consumed once in Update, so several changes in
	/// one frame cost a single _adjustViewport.
	/// </summary>
	protected bool m_bApplyChangePercHeight = false;

    /// <summary>
    /// Subtracted from both the level width and height in _adjustSize before the orthographic size
    /// is computed.
    /// </summary>
    [HideInInspector][SerializeField] protected float m_bordersOffset = 0;
    /// <summary>
    /// Added only when writing the transform; m_mainPosition always holds the position without this
    /// offset.
    /// </summary>
    [HideInInspector][SerializeField] protected Vector2 m_camOffset = Vector2.zero;

	/// <summary>
	/// Only CS_Idle leaves input unblocked. CS_ScreenTransition installs _updateScreenTransition as
	/// the per-frame delegate, and CS_CenterFade has no delegate and lasts until the fade-out
	/// callback.
	/// </summary>
	protected enum CameraState
	{
		CS_Idle = 0,
		CS_ScreenTransition = 1,
		CS_CenterFade = 2,
	}

	public BtmCamera()
	{
	}

	public Camera InGameCamera
	{
		get { return m_MainCamera; }
	}

	public Camera HudGameCamera
	{
		get { return m_HudCamera; }
	}


	//
	// LiveEdited Variable
	//

    [BtmEditorLiveTweakData("TestCameraFadeOut", null)]
    public bool TestCameraFadeOut
	{
		// The getter always returns false and the setter ignores its value, so any assignment from
		// the tweak UI runs a one-second black fade.
		get { return false; }
		set { FadeOut(1.0f, null); }
	}
	
    [BtmEditorLiveTweakData("TestCameraFadeIn", null)]
 	public bool TestCameraFadeIn
	{
		get { return false; }
		set { FadeIn(1.0f, null); }
	}
	
    [BtmEditorLiveTweakData("MoveAccel", null)]
    public AnimationCurve MoveAcceleration
	{
		// Remaps the eased transition progress in _updateScreenTransition; when null, the
		// sine-eased value is used directly.
		get
		{
			return m_animCurve;
		}
		set
		{
			m_animCurve = value;
		}
	}

    [BtmEditorLiveTweakData("ViewportPercHeight", null)]
    public float ViewportPercHeight
    {
        get { return m_viewportPercHeight; }
        set
        {
            m_viewportPercHeight = value;
            // Example: with max 0.9, setting 1.0 stores 0.9 and setting 0.05 stores 0.1; the new
            // value applies on the next Update.
            m_viewportPercHeight = Mathf.Clamp(m_viewportPercHeight, 0.1f, m_maxViewportPercHeight);
			m_bApplyChangePercHeight = true;
		}
	}
	[BtmEditorLiveTweakData("MaxViewportPercHeight", null)]
    public float MaxViewportPercHeight
    {
        get { return m_maxViewportPercHeight; }
        set
        {
            m_maxViewportPercHeight = value;
            m_maxViewportPercHeight = Mathf.Clamp(m_maxViewportPercHeight, 0.1f, 1.0f);
            // Re-runs the height setter so the current height is clamped against the new maximum,
            // e.g. height 0.9 with max lowered to 0.8 becomes 0.8.
            this.ViewportPercHeight = m_viewportPercHeight;
		}
	}
	[BtmEditorLiveTweakData("MaxViewportPercWidth", null)]
    public float MaxViewportPercWidth
    {
        get { return m_maxViewportPercWidth; }
        set
        {
            m_maxViewportPercWidth = value;
            m_maxViewportPercWidth = Mathf.Clamp(m_maxViewportPercWidth, 0.1f, 1.0f);
			m_bApplyChangePercHeight = true;
		}
	}

    [BtmEditorLiveTweakData("BorderOffset", null)]
    public float BorderOffset
    {
        get { return m_bordersOffset; }
        set
        {
            m_bordersOffset = value;
            // Resizes at once only when a level is loaded; otherwise the value waits for the next
            // AdjustSize.
            if (m_main != null && m_main.Level != null)
            {
                this.AdjustSize(m_main.Hud, m_main.Level.PlayableScreenW, m_main.Level.PlayableScreenH);
            }
        }
    }

    [BtmEditorLiveTweakData("CamOffset", null)]
    public Vector2 CamOffset
    {
        get { return m_camOffset; }
        set
        {
            if (m_camOffset != value)
            {
                m_camOffset = value;
                Vector3 pos = m_mainPosition;
                // Zeroing the cached position makes _setMainPosition see a change, so the
                // transform is rewritten with the new offset even though the logical position is
                // unchanged.
                m_mainPosition = Vector3.zero;
                this._setMainPosition(pos);
            }
        }
    }

    public Color AmbiantColor
    {
        // The vignette colour serves as the ambient colour; screen transitions lerp it between
        // screens.
        get { return m_Vignettage.color; }
        set { m_Vignettage.color = value; }
    }
	//
	// Implements MonoBehaviour
	//
	
	// Use this for initialization
	public void Awake()
	{
		// Keeps the fade sprite hidden until a fade activates it.
		m_FadeSprite.SetActive(false);
	}
	// Update is called once per frame
	public void Update()
	{
		// Order matters: the state delegate moves the camera first, so the bounds recomputed below
		// and used by Contains reflect this frame's view.
		this._updateDependingState();
		this._updateDebug();
        if (m_bApplyChangePercHeight)
        {
			m_bApplyChangePercHeight = false;
            this._adjustViewport();
        }
		this._recomputeBounds();
		
		this._checkResize();
	}
	
	private void _checkResize()
	{
		// Reads m_main, so it depends on Init. AdjustSize runs whenever the camera's pixel size
		// differs from the values captured in Start.
		if (m_main.Level != null)
		{
			if (
				pixelWidth != m_MainCamera.pixelWidth ||
				pixelHeight != m_MainCamera.pixelHeight)
			{
				AdjustSize(m_main.Hud, m_main.Level.PlayableScreenW, m_main.Level.PlayableScreenH);
			}
		}
	}
	// Update is called after Update
	public void LateUpdate()
	{
		// Runs after every Update, so the fade alpha is set after this frame's camera moves.
		this._updateFade();
	}
	
	private void Start()
	{
		// Baseline pixel size that _checkResize compares against.
		pixelWidth = m_MainCamera.pixelWidth;
		pixelHeight = m_MainCamera.pixelHeight;
	}
	
	// 
	// Public methods
	//
	public void Init(BtmMain _btmMain)
	{
		// Caches the transform and logical position that _setMainPosition later writes to.
		m_mainTransform = m_MainCamera.transform;
        m_mainPosition = m_mainTransform.position;

		m_hudTransform = m_HudCamera.transform;
		Vector3 pos = m_hudTransform.position;
		pos.x = -17.0f;
		pos.y = -11.0f;
		m_hudTransform.position = pos;

		m_main = _btmMain;
		// Level aspect used for every half-width computation below; _adjustSize does not update
		// it.
		m_mainAspect = m_MainCamera.aspect;

		this._recomputeBounds();
	}
	
	//
	// Protected methods
	//
	// fade system
	private eFadeState m_fadeState;
	/// <summary>
	/// Counts down from m_timeMaxInState, and their ratio drives the sprite alpha.
	/// </summary>
	private float m_timeLeftInState;
	private float m_timeMaxInState;
	private OnFadeDone m_fadeInDone;
	private Color m_fadeInColor;
	private OnFadeDone m_fadeOutDone;
	private Color m_fadeOutColor;
	/// <summary>
	/// Set once time runs out, so the final alpha is drawn for one frame before the state returns
	/// to None and the callback fires.
	/// </summary>
	private bool m_stopFadeNextFrame;
	protected enum eFadeState
	{
		None = 0,
		FadingIn = 1,
		FadingOut = 2,
	}
	protected bool _goToState(eFadeState _state, bool _bForce)
	{
		// With _bForce the current state is left even when it equals the target, so a second
		// FadeIn during a fade-in first fires the earlier callback and then installs the new one.
		// Returns true when a transition happened.
		if (_bForce || m_fadeState != _state)
		{
			eFadeState oldState = m_fadeState;
			eFadeState newState = _state;
			m_fadeState = _state;
			this._onLeaveState(oldState);
			if (newState == _state)
			{
				this._onEnterState(_state);
			}
			
			return true;
		}
		return false;	
	}
	protected void _onLeaveState(eFadeState _state)
	{
		switch (_state)
		{
			case eFadeState.FadingIn:
				// Without a callback the sprite stays active with its last colour, so a finished
				// fade-in with no callback leaves the screen covered.
				if (m_fadeInDone != null)
				{
					OnFadeDone onFadeInDone = m_fadeInDone;
					// Cleared and the sprite hidden before the call, so a callback that starts a
					// new fade (as _onCenterFadeInDone does) reactivates the sprite and keeps its
					// own callback.
					m_fadeInDone = null;
					m_FadeSprite.SetActive(false);
					onFadeInDone();
				}
				break;
			case eFadeState.FadingOut:
				if (m_fadeOutDone != null)
				{
					OnFadeDone onFadeOutDone = m_fadeOutDone;
					m_fadeOutDone = null;
					m_FadeSprite.SetActive(false);
					onFadeOutDone();
				}
				break;
		}
	}
	protected void _onEnterState(eFadeState _state)
	{
		m_stopFadeNextFrame = false;
	}
	protected void _updateFade()
	{
		if (m_fadeState == eFadeState.None)
		{
			return;
		}
		
		// Goes from 1 at the start to 0 at the end; a zero duration gives 0, the end value.
		// Example: 1 s fade with 0.25 s left gives 0.25, so a fade-in alpha is Lerp(a, 0, 0.25) =
		// 0.75a.
		float percDone = m_timeMaxInState > 0 ? m_timeLeftInState / m_timeMaxInState : 0.0f;
		Color col = m_FadeSprite.renderer.material.color;
		switch (m_fadeState)
		{
			case eFadeState.FadingIn:
				// Fade-in raises alpha from 0 to the colour's alpha, covering the screen.
				col.a = Mathf.Lerp(m_fadeInColor.a, 0.0f, percDone);
			break;
			case eFadeState.FadingOut:
				// Fade-out lowers alpha from the colour's alpha to 0, uncovering the screen.
				col.a = Mathf.Lerp(0.0f, m_fadeOutColor.a, percDone);
			break;
		}
		m_FadeSprite.renderer.material.color = col;
		if (m_stopFadeNextFrame)
		{
			m_stopFadeNextFrame = false;
			// Forced transition to None runs _onLeaveState, which fires the pending callback one
			// frame after the last timed step.
			this._goToState(eFadeState.None, true);
		}
		else
		{
			m_timeLeftInState -= Time.deltaTime;
			// Clamps to zero so the flagged final frame draws exactly the end value.
			if (m_timeLeftInState < 0)
			{
				m_stopFadeNextFrame = true;
				m_timeLeftInState = 0.0f;
			}
		}
	}
	public void FadeIn(float _time = 1, OnFadeDone _fadeCallback = null)
	{
		// Defaults to a one-second fade to black.
		this.FadeIn(_time, _fadeCallback, Color.black);
	}
    public void FadeIn(float _time, OnFadeDone _fadeCallback, Color _color)
	{
		// special case
		// no transition
		if (_time <= 0)
		{
			// A zero or negative time sets the sprite straight to the full colour; the fade then
			// ends after two updates.
			this._goToState(eFadeState.FadingIn, true);
			this._initFadingIn(_time, _fadeCallback, _color);
			return;
		}
		
		if (this._goToState(eFadeState.FadingIn, true))
		{
			this._initFadingIn(_time, _fadeCallback, _color);
		}
	}
    protected void _initFadingIn(float _time, OnFadeDone _fadeCallback, Color _color)
	{
		m_stopFadeNextFrame = false;
		// Both timers use the same value, so percDone starts at 1.
		m_timeLeftInState = m_timeMaxInState = _time;
		m_FadeSprite.SetActive(true);
		m_fadeInColor = _color;
		if (_time > 0)
		{
			// For timed fades the sprite starts from _color.a(0); the first _updateFade overwrites
			// the alpha anyway.
			m_FadeSprite.renderer.material.color = _color.a(0);
		}
		else
		{
			m_FadeSprite.renderer.material.color = _color;
		}
		// Set after _goToState, so the callback fired on leaving was the previous fade's one.
		m_fadeInDone = _fadeCallback;
	}
    public void FadeOut(float _time = 1, OnFadeDone _fadeCallback = null)
	{
		this.FadeOut(_time, _fadeCallback, Color.black);
	}
    public void FadeOut(float _time, OnFadeDone _fadeCallback, Color _color)
	{
		// special case
		// no transition
		if (_time <= 0)
		{
			this._goToState(eFadeState.FadingOut, true);
			this._initFadingOut(_time, _fadeCallback, _color);
			return;
		}
		
		if (this._goToState(eFadeState.FadingOut, true))
		{
			this._initFadingOut(_time, _fadeCallback, _color);
		}		
	}
    protected void _initFadingOut(float _time, OnFadeDone _fadeCallback, Color _color)
	{
		m_stopFadeNextFrame = false;
		m_timeLeftInState = m_timeMaxInState = _time;
		m_FadeSprite.SetActive(true);
		m_fadeOutColor = _color;
		// Starts fully at the fade colour and _updateFade lowers the alpha to zero.
		m_FadeSprite.renderer.material.color = _color;
		m_fadeOutDone = _fadeCallback;
	}
	
	// camera moves
	public bool Idle()
	{
		return m_state == CameraState.CS_Idle;
	}

	public float HudWidth
	{
		// orthographicSize is half the view height, so the full width is 2 × size × aspect in
		// world units.
		get { return 2 * m_HudCamera.orthographicSize * m_HudCamera.aspect; }
	}
	
	public float HudHeight
	{
		get { return 2 * m_HudCamera.orthographicSize; }
	}
	
	public float GetHudDepth(int _depthId)
	{
		// Places HUD elements just past the near plane, each id 0.0001 farther. Example: near 0.3
		// and id 5 give 0.4005.
		return m_HudCamera.nearClipPlane + 0.1f + _depthId * 0.0001f;
	}
	
	public void AddChildHud(Transform _tr)
	{
		// Parenting to the HUD camera makes the element move with it.
		_tr.parent = m_hudTransform;
	}
	
	public void _centerCamera(float _x, float _y)
	{
		// Immediate move with no transition, screen change or ambient update.
		this._setMainPosition(_x, _y);
	}

	public void GetMinMaxVisibleCell(out int _minLi, out int _minCo, out int _maxLi, out int _maxCo)
	{
		// Uses the world positions of viewport corners (0,0) and (1,1) computed fresh, not the
		// cached worldMin and worldMax.
		Vector3 worldMin = m_MainCamera.ScreenToWorldPoint(
			m_MainCamera.ViewportToScreenPoint(Vector3.zero)
			);
		
		Vector3 worldMax = m_MainCamera.ScreenToWorldPoint(
			m_MainCamera.ViewportToScreenPoint(Vector3.one)
			);

		BtmGridUtil.GetCellID(worldMin.x, worldMin.y, out _minLi, out _minCo);
		BtmGridUtil.GetCellID(worldMax.x, worldMax.y, out _maxLi, out _maxCo);
		// Only the minimum indices are clamped at zero; the maximum may exceed the grid, so
		// callers must bound it.
		if (_minLi < 0)
		{
			_minLi = 0;
		}
		if (_minCo < 0)
		{
			_minCo = 0;
		}
	}
	
	public Vector3 ScreenToWorldPoint(Vector3 _screenPoint)
	{
		return m_MainCamera.ScreenToWorldPoint(_screenPoint);
	}

	public bool MainCameraContains(float _screenx, float _screeny)
	{
		Rect rcPixels = m_MainCamera.pixelRect;
		// Edges are inclusive, so a point on the pixel rect border counts as inside.
		if (rcPixels.xMin <= _screenx && _screenx <= rcPixels.xMax &&
		    rcPixels.yMin <= _screeny && _screeny <= rcPixels.yMax)
		{
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// World-space view corners refreshed every Update and on every position change; Contains reads
	/// them.
	/// </summary>
	private Vector3 worldMin;
	private Vector3 worldMax;
	
	private void _recomputeBounds()
	{
		worldMin = m_MainCamera.ScreenToWorldPoint(
			m_MainCamera.ViewportToScreenPoint(Vector3.zero)
			);
		
		worldMax = m_MainCamera.ScreenToWorldPoint(
			m_MainCamera.ViewportToScreenPoint(Vector3.one)
			);
	}
	
	public bool Contains(float _x, float _y)
	{
		// Strict comparisons: a point exactly on the view edge counts as outside.
		if (worldMin.x < _x && worldMin.y < _y && 
			worldMax.x > _x && worldMax.y > _y)
		{
			return true;
		}
		return false;
	}
	
	public void AdjustSize(BtmHud _hud, int _screenW, int _screenH)
	{
		this._adjustSize(_hud, _screenW, _screenH);
	}
	protected void _adjustSize(BtmHud _hud, int _screenW, int _screenH)
	{
		bool bKeepAspect = false;
		
		// The sizing below only makes sense for an orthographic camera, so perspective is switched
		// off.
		if (!m_MainCamera.isOrthoGraphic)
		{
			m_MainCamera.orthographic = true;
		}
		
		float screenw = 1.0f * _screenW;
		float screenh = 1.0f * _screenH;
		
		// compute screen size based on level width and height
		screenw -= m_bordersOffset * 1.0f;
		screenh -= m_bordersOffset * 1.0f;
		
		// Unzoomed half height; CenterOnItem and Zoomed use it as their reference.
		m_initialHalfOrthoSize = screenh * 0.5f;
        if (bKeepAspect)
		{
			m_MainCamera.orthographicSize = m_initialHalfOrthoSize;
			
			float wantedaspect = (screenw) / (screenh);
			m_MainCamera.aspect = wantedaspect;
			
			m_mainAspect = wantedaspect;
			
			m_marginLeftRight = 0;
			m_marginUpDown = 0;
			m_marginLeftRightPerc = 1.0f;
			m_marginUpDownPerc = 1.0f;
            ViewportPercHeight = m_viewportPercHeight;
        }
		else
		{
			// Uses the camera's pixel size, which depends on the viewport rect set by
			// _adjustViewport.
			float ratioScreen = ((float)m_MainCamera.pixelWidth) / ((float)m_MainCamera.pixelHeight);
			float ratioLevel = screenw / screenh;
			
			// two cases
			// if level.height only fits, then we need to resize the camera for the width 
			if (ratioLevel > ratioScreen)
			{
				m_initialHalfOrthoSize = (screenw / ratioScreen) * 0.5f;
			}
			
			m_MainCamera.orthographicSize = m_initialHalfOrthoSize;
		}
		
		this._onAdjustSizeDone();
	}
	protected void _onAdjustSizeDone()
	{
        // move ambiant color to be just in front of the camera
        Vector3 pos = m_Vignettage.transform.localPosition;
        // Places the vignette quad half a unit beyond the near plane so it renders in front of the
        // level.
        pos.z = m_MainCamera.nearClipPlane + 0.5f;
        m_Vignettage.transform.localPosition = pos;
        // change ambiant color rectangle size to be larger than the camera rectangle
        // cheap way to have a vignette when moving the camera
        float size = 1.01f * m_MainCamera.orthographicSize;
        Vector3 sc = m_Vignettage.scale;
        sc.x = size * m_MainCamera.aspect;
        sc.y = size * 2.0f;
        m_Vignettage.scale = sc;
	    }
	protected void _adjustViewport()
	{
        // Nothing is adjusted until the HUD camera is assigned.
        if (m_HudCamera == null)
        {
            return;
        }

        // adjust viewport
		Rect rc = Rect.MinMaxRect(0, 0, 1, 1);
        rc.height = m_viewportPercHeight; 
		float aspectScreen = 1.0f * Screen.width / (1.0f * Screen.height);
		float wantedAspect = aspectScreen;
        float wantedHeight = m_viewportPercHeight;
		// Width fraction chosen so the viewport's pixel aspect equals the level aspect. Example:
		// height 0.9, level aspect 2.0 and screen 1.778 give 0.9 × 2 / 1.778 = 1.0125.
		float wantedWidth = wantedHeight * m_mainAspect / wantedAspect;
		m_viewportPercWidth = wantedWidth;
		rc.width = m_viewportPercWidth;
		// check if viewportwidth < m_maxViewportPercWidth
		if (m_viewportPercWidth > m_maxViewportPercWidth)
		{
			// fit the width and resize the viewporperc height
			float initialratio = m_viewportPercWidth / m_viewportPercHeight;
			m_viewportPercWidth = m_maxViewportPercWidth;
			m_viewportPercHeight = m_viewportPercWidth / initialratio;
            rc.height = m_viewportPercHeight;
            rc.width = m_viewportPercWidth;
			}
		float remainingMarginH = m_maxViewportPercHeight - rc.height;
		// Centers horizontally. Vertically, Unity's viewport origin is bottom-left, so the top
		// margin is half the unused height below the max. Example: h 0.844 and max 0.9 give y =
		// 0.156 - 0.028 = 0.128.
		rc.x = (1.0f - rc.width) * 0.5f;
		rc.y = ((1.0f - rc.height) - remainingMarginH * 0.5f);
		

		m_MainCamera.rect = rc;
    }
	
	protected void _displayScreenInfo()
	{
		float aspectScreen = 1.0f * Screen.width / (1.0f * Screen.height);

		Debug.Log("Screen aspect " + aspectScreen);
		Debug.Log(
			"Screen w: " + Screen.width + 
			" h: " + Screen.height + 
			" aspect: " + aspectScreen);
		
		
		Debug.Log(
			"Hud w: " + m_HudCamera.pixelWidth + 
			" h: " + m_HudCamera.pixelHeight + 
			" aspect: " + m_HudCamera.aspect);
	}

	
	private bool bCenteringAllowed = true; // a varibale to tell camera not to update when game screen is not displayed anymore!
	public bool CenteringAllowed
	{
		get
		{
			return this.bCenteringAllowed;
		}
		set
		{
			this.bCenteringAllowed = value;
		}
	}
	
	public void CenterOnItemWithScreenTickness(eFollowType _type, BtmLevel _level, float _itemx, float _itemy, float _speed)
	{
		// While disabled, every follow type is ignored.
		if (!this.bCenteringAllowed)
		{
			return;
		}
		switch (_type)
		{
			case eFollowType.None:
				break;
			case eFollowType.CenterOnScreen:
				this._centerOnScreen(_level, _itemx, _itemy, _speed);
				break;
			case eFollowType.Screen_HalfScreen:
				this._halfScreenMove(_level, _itemx, _itemy, _speed);
				break;
			case eFollowType.GlobalBounds:
				this._centerOnItemWithGlobalBounds(_level, _itemx, _itemy, _speed, false);
				break;
			case eFollowType.GlobalBoundsOrNulScreens:
				this._centerOnItemWithGlobalBounds(_level, _itemx, _itemy, _speed, true);
				break;
		}
	}
	
	protected void _centerOnItemWithGlobalBounds
		(BtmLevel _level, float _itemx, float _itemy, float _speed, bool _bCollideNulScreens
		)
	{
		float finalx = _itemx;
		float finaly = _itemy;
		
		float halfscreenh = m_MainCamera.orthographicSize;
		float halfscreenw = m_mainAspect * halfscreenh;

		// The margin fractions are 1.0 unless changed, which keeps the full view rectangle.
		halfscreenh *= m_marginUpDownPerc;
		halfscreenw *= m_marginLeftRightPerc;

		float itemx = _itemx;
		float itemy = _itemy;

		Vector2 levelmin = _level.BoundMin;
		Vector2 levelmax = _level.BoundMax;
		
	
	    // if item bbox is outside level, bring item bbox closer to inside
		float tlitemx = itemx - halfscreenw;
		float tlitemy = itemy - halfscreenh;
		float britemx = itemx + halfscreenw;
		float britemy = itemy + halfscreenh;
		
		if (_bCollideNulScreens)
		{
			// Lets the level adjust levelmin and levelmax for the given camera rectangle before
			// the clamp.
			_level.UpdateBoundsByCollidingEmptyScreens(
				ref levelmin, ref levelmax, tlitemx, tlitemy, britemx, britemy);
		}
		

		// Shifts the center so the rectangle enters the bounds. Example: levelmin.x 0, half width
		// 16 and item x 10 give a left edge of -6, so finalx becomes 16.
		if (tlitemx < levelmin.x)
		{
			finalx += (levelmin.x - tlitemx);
		}
		else if (britemx > levelmax.x)
		{
			finalx -= (britemx - levelmax.x);
		}
		
		if (tlitemy < levelmin.y)
		{
			finaly += (levelmin.y - tlitemy);
		}
		else if (britemy > levelmax.y)
		{
			finaly -= (britemy - levelmax.y);
	    }
	
	    // do another computation time to really ensure the full resulting rect is within the bounds
		tlitemx = finalx - halfscreenw;
		tlitemy = finaly - halfscreenh;
		if (tlitemx < levelmin.x)
		{
			finalx += (levelmin.x - tlitemx);
		}
		if (tlitemy < levelmin.y)
		{
			finaly += (levelmin.y - tlitemy);
		}
		
		this._center(finalx, finaly, _speed);
	}
	
	protected void _centerOnScreen(BtmLevel _level, float _itemx, float _itemy, float _speed)
	{
	}

	protected void _halfScreenMove(BtmLevel _level, float _itemx, float _itemy, float _speed)
	{
		// Probes one unit to each side; a probe leaving the current screen makes it ask the level
		// for the neighbouring screen in that direction.
		BtmLevelScreen screen = _level.GetScreenAtSafe(_itemx, _itemy);
		
		BtmLevelScreen rightScreen = null;
		BtmLevelScreen leftScreen = null;
		BtmLevelScreen upScreen = null;
		BtmLevelScreen downScreen = null;

		// if playerx is on the center, then left and right
		int mult = 1;
		float deltax = mult * 1.0f;
		
		// Right is tested before left and up before down, so at most one neighbour per axis is
		// looked up.
		if ( !screen.Contains(_itemx + deltax, _itemy))
		{
			rightScreen = _level.GetNeighbourScreen(screen, 1, 0);
		}
		else if ( !screen.Contains(_itemx - deltax, _itemy))
		{
			leftScreen = _level.GetNeighbourScreen(screen, -1, 0);
		}

		if ( !screen.Contains(_itemx, _itemy + deltax))
		{
			upScreen = _level.GetNeighbourScreen(screen, 0, 1);
		}
		else if ( !screen.Contains(_itemx, _itemy - deltax))
		{
			downScreen = _level.GetNeighbourScreen(screen, 0, -1);
		}
		
		// if no right/left/top/down screen => center on center wanted screen
		if ((leftScreen == null) && (rightScreen == null) &&
		    (upScreen == null) && (downScreen == null))
		{
			this.CenterOnItem(screen, _itemx, _itemy, true, true, _speed);
			return;
		}
		
		bool bCollideLeftRight = (rightScreen != null || leftScreen != null);
		bool bCollideUpDown = (upScreen != null || downScreen != null);
		// An axis with a neighbouring screen follows the item freely; the other axis stays
		// clamped.
		this.CenterOnItem(screen, _itemx, _itemy, !bCollideLeftRight, !bCollideUpDown, _speed);
	}
	
	public void CenterOnItem(
		BtmLevelScreen _screen, 
		float _itemx, float _itemy, 
		bool _bCollideWithScreenBordersLeftRight, bool _bCollideWithScreenBordersUpDown,
		float _speed)
	{
		float finalx = _itemx;
		float finaly = _itemy;
		
		if (_bCollideWithScreenBordersLeftRight || _bCollideWithScreenBordersUpDown)
		{
			float halfscreenh = m_MainCamera.orthographicSize;
			float halfscreenw = m_mainAspect * halfscreenh;
			
			// The screen rectangle uses the unzoomed half size around the screen center, while the
			// camera rectangle uses the current size.
			float halfscreenhminimal = m_initialHalfOrthoSize;
			float halfscreenwminimal = m_mainAspect * halfscreenhminimal;
			
			
		    // if item bbox is outside level, bring item bbox closer to inside
			float itemx = _itemx;
			float itemy = _itemy;
		
			// base on top left corner of camera and level
			float cx, cy;
			_screen.GetCenterPos(out cx, out cy);
			// A negative value means the camera's left (or bottom) edge passes the screen's.
			// Example: cx 0, minimal half width 16, zoomed half width 8 and item -12 give -4, so
			// finalx becomes -8.
			float tminwitemx = itemx - halfscreenw - (cx - halfscreenwminimal);
			float tminwitemy = itemy - halfscreenh - (cy - halfscreenhminimal);
			// When not zoomed the two half sizes are equal, so any in-screen item clamps the
			// camera back to the screen center.
			float bmaxwitemx = (cx + halfscreenwminimal) - (itemx + halfscreenw);
			float bmaxwitemy = (cy + halfscreenhminimal) - (itemy + halfscreenh);
			
			if (_bCollideWithScreenBordersLeftRight)
			{
				if (tminwitemx < 0)
				{
					finalx -= (tminwitemx);
				}
				else if (bmaxwitemx < 0)
				{
					finalx += (bmaxwitemx);
				}
			}
			
			if (_bCollideWithScreenBordersUpDown)
			{
				if (tminwitemy < 0)
				{
					finaly -= (tminwitemy);
				}
				else if (bmaxwitemy < 0)
				{	
					finaly += (bmaxwitemy);
				}
			}
		}
		
		
		this._center(finalx, finaly, _speed);
	}
	
	protected void _center(float _x, float _y, float _speed)
	{
		// _speed is seconds per world unit. Example: a distance of 32 at speed 0.02 gives a 0.64 s
		// transition. A speed of zero or less snaps without a screen change.
		if (_speed > 0)
		{
			m_helperPosFrom = m_mainPosition;
			m_helperPosTo = m_helperPosFrom;
			
			m_helperPosTo.x = _x;
			m_helperPosTo.y = _y;
			
			float lengthTo = Vector3.Distance(m_helperPosTo, m_helperPosFrom);
			float timeTransition = lengthTo * _speed;
			m_helperTimeStart = timeTransition;
			m_helperTimeLeft = timeTransition;
			BtmLevelScreen targetScreen = m_main.Level.GetScreenAtSafe(_x, _y);
			// With no screen at the target, the helper colours keep the values from the previous
			// transition.
			if (targetScreen != null)
			{
				m_helperAmbiantFrom = this.AmbiantColor;
				m_helperAmbiantTo = targetScreen.AmbiantColor;
			}
			
			if(m_helperPosTo != m_helperPosFrom)
            {
                // Listeners are told about the screen change before the move begins; the level
                // switches screens when the transition state is left.
                BtmLevel.onScreenChanging(BtmMain.Instance.Level.CurrentScreen, targetScreen);
                this._playMoveFeedback();
                _gotoState(CameraState.CS_ScreenTransition);
            }
            else
            {
                // Zero distance: no transition state, only an immediate set to the current
                // position.
                this._centerCamera(m_helperPosFrom.x, m_helperPosFrom.y);
			}
		}
		else
		{
			this._centerCamera(_x, _y);
		}
	}
	
    private void _playMoveFeedback()
    {
        FeedbackOneshot moveFeedback = null;
        // Chooses the camera-move one-shot by the level's ground skin, falling back to the generic
        // one; it plays only if the bank entry exists.
        switch (BtmMain.Instance.Level.GroundSkin)
        {
            case BtmBlockPalette.PaletteSlot.VoidMecanic:
                moveFeedback = FeedbackBank.gui.guiCameraMoveMecanic;
                break;
            case BtmBlockPalette.PaletteSlot.VoidWater:
                moveFeedback = FeedbackBank.gui.guiCameraMoveWater;
                break;
            case BtmBlockPalette.PaletteSlot.VoidSlime:
                moveFeedback = FeedbackBank.gui.guiCameraMoveSlime;
                break;
            default:
                moveFeedback = FeedbackBank.gui.guiCameraMoveGeneric;
                break;
        }
        if (moveFeedback != null)
            Manager.feedback.play(moveFeedback, null, Vector3.zero, null);
    }
	public void CenterOnScreen(BtmLevelScreen _nextScreen, float _time = 0.0f)
	{
		// Timed moves start from the transform position and let the transition end change the
		// screen. Instant moves set position and colour and change the screen right away.
		if (_time > 0)
		{
			float cx, cy;
			_nextScreen.GetCenterPos(out cx, out cy);
			
			Transform mainTransform = m_MainCamera.transform;
			m_helperPosFrom = mainTransform.position;
			m_helperPosTo = m_helperPosFrom;
			
			m_helperPosTo.x = cx;
			m_helperPosTo.y = cy;
			
			m_helperTimeStart = _time;
			m_helperTimeLeft = _time;
			m_helperAmbiantFrom = this.AmbiantColor;
			m_helperAmbiantTo = _nextScreen.AmbiantColor;
			
			BtmLevel.onScreenChanging(BtmMain.Instance.Level.CurrentScreen, _nextScreen);
			
			_gotoState(CameraState.CS_ScreenTransition);
		}
		else
		{
			float cx, cy;
			_nextScreen.GetCenterPos(out cx, out cy);
			this._centerCamera(cx, cy);
			this.AmbiantColor = _nextScreen.AmbiantColor;
			m_main.Level.ChangeScreen(_nextScreen, true);
		}
	}
	public void RefreshAmbiantColor(BtmLevelScreen _screen)
	{
		this.AmbiantColor = _screen.AmbiantColor;
	}
	
	//
	// Camr state system
	protected CameraState m_state;
	protected void _gotoState(CameraState _state)
	{
		// Repeating the current state does nothing. Otherwise the old state's leave runs, then the
		// new state's enter, and only then is m_state assigned.
		if (_state != m_state)
		{
			this._onLeaveState(m_state);
			this._onEnterState(_state);
			m_state = _state;
		}
	}
	protected void _onEnterState(CameraState _state)
	{
		switch (_state)
		{
			case CameraState.CS_ScreenTransition:
				// The per-state delegate is what Update runs each frame through
				// _updateDependingState.
				m_updateDelegate = new UpdateStateDelegate(this._updateScreenTransition);
				break;
			default:
				m_updateDelegate = null;
				break;
		}
	}
	protected void _onLeaveState(CameraState _state)
	{
		switch (_state)
		{
			case CameraState.CS_ScreenTransition:
				// Leaving a transition makes the level switch to the screen under the target
				// position, so Idle after a move always follows the screen change.
				if (m_main.Level != null)
				{
					BtmLevelScreen screen = m_main.Level.GetScreenAtSafe(m_helperPosTo.x, m_helperPosTo.y);
					m_main.Level.ChangeScreen(screen, false);
				}
				break;
		}
	}

	public bool Zoomed()
	{
		// Exact float comparison against the unzoomed half height set by _adjustSize.
		return m_MainCamera.orthographicSize != m_initialHalfOrthoSize;
	}
	
	//
	// Fonction rappel, update activee ou non
	//
	protected delegate void UpdateStateDelegate();
	protected void _updateDebug()
	{
	}
	
    /// <summary>
    /// Transition parameters shared by _center, CenterOnScreen and _updateScreenTransition, and
    /// archived by Save and Load.
    /// </summary>
    protected float m_helperTimeLeft = 0;
    protected float m_helperTimeStart = 0;
    protected Vector3 m_helperPosTo = Vector3.zero;
    protected Vector3 m_helperPosFrom = Vector3.zero;
    protected Color m_helperAmbiantFrom = Color.white;
    protected Color m_helperAmbiantTo = Color.white;
    protected void _updateFollow()
	{
		// only when state is idle
		if ((m_main.Level != null) &&
		    (m_state == CameraState.CS_Idle) &&
	        (this.m_MainCamera.orthographicSize < m_initialHalfOrthoSize))
		{
		    this.CenterOnItem(m_main.Level.CurrentScreen, m_main.Level.Player.x, m_main.Level.Player.y, true, true, 0);
		}
	}

	//
	// Fonction rappel, update activee ou non
	//
	protected UpdateStateDelegate m_updateDelegate;
	protected void _updateDependingState()
	{
		if (m_updateDelegate != null)
        {
			m_updateDelegate();
		}
	}
	
	// translate to speend playerx, playery
	protected void _updateScreenTransition()
	{
		// perc runs from 1 down to 0; the sine eases it, e.g. a raw 0.5 becomes sin(π/4) ≈ 0.707.
		m_helperTimeLeft -= Time.deltaTime;
		if (m_helperTimeLeft < 0)
		{
			m_helperTimeLeft = 0;
		}
		
		float perc = m_helperTimeLeft / m_helperTimeStart;
		perc = Mathf.Sin(perc * 0.5f * Mathf.PI);
		float acceleratedPerc = m_animCurve != null?m_animCurve.Evaluate(perc):perc;
		// Lerp runs from target to start, so perc 1 gives the start position and 0 the target; the
		// curve shapes only the position.
		this._setMainPosition(Vector3.Lerp(m_helperPosTo, m_helperPosFrom, acceleratedPerc));
		this.AmbiantColor = Color.Lerp(m_helperAmbiantTo, m_helperAmbiantFrom, perc);
		if (m_helperTimeLeft <= 0)
		{
			// Snaps the colour to the target and returns to Idle, which triggers the level's
			// screen change.
			this.AmbiantColor = m_helperAmbiantTo;
			this._gotoState(CameraState.CS_Idle);
		}
	}
	//
	// Screen functions
	//
	protected void _setMainPosition(float _x, float _y)
	{
        // Keeps the current depth.
        this._setMainPosition(_x, _y, m_mainPosition.z);
	}
	protected void _setMainPosition(Vector3 _position)
	{
        this._setMainPosition(_position.x, _position.y, _position.z);
    }
    protected void _setMainPosition(float _x, float _y, float _z)
	{
        // Writes only on change. The transform gets the position plus the camera offset, and the
        // bounds are refreshed at once so Contains matches the new view in the same frame.
        if (m_mainPosition.x != _x || m_mainPosition.y != _y || m_mainPosition.z != _z)
        {
            m_mainPosition.x = _x;
            m_mainPosition.y = _y;
            m_mainPosition.z = _z;
            m_mainPositionOffseted = m_mainPosition;
            m_mainPositionOffseted.x += this.m_camOffset.x * 1.0f;
            m_mainPositionOffseted.y += this.m_camOffset.y * 1.0f;
            m_mainTransform.position = m_mainPositionOffseted;
            this._recomputeBounds();
        }
    }
	
    protected float m_marginLeftRight;
    protected float m_marginUpDown;
    /// <summary>
    /// Scale the half sizes in _centerOnItemWithGlobalBounds; 1.0 keeps the full view.
    /// </summary>
    protected float m_marginLeftRightPerc = 1.0f;
    protected float m_marginUpDownPerc = 1.0f;
    protected Transform m_mainTransform;
    protected Vector3 m_mainPosition;
    protected Vector3 m_mainPositionOffseted;
    protected Transform m_hudTransform;
    protected float m_initialHalfOrthoSize;
    protected float m_mainAspect = 1.0f;
	protected BtmMain m_main;
	
	//
	// It has to be change when used with several Camera
	//
	private float pixelWidth;
	private float pixelHeight;
	
	public bool IsScreenPointOverlap(float _screenx, float _screeny, Transform _tr, float _width, float _height)
	{
        // Position relative to the HUD camera, in HUD world units.
        Vector3 pos = _tr.position - m_hudTransform.position;
        float h = m_HudCamera.orthographicSize;
        float w = m_HudCamera.orthographicSize * m_HudCamera.aspect;
        // Maps the pixel to [-w, w] × [-h, h]; Lerp clamps, so points beyond the HUD pixel size
        // map to its edge. Example: width 1600, size 9 and aspect 16/9 turn x 1200 into 8.
        float xperc = _screenx / m_HudCamera.pixelWidth;
        float yperc = _screeny / m_HudCamera.pixelHeight;
        _screenx = Mathf.Lerp(-w, w, xperc);
        _screeny = Mathf.Lerp(-h, h, yperc); 
        float diffx = pos.x - _screenx;
        diffx *= diffx;
        float diffy = pos.y - _screeny;
        diffy *= diffy;
        // Per-axis squared test equal to |dx| < width/2 and |dy| < height/2, so it checks a
        // rectangle, not a circle.
        if (diffx < _width * _width * 0.25f &&
            diffy < _height * _height * 0.25f)
        {
            return true;
        }
        return false;
    }
	
	public void CenterCameraOnScreenContaining(float _x, float _y)
	{
        BtmLevelScreen targetScreen = m_main.Level.GetScreenAtSafe(_x, _y);
        BtmLevelScreen curScreen = m_main.Level.CurrentScreen;
		// Without a target or current screen the camera jumps under a fade instead of scrolling.
		if (targetScreen == null || curScreen == null)
		{
			this._centerFade();
			return;
		}
		
		if (targetScreen == curScreen)
		{
			return;
		}

		int diffx = Mathf.Abs(targetScreen.ID.x - curScreen.ID.x);
		int diffy = Mathf.Abs(targetScreen.ID.y - curScreen.ID.y);
		// Scrolls only to a screen directly adjacent on one axis. Example: from (2,3), (3,3) and
		// (2,4) scroll, while (3,4) and (4,3) fall through to the fade.
		if (diffx == 1 || diffy == 1)
		{
			if (diffx * diffy == 0)
			{
				float cx, cy;
				targetScreen.GetCenterPos(out cx, out cy);
                this.CenterOnItemWithScreenTickness(
					eFollowType.GlobalBoundsOrNulScreens,
                    m_main.Level, 
					cx, cy,
                    BtmMain.Instance.GameplayTable.CameraScreenSpeedTransition);
				return;
			}
		}
		this._centerFade();
	}

	protected void _centerFade()
	{
		// CS_CenterFade blocks input for the whole chain: a 0.1 s fade-in, a snap to the player's
		// screen, a 0.1 s fade-out, then Idle.
		_gotoState(CameraState.CS_CenterFade);
		FadeIn(0.1f, _onCenterFadeInDone);
	}
	protected void _onCenterFadeInDone()
	{
        // Runs while the screen is covered, so the snap and screen change are hidden.
        BtmLevelScreen screen = m_main.Level.GetScreenAtSafe(m_main.MainPlayer.x, m_main.MainPlayer.y);
		if (screen != null)
		{
			this.CenterOnScreen(screen, 0.0f);
		}
		
		FadeOut(0.1f, _onCenterFadeOutDone);
	}
	
	protected void _onCenterFadeOutDone()
	{
		_gotoState(CameraState.CS_Idle);
	}
	
	private iTween shakeTween;
	private Vector3 shakeStartPosition;
	public void Shake(CameraEffectOneshot _profile, float _sourcex, float _sourcey)
	{
		// Shakes from sources outside the current view are ignored.
		if (!Contains(_sourcex, _sourcey))
		{
			return;
		}
		
		// if already in shake
		// copy transform position and restart from real start position
		if(shakeTween)
		{
			// A running shake is stopped and the camera restored to its recorded start, so
			// overlapping shakes do not drift the camera.
			Destroy(shakeTween);
			shakeTween = null;
			this.m_MainCamera.transform.position = this.shakeStartPosition;
		}
		else
		{
			this.shakeStartPosition = this.m_MainCamera.transform.position;
		}
		GameObject go = this.m_MainCamera.gameObject;
		Hashtable param = new Hashtable();
		param.Add("amount", _profile.shakeValue);
		param.Add("time", _profile.timeShake);
		iTween.ShakePosition(go, param);
		// Keeps the tween so the next Shake can find and stop it.
		shakeTween = iTween.LastTweenLaunched;
	}

	public void ReturnToPsychobot()
	{
		// Recenters on the player's screen, then makes this camera the level's only declared input
		// blocker.
		BtmMain.Instance.MainCamera.CenterCameraOnScreenContaining(m_main.MainPlayer.x, m_main.MainPlayer.y);
		if (m_main.Level != null)
		{
			m_main.Level.HideCenterCamButton();
			m_main.Level.ClearInputBlocker();
            m_main.Level.DeclareInputBlocker(this);
		}
	}
	//
	// IInputBlocker implements
	//
	public bool IsBlockingInput()
	{
		// Input is blocked during screen transitions and fade-centering.
		return (m_state != CameraState.CS_Idle);
	}
	
	
	//
	// IArchivable
	//
	bool m_bReturnToPsyButtonRequestBeforeLoad = false;
	public bool useArchive
	{
		get
		{
			return true;
		}
	}
	public System.Type archiveType
	{
		get
		{
			return typeof(FrameArchive);
		}
	}
	public int sizeOf
	{
		get
		{
			return FrameArchive.sizeOf;
		}
	}
	
	private class FrameArchive
	{
		public static int sizeOf
		{
			get
			{
				// Counts position, state, two times, two vectors and two colours as 20 four-byte
				// values, plus one pointer for the screen reference.
				return 20 * sizeof(float) + System.IntPtr.Size;
			}
		}
		internal Vector3 position;
		internal CameraState m_state;
		internal float m_helperTimeLeft;
		internal float m_helperTimeStart;
		internal Vector3 m_helperPosTo;
		internal Vector3 m_helperPosFrom;
		internal Color m_helperAmbiantFrom;
		internal Color m_helperAmbiantTo;
		internal BtmLevelScreen curScreen;
	}

	public object Save()
	{
		FrameArchive fa = new FrameArchive();
		// The transform position includes the camera offset; Load subtracts it again.
		fa.position = m_MainCamera.transform.position;
		fa.m_state = m_state;
		fa.m_helperTimeLeft = m_helperTimeLeft;
		fa.m_helperTimeStart = m_helperTimeStart;
		fa.m_helperPosTo = m_helperPosTo;
		fa.m_helperPosFrom = m_helperPosFrom;
		fa.m_helperAmbiantFrom = m_helperAmbiantFrom;
		fa.m_helperAmbiantTo = m_helperAmbiantTo;
		fa.curScreen = m_main.Level.CurrentScreen;
		return fa;
	}
	
	public void PreLoad()
	{
		// if a button has been requested => do not hide it
		this.m_bReturnToPsyButtonRequestBeforeLoad = m_main.Level.RequestReturnToPsychobotIcon();
	}
	
	BtmLevelScreen screenToLoad;
	public void Load(object _frame)
	{
		FrameArchive fa = (FrameArchive)_frame;
		
		m_MainCamera.transform.position = fa.position;
		m_mainPositionOffseted = fa.position;
		// The logical position is rebuilt by removing the offset, keeping the invariant used by
		// _setMainPosition.
		m_mainPosition = fa.position - (Vector3)m_camOffset;

		m_state = fa.m_state;
		// m_state is assigned directly and the delegate reinstalled without _gotoState, so no
		// leave handler or screen change runs during a load.
		this._onEnterState(m_state);
		
		m_helperTimeLeft = fa.m_helperTimeLeft;
		m_helperTimeStart = fa.m_helperTimeStart;
		m_helperPosTo = fa.m_helperPosTo;
		m_helperPosFrom = fa.m_helperPosFrom;
		m_helperAmbiantFrom = fa.m_helperAmbiantFrom;
		m_helperAmbiantTo = fa.m_helperAmbiantTo;
		
		// Applied in Unpause, after the level has been restored.
		screenToLoad = fa.curScreen;
		
		// hide Return to PsychoBot button if psycho bot near
		if (m_state == CameraState.CS_Idle)
		{
			// Only when idle, and either the level's IsBlockingInput(this) is true or the icon was
			// requested before the load.
			if ((m_main.Level != null && m_main.Level.IsBlockingInput(this)) || m_bReturnToPsyButtonRequestBeforeLoad)
			{
				if (this.Contains(m_main.MainPlayer.x, m_main.MainPlayer.y) ||
				    m_bReturnToPsyButtonRequestBeforeLoad)
				{
					m_main.Level.ClearInputBlocker();
					m_main.Level.HideCenterCamButton();
				}
			}
		}
		
		m_bReturnToPsyButtonRequestBeforeLoad = false;
	}
	
	public void Pause()
	{
		// A disabled MonoBehaviour receives no Update or LateUpdate, so transitions, fades and
		// resize checks freeze.
		this.enabled = false;
	}
	
	public void Unpause()
	{
		if (screenToLoad != null)
		{
			BtmLevelScreen currentScreen = m_main.Level.CurrentScreen;
			if (screenToLoad != currentScreen)
			{
				// Listeners are told about the change; when idle the level switches now, otherwise
				// the loaded transition switches it on leaving.
				BtmLevel.onScreenChanging(currentScreen, screenToLoad);
				if (m_state == CameraState.CS_Idle)
				{
					m_main.Level.ChangeScreen(screenToLoad, false);
				}
			}
			screenToLoad = null;
		}
		
		this.enabled = true;
	}
}
