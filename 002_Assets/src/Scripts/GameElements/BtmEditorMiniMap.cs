/*
 * Draws a HUD minimap of the level's screen layout: a dark background, one green quad per
 * non-empty screen, short green connectors where a screen has a void pipe to its east or north
 * neighbor, and a pulsing blue marker on the current screen. Show and Hide set a forced-visible
 * flag, while OnScreenShiftCallback starts a timed fade cycle (Appear, Visible, Disappear,
 * Invisible) counted down in _updateAlphaFactor. Both paths call _recomputeCells, which sizes the
 * meshes from the level's screen bounds and the HUD size and stores screenw, space, bgw and bgh
 * for Update to place each quad. Every draw's color passes through one MaterialPropertyBlock
 * scaled by the current alphaFactor.
 */
using UnityEngine;


public class BtmEditorMiniMap : BaseMonoBehaviour {
	/// <summary>
	/// Gap between screens as a fraction of a screen's side.
	/// </summary>
	private const float spacePerc = 0.5f;

    private enum eFadeState {
        Invisible,
        Appear,
        Visible,
        Disappear
    }

    /// <summary>
    /// True while forced visible or while a fade timer runs; the setter only changes forceVisible.
    /// </summary>
    public bool visible {
        get {
            return forceVisible || visibilityDelay > 0;
        }
        private set {
            forceVisible = value;
        }
    }
    private bool forceVisible = false;
    public Transform transform { get; private set; }

    private Material material;


    private ProceduralMesh backgroundMesh;
    /// <summary>
    /// Static, so every instance shares these two meshes and sees whichever geometry was built
    /// last.
    /// </summary>
    private static ProceduralMesh screenMesh;
    private static ProceduralMesh currentScreenMesh;
    private int numScreenW; 
    private int numScreenH;
    private BtmCellID minBound;
    private BtmCellID maxBound;

    public Shader BlendVertexColorShader;

    public float MaxBackgroundPercH = 0.7f;
    public float MaxBackgroundPercW = 0.7f;
    public float BackgroundPercOffetH = 0.0f;

    public float ScreenInterSpacePerc = 0.1f;
    /// <summary>
    /// Cap on a screen quad's side, as a fraction of HUD width.
    /// </summary>
    public float MaxSreenPercW = 0.1f;

    /// <summary>
    /// Duration in seconds of each timed fade state.
    /// </summary>
    public float TimeAppear = 0.5f;
    public float TimeVisible = 1.5f;
    public float TimeDisappear = 0.5f;

    private MaterialPropertyBlock materialProperty;


    public void Awake() {
        transform = base.transform;
        visible = false;
        _init();
    }

    protected void _init() {

        material = new Material(BlendVertexColorShader);

        //background
        backgroundMesh = new ProceduralMesh();
        // Meshes start empty; _recomputeCells fills them once the level bounds are known.
        backgroundMesh.initData();
        backgroundMesh.mesh = new Mesh();

        //screens meshes
        screenMesh = new ProceduralMesh();
        screenMesh.initData();
        screenMesh.mesh = new Mesh();

        //current sscreen mesh
        currentScreenMesh = new ProceduralMesh();
        currentScreenMesh.initData();
        currentScreenMesh.mesh = new Mesh();

        //shader property
        materialProperty = new MaterialPropertyBlock();
    }

    public void ToggleVisibility() {
        // visible also covers a running fade, so toggling during a fade calls Hide, which only
        // clears the forced flag and lets the fade finish.
        if(visible) {
            Hide();
        }else {
            Show();
        }
    }

    public void Show() {
        visible = true;
        // Recomputing after setting visible matters because _recomputeCells returns early while
        // not visible.
        _recomputeCells();
    }

    public void Hide() {
        visible = false;
    }

    private eFadeState fadeState = eFadeState.Invisible;

    /// <summary>
    /// t runs from 0 to 1 across the state: Appear fades in, Disappear fades out, and Invisible
    /// gives 0.
    /// </summary>
    private float _getAlphaFactor(float t) {
        switch(fadeState) {
            case eFadeState.Appear: return t.Smooth();
            case eFadeState.Visible: return 1f;
            case eFadeState.Disappear: return (1f - t).Smooth();
        }

        return 0;
    }

    private float visibilityDuration() {
        switch(fadeState) {
            case eFadeState.Appear: return TimeAppear;
            case eFadeState.Visible: return TimeVisible;
            case eFadeState.Disappear: return TimeDisappear;
        }

        return 0;
    }

    /// <summary>
    /// Cycles Invisible → Appear → Visible → Disappear → Invisible, switching on the fadeState
    /// field.
    /// </summary>
    private eFadeState _nextFadeState(eFadeState _fadeState) {
        switch(fadeState) {
            case eFadeState.Invisible: return eFadeState.Appear;
            case eFadeState.Appear: return eFadeState.Visible;
            case eFadeState.Visible: return eFadeState.Disappear;
            case eFadeState.Disappear: return eFadeState.Invisible;
        }

        return eFadeState.Invisible;
    }

