/*
 * Draws an animated alignment grid around the level's current screen while the level is in edit
 * mode, plus a background quad and four border strips when that screen is flagged EditorEmpty.
 * Awake builds three meshes once and then disables the component, so nothing draws until Show
 * re-enables it and Unity starts calling Update. Update reads the level from BtmMain each frame,
 * disables itself when edit mode ends, and otherwise issues immediate Graphics.DrawMesh calls
 * centered on the current screen. All draws share one material and one MaterialPropertyBlock, so
 * _setColor has to run before each group of draws that needs a different color.
 */
using UnityEngine;

public class BtmEditorGrid : BaseMonoBehaviour {

    /// <summary>
    /// Caches base.transform in Awake, hiding the inherited property.
    /// </summary>
    public Transform transform { get; private set; }

    public Shader BlendVertexColorShader;

    private Material material;
    private MaterialPropertyBlock m_materialProperty;

    private ProceduralMesh lineMesh;
    private ProceduralMesh borderMesh;
    private ProceduralMesh backgroundMesh;

    /// <summary>
    /// Alpha bounds for the grid pulse: the ValidScreen pair applies when the current screen is not
    /// EditorEmpty, the other pair when it is.
    /// </summary>
    public float MaxAlphaValidScreen = 0.07f;
    public float MinAlphaValidScreen = 0.10f;
    public float MaxAlpha = 0.20f;
    public float MinAlpha = 0.15f;
    public float AlphaSpeed = 1.0f;

	public float GridBorderAlpha = 0.5f;

    public Color GridColorValidScreen = Color.gray;
    public Color GridColor = Color.red;

	public Color BackgroundColor = new Color (0.23137255f, 0.33333334f, 0.49019608f);
	public Color GridBorder = Color.red;

    public void Awake() {
        transform = base.transform;
        _init();
        // Hiding right after building the meshes keeps the grid off until Show is called.
        Hide();
    }

    protected void _init() {

        m_materialProperty = new MaterialPropertyBlock();

        material = new Material(BlendVertexColorShader);


        lineMesh = new ProceduralMesh();
        lineMesh.init();
        // The offset (-10, -0.025) is half of the 20 x 0.05 quad size, centering the line on its
        // origin so a 90-degree rotation gives a vertical line through the same point.
        Vector2 start = new Vector2(-10, -0.025f);
		lineMesh.addQuad(new Rect(0,0,20,0.05f), new Rect(0,0,1,1), start, false, false);
        lineMesh.apply();
        lineMesh.setColor(Color.green.a(0.3f));


        borderMesh = new ProceduralMesh();
        borderMesh.init();
        // Unit quad centered in x but starting at y = 0, so scaling stretches it away from its
        // pivot along the rotated local y axis.
        borderMesh.addQuad(new Rect(0,0,1,1), new Rect(0,0,1,1), new Vector2(-0.5f, 0), false, false);
        borderMesh.apply();

        backgroundMesh = new ProceduralMesh();
        backgroundMesh.init();
        // Centered unit quad, sized per draw through the TRS scale.
        backgroundMesh.addQuad(new Rect(0,0,1,1), new Rect(0,0,1,1), new Vector2(-0.5f, -0.5f), false, false);
        backgroundMesh.apply();
    }

    public void Show() {
        enabled = true;
    }

    public void Hide() {
        enabled = false;
    }

    public void Update() {
        BtmLevel level = BtmMain.Instance.Level;

        if(level == null) {
            return;
        }

        if(level.IsInEditMode() == false) {
            // Disabling the component stops Update, so the grid stays off until Show is called
            // again.
            Hide();
            return;
        }

		if (level.CurrentScreen == null) {
			return;
		}

        Vector3 center;


        level.CurrentScreen.GetCenterPos(out center.x, out center.y);
        center.z = 21f;

        // The grid is drawn for every screen; the background and borders only for empty ones.
        _drawGrid(center, level.FullScreenW, level.FullScreenH, level.CurrentScreen.EditorEmpty);
        if(level.CurrentScreen.EditorEmpty) {
            _drawBackgroundAndBorders(center, level);
        }
    }