    private void _goToFadeState(eFadeState _fadeState) {

        fadeState = _fadeState;
        // Entering a state restarts the countdown with that state's duration; Invisible has 0, so
        // the timer stops and visible becomes false unless forced.
        visibilityDelay = visibilityDuration();
    }

    public void OnScreenShiftCallback() {
        // If already showing, this restarts the full Visible hold instead of fading in again.
        if(fadeState == eFadeState.Invisible) {
            _goToFadeState(eFadeState.Appear);
        }else {
            _goToFadeState(eFadeState.Visible);
        }

        _recomputeCells();
    }

    private void _recomputeCells() {

        if(!visible) {
            return;
        }

        if(BtmMain.Instance.Level == null) {
            return;
        }

        minBound = BtmMain.Instance.Level.BoundMinID;
        maxBound = BtmMain.Instance.Level.BoundMaxID;

        // Inclusive count: x bounds -1 and 2 give 4 columns; the clamp makes reversed bounds give
        // 1.
        numScreenW = Mathf.Clamp(maxBound.x - minBound.x, 0, int.MaxValue) + 1;
        numScreenH = Mathf.Clamp(maxBound.y - minBound.y, 0, int.MaxValue) + 1;

        float maxW = BtmMain.Instance.MainCamera.HudWidth * 0.9f;
        float maxH = BtmMain.Instance.MainCamera.HudHeight * 0.8f;

		// n screens plus n+1 gaps of half a screen take 1.5n + 0.5 screen widths; with n = 4 and
		// maxW = 900, screenw ≈ 138.5.
		screenw =  maxW / (1.5f * numScreenW + 0.5f);
		screenh = maxH / (1.5f * numScreenH + 0.5f);

		// Cells stay square: the smaller size fits both axes and is capped by MaxSreenPercW.
		float screenLength = Mathf.Min(screenw, screenh);

		float ScreenMaxWidth = MaxSreenPercW * BtmMain.Instance.MainCamera.HudWidth;

		if (screenLength > ScreenMaxWidth) {
			screenLength = ScreenMaxWidth;
		}
		screenw = screenLength;
		screenh = screenLength;

		//space
		space = screenw * spacePerc;
        // Because space is half a screen, bgw equals screenw * (1.5n + 0.5).
        bgw = (screenw * numScreenW) + space * (numScreenW + 1);
        bgh = (screenh * numScreenH) + space * (numScreenH + 1);

        //screen

        screenMesh.clear();
        screenMesh.addQuad(
            new Rect(0, 0, screenw, screenh),
            new Rect(0, 0, 1, 1),
            new Vector2(-0.5f * screenw, -0.5f * screenh),
            false, false);

        screenMesh.apply();


        //current screen

        float scaleCurrent = 0.5f;
        currentScreenMesh.clear();
        currentScreenMesh.addQuad(
            new Rect(0, 0, screenw * scaleCurrent, screenh * scaleCurrent),
            new Rect(0, 0, 1, 1),
            new Vector2(-0.5f * screenw * scaleCurrent, -0.5f * screenh * scaleCurrent),
            false, false);

        currentScreenMesh.apply();

        //background

        float offset = 1.5f;
        float bgMeshW = bgw + screenw * offset;
        float bgMeshH = bgh + screenh * offset;
        backgroundMesh.clear();
        backgroundMesh.addQuad(
            new Rect(0,0,bgMeshW, bgMeshH),
            new Rect(0, 0, 1, 1),
            new Vector2(-0.5f * bgMeshW, -0.5f * bgMeshH),
            false, false);

        backgroundMesh.apply();
    }

    private void _setColor(Color _color, float _alpha) {
        materialProperty.Clear();
        Color _colorAlpha = _color;
        // As in the grid, all channels are premultiplied, here by both _alpha and the fade factor.
        float _alphaTotal = _alpha * alphaFactor;
        _colorAlpha.r *= _alphaTotal;
        _colorAlpha.g *= _alphaTotal;
        _colorAlpha.b *= _alphaTotal;
        _colorAlpha.a *= _alphaTotal;
        materialProperty.AddColor("_Color", _colorAlpha);
    }

    private Vector3 backgroundCenterOffset = Vector3.zero;
    private float alphaFactor = 1;
    private float visibilityDelay = 0;
    private float bgw;
    private float bgh;
    private float screenw;
    private float screenh;
    private float space;

    private void _updateAlphaFactor() {

        // Forcing visibility shows full alpha and cancels any timed fade.
        if(forceVisible) {
            alphaFactor = 1f;
            visibilityDelay = 0;
            fadeState = eFadeState.Invisible;
            return;
        }

        // When the countdown goes negative, the next state starts with a fresh duration. After
        // Disappear the state is Invisible with duration 0, so alphaFactor becomes 0 and visible
        // turns false.
        if(visibilityDelay > 0) {
            visibilityDelay -= Time.deltaTime;
            if(visibilityDelay < 0) {
                _goToFadeState(_nextFadeState(fadeState));
            }
        }

        float duration = visibilityDuration();
        if(duration > 0) {
            // Elapsed fraction of the state: a 0.5 s Appear with 0.2 s left gives t = 0.6.
            float t = 1f - (visibilityDelay / duration);
            alphaFactor = _getAlphaFactor(t);
        }else {
            alphaFactor = 0f;
        }
    }

    public void Update() {

        // The fade countdown only advances while visible.
        if(!visible) {
            return;
        }

        _updateAlphaFactor();


        BtmLevel level = BtmMain.Instance.Level;
        Vector3 center = transform.position;
        // Background at z+5, cells 0.1 nearer, and the current-screen marker a further 0.1 nearer,
        // all on layer 8.
        center.z += 5;

        _setColor(Color.black, 0.2f);
        Graphics.DrawMesh(backgroundMesh.mesh, center + backgroundCenterOffset, Quaternion.identity, material, 8, null, 0, materialProperty);


        center.z -= 0.1f;
        Vector3 offset = Vector3.zero;
        _setColor(Color.green, 0.3f);

        bool foundCurrent = false;
        Vector3 currentScreenMeshPos = Vector3.zero;
        Quaternion currentScreenMeshRot = Quaternion.identity;
        Quaternion connectRotation = Quaternion.Euler(0, 0, 90);
        // The space/screenw ratio is 0.5, so a connector is a half-size screen quad centered in
        // the gap, since shiftRight and shiftUp reach half a screen plus half a gap.
        float connectFrac = (space / screenw);
        Vector3 stretchSpace = new Vector3(connectFrac, connectFrac, 1);
        Vector3 stretchUp = new Vector3(connectFrac, connectFrac, 1);

        Vector3 shiftRight = new Vector3(screenw * 0.5f + space * 0.5f, 0, 0);
        Vector3 shiftUp = new Vector3(0, screenh * 0.5f + space * 0.5f, 0);

        // Rows run over y and columns over x; GetScreenAt takes the row first.
        for(int i = minBound.y; i <= maxBound.y; ++i) {
            int ytmp = i - minBound.y;
            for(int j = minBound.x; j <= maxBound.x; ++j) {
                int xtmp = j - minBound.x;
                BtmLevelScreen screen = level.GetScreenAt(i, j);
                if(screen != null) {
                    // Cell center from the background's left and bottom edge, minus half the
                    // background to center the layout; the first column lands at space + screenw/2
                    // - bgw/2.
                    offset.x = screenw * xtmp + space * (xtmp + 1) + screenw * 0.5f - bgw * 0.5f;
                    offset.y = screenh * ytmp + space * (ytmp + 1) + screenh * 0.5f - bgh * 0.5f;
                    offset.z = 0;

                    if(!screen.EditorEmpty) {
                        Vector3 screenPos = center + backgroundCenterOffset + offset;
                        Graphics.DrawMesh(screenMesh.mesh, screenPos, Quaternion.identity, material, 8, null, 0, materialProperty);

                        // Only east and north neighbors are checked, so each shared edge gets at
                        // most one connector, and only when the screen reports a void pipe that
                        // way.
                        if(level.GetScreenAt(i, j + 1) != null) {
                            if(screen.GetVoidPipe(eDirection.East)) {
                                Graphics.DrawMesh(screenMesh.mesh, Matrix4x4.TRS(screenPos + shiftRight, Quaternion.identity, stretchSpace), material, 8, null, 0, materialProperty);
                            }
                        }
                        if(level.GetScreenAt(i + 1, j) != null) {
                            if(screen.GetVoidPipe(eDirection.North)) {
                                Graphics.DrawMesh(screenMesh.mesh, Matrix4x4.TRS(screenPos + shiftUp, connectRotation, stretchUp), material, 8, null, 0, materialProperty);
                            }
                        }
                    }

                    // The marker position is recorded even for empty screens, then drawn after the
                    // loop with its own color on top.
                    if(screen == level.CurrentScreen) {
                        foundCurrent = true;
                        offset.z = -0.1f;
                        currentScreenMeshPos = center + backgroundCenterOffset + offset;
                    }
                }
            }
        }

        if(foundCurrent) {
            // The marker pulses between 0.8 and 1.1 scale with a period of about 0.63 s.
            float scaleCurrentScreenFactor = Mathf.Lerp(0.8f, 1.1f, Mathf.Sin(Time.time * 10) * 0.5f + 0.5f);
            _setColor(Color.blue, 0.9f);
            Graphics.DrawMesh(currentScreenMesh.mesh, Matrix4x4.TRS(currentScreenMeshPos, currentScreenMeshRot, new Vector3(scaleCurrentScreenFactor, scaleCurrentScreenFactor, scaleCurrentScreenFactor)), material, 8, null, 0, materialProperty);
        }

    }
}