    private void _drawGrid(Vector3 center, int _w, int _h, bool _bEmpty) {
        float _min = _bEmpty ? MinAlpha : MinAlphaValidScreen;
        float _max = _bEmpty ? MaxAlpha : MaxAlphaValidScreen;
        // The sine is remapped to 0..1 before lerping, so alpha swings from _min to _max with a
        // period of 2π / AlphaSpeed seconds.
        _setColor(_bEmpty ? GridColor : GridColorValidScreen, Mathf.Lerp(_min, _max, Mathf.Sin(Time.time * AlphaSpeed) * 0.5f + 0.5f));

        // Integer division: a width of 9 gives 4 lines on each side of the center.
        int halfWidth = _w / 2;
        int halfHeight = _h / 2;

        float SHIFT = 0.5f;

        for (int i = 0; i < halfHeight; ++i) {

            // Lines sit at ±(0.5 + i); with halfHeight 3 the offsets are ±0.5, ±1.5, ±2.5, six
            // horizontal lines on the half-unit boundaries around the center.
            Vector3 dir = new Vector3(0, SHIFT + i * 1, 0);
            Graphics.DrawMesh(lineMesh.mesh, center + dir , Quaternion.identity, material, 0, null, 0, m_materialProperty);
            Graphics.DrawMesh(lineMesh.mesh, center - dir , Quaternion.identity, material, 0, null, 0, m_materialProperty);
        }

        // Vertical lines reuse the horizontal line mesh rotated 90 degrees about z.
        Quaternion rotation90 = Quaternion.AngleAxis(90, Vector3.forward);
        for (int j = 0; j < halfWidth; ++j) {
            Vector3 dir = new Vector3(SHIFT + j * 1, 0, 0);
            Graphics.DrawMesh(lineMesh.mesh, center + dir, rotation90, material, 0, null, 0, m_materialProperty);
            Graphics.DrawMesh(lineMesh.mesh, center - dir, rotation90, material, 0, null, 0, m_materialProperty);
        }
    }

    private void _drawBackgroundAndBorders(Vector3 _center, BtmLevel _level) {

        //graduation
        _setColor(GridBorder, GridBorderAlpha);

		// Top and bottom strips sit at ±PlayableScreenH/2, span FullScreenW*3 and are
		// ScreenVoidHeight*3 thick; the side strips use PlayableScreenW/2, PlayableScreenH and
		// ScreenVoidWidth*3 the same way.
		Vector3 BorderPosOffsetHalf = new Vector3(0, _level.PlayableScreenH * 0.5f, 0);
		Vector3 BorderPosOffsetHScale = new Vector3(_level.FullScreenW * 3, _level.ScreenVoidHeight * 3, 1);
		Vector3 BorderPosOffsetWHalf = new Vector3(_level.PlayableScreenW * 0.5f, 0, 0);
		Vector3 BorderPosOffsetWScale = new Vector3(_level.PlayableScreenH, _level.ScreenVoidWidth * 3, 1);

        // Each strip is rotated by ActorBase.DirAngleQuat for its direction.
        Graphics.DrawMesh(borderMesh.mesh, Matrix4x4.TRS(_center + BorderPosOffsetHalf, ActorBase.DirAngleQuat[(int)eDirection.North], BorderPosOffsetHScale), material, 0, null, 0, m_materialProperty);
        Graphics.DrawMesh(borderMesh.mesh, Matrix4x4.TRS(_center - BorderPosOffsetHalf, ActorBase.DirAngleQuat[(int)eDirection.South], BorderPosOffsetHScale), material, 0, null, 0, m_materialProperty);
        Graphics.DrawMesh(borderMesh.mesh, Matrix4x4.TRS(_center + BorderPosOffsetWHalf, ActorBase.DirAngleQuat[(int)eDirection.East], BorderPosOffsetWScale), material, 0, null, 0, m_materialProperty);
        Graphics.DrawMesh(borderMesh.mesh, Matrix4x4.TRS(_center - BorderPosOffsetWHalf, ActorBase.DirAngleQuat[(int)eDirection.West], BorderPosOffsetWScale), material, 0, null, 0, m_materialProperty);

        //background

        float bgw = _level.FullScreenW * 1.5f;
        float bgh = _level.FullScreenH * 1.5f;
        _setColor(BackgroundColor, 1);
        // The background is 1.5 times the full screen size and sits 0.1 deeper in z than the grid
        // and borders.
        Graphics.DrawMesh(backgroundMesh.mesh, Matrix4x4.TRS(_center + new Vector3(0, 0, 0.1f), Quaternion.identity, new Vector3(bgw, bgh, 1)), material, 0, null, 0, m_materialProperty);
    }

    /// <summary>
    /// Multiplies all four channels by _alpha, so red (1,0,0,1) at 0.5 becomes (0.5,0,0,0.5).
    /// Clearing first leaves _Color as the block's only entry.
    /// </summary>
    private void _setColor(Color _color, float _alpha) {
        if(m_materialProperty != null) {
            m_materialProperty.Clear();
            Color _colorAlpha = _color;
            _colorAlpha.r *= _alpha;
            _colorAlpha.g *= _alpha;
            _colorAlpha.b *= _alpha;
            _colorAlpha.a *= _alpha;
            m_materialProperty.AddColor("_Color", _colorAlpha);
        }
    }

}
