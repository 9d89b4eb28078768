/*
 * Draws a straight line of animated circle sprites from an owner actor toward a target actor's
 * grid cell, along whichever axis dominates. It is a plain class: the owner calls Show, which
 * creates the single CircleTrailItem instance, then SetTarget, and then Update every frame, which
 * draws nothing until both have happened. Each frame, either _draw spreads a fixed number of items
 * over the span, or _densityDraw places items at a fixed spacing and also draws EndImpact. Hide
 * and Show can shrink or grow a scale factor instead of switching instantly, and Destroy removes
 * the instance.
 */
using UnityEngine;

public class CircleTrail 
{
	/// <summary>
	/// Static, so every trail shares one block; it is cleared and refilled right before each item
	/// is drawn, which keeps one item's colour from carrying over to the next.
	/// </summary>
	private static MaterialPropertyBlock m_materialProperty = new MaterialPropertyBlock();
	
	// init data
	private CircleTrailItem	m_itemPrefab		= null;
	/// <summary>
	/// Depth nudges for EndImpact: in front for trails heading toward positive x or negative y,
	/// behind otherwise.
	/// </summary>
	private static Vector3	InFrontOffset		= new Vector3(0f, 0f, -0.05f);
	private static Vector3	BehindOffset		= new Vector3(0f, 0f, 0.15f);
	
	private ActorBase	m_owner		= null;
	private ActorBase	m_target	= null;
	
	private CircleTrailItem	m_itemInstance  = null;

    private bool       m_bVisible      = false;
	
	/// <summary>
	/// Start offsets move the first end in world units; li/co offsets are added to the row and
	/// column difference to the target.
	/// </summary>
	private int  m_startLiOffset = 0;
	private int  m_startCoOffset = 0;
	private int  m_liOffset      = 0;
	private int  m_coOffset      = 0;
	
	public float EndOffset { get; set; }

    /// <summary>
    /// Item count frozen by the first draw while ConservativeCircleNumber is on; -1 means not yet
    /// taken, and _setVisible resets it.
    /// </summary>
    private int  m_conservativeCircleNumber = -1;

    // Option
    public	bool FirstCircleAlwaysOverOwner { get; set; }
	public	bool RecomputeTargetLiCo { get; set; }

    public bool ConservativeCircleNumber { get; set; }


    public float FromYOffset { get; set; }

    private bool     m_bUseTargetScaleFactor    = false;
    public bool      UseTargetScaleFactor { get { return m_bUseTargetScaleFactor; } set { m_bUseTargetScaleFactor = value; } }

    private float    m_targetScaleFactor = 1.0f;
    private float    TargetScaleFactor { get { return m_targetScaleFactor; } set { m_targetScaleFactor = value; } }

    private float m_targetScaleFactorSpeed = 5.0f;
    public float TargetScaleFactorSpeed { get { return m_targetScaleFactorSpeed; } set { m_targetScaleFactorSpeed = value; } }
    
    private float m_scaleFactor = 1.0f;
	
	// draw params
	private float  paramShiftSpeed				= -0.15f;
	private Vector2 paramMinMaxScale			= new Vector2(0.5f, 1.2f);
	private Vector2 paramMinMaxScaleOffset		= new Vector2(-0.2f, 0.2f);
	private Vector2 paramScaleOffsetSpeeds		= new Vector2(1.0f, 10.0f);
    private float  paramNumItemPerCell          = 2;
	private Vector2 m_scaleSign					= Vector2.one;

	public bool DensityDrawing { set { m_bDensityDrawing = value; } }
	private bool m_bDensityDrawing = false;
	
	// param anim
	AnimationCurve paramFadeCurve = null;
    bool m_bDrawTwice = false;
    float m_drawTwiceOffset = 0.0f;

    public CircleTrail(ActorBase _owner, CircleTrailItem _itemPrefab)
	{
		m_owner = _owner;
		m_itemPrefab = _itemPrefab;
	}
	

	
	/// <summary>
	/// Offsets default to zero; when all of them are zero, the trail is skipped while the target is
	/// in the owner's cell or an adjacent one.
	/// </summary>
	public void SetTarget(ActorBase _target, int _liOffset = 0, int _coOffset = 0, int _startOffsetLi = 0, int _startOffsetCo = 0)
	{
		m_target		= _target;
		m_liOffset		= _liOffset;
		m_coOffset		= _coOffset;
		m_startLiOffset = _startOffsetLi;
		m_startCoOffset = _startOffsetCo;
	}

	public void Update()
	{
        if (!m_bVisible)
            return;

		if (null == m_target)
			return;

        // The scale factor is advanced before drawing and may itself call Hide once it reaches
        // zero, though the current frame is still drawn.
        _updateScaleFactor();

		if (m_bDensityDrawing)
			_densityDraw();
		else
			_draw();
	}

    private void _updateScaleFactor()
    {
        // Moves m_scaleFactor toward TargetScaleFactor at TargetScaleFactorSpeed per second;
        // growing from 0 at speed 5 with 0.02 s frames adds 0.1 a frame and reaches 1 in 10
        // frames. Shrinking ends in Hide at 0, which then really hides because the target is 0.
        if (UseTargetScaleFactor && m_scaleFactor != TargetScaleFactor)
        {
            if (m_scaleFactor < TargetScaleFactor)
            {
                m_scaleFactor = Mathf.Clamp(m_scaleFactor + TargetScaleFactorSpeed * Time.deltaTime, 0f, TargetScaleFactor);
            }
            else
            {
                m_scaleFactor -= TargetScaleFactorSpeed * Time.deltaTime;
                m_scaleFactor = Mathf.Clamp(m_scaleFactor - TargetScaleFactorSpeed * Time.deltaTime, TargetScaleFactor, 1f);
                if (m_scaleFactor <= 0f)
                    Hide();
            }
        }
    }

	/// <summary>
	/// A negative sign mirrors every item along that axis.
	/// </summary>
	public void SetScaleSign(bool _bPositiveX, bool _bPositiveY)
	{
		m_scaleSign.x = _bPositiveX ? 1f : -1f;
		m_scaleSign.y = _bPositiveY ? 1f : -1f;
	}

    /// <summary>
    /// _minMaxScale sets item size at t=0 and t=1; _minMaxScaleOffset and _offsetAmplitudeSpeeds (x
    /// per world unit, y per second) drive a sine wobble added on top; _fadeCurve, when given,
    /// replaces the linear fade.
    /// </summary>
    public void SetParams(float _numItemPerCell, float _shiftSpeed, Vector2 _minMaxScale, Vector2 _minMaxScaleOffset, Vector2 _offsetAmplitudeSpeeds, AnimationCurve _fadeCurve = null)
	{
		paramShiftSpeed					= _shiftSpeed;
		paramMinMaxScale				= _minMaxScale;
        paramNumItemPerCell             = _numItemPerCell;
		
		paramMinMaxScaleOffset			= _minMaxScaleOffset;
		paramScaleOffsetSpeeds			= _offsetAmplitudeSpeeds;
		
		paramFadeCurve					= _fadeCurve;
	}
	
	private void _draw()
	{
		if (!m_owner.IsInsideVisibleScreen())
			return;
		
		if (m_target.Level == null)
			return;
		
		int targetCoId = m_target.GlobalCoID;
		int targetLiId = m_target.GlobalLiID;
		
		// Takes the cell from the target's current world position instead of its stored
		// GlobalLiID/GlobalCoID.
		if (RecomputeTargetLiCo)
			BtmGridUtil.GetCellID(m_target.position.x, m_target.position.y, out targetLiId, out targetCoId);

        int diffCo = targetCoId - m_owner.GlobalCoID + m_coOffset;
		int diffLi = targetLiId - m_owner.GlobalLiID + m_liOffset;
		
		// Nothing is drawn when the target is within one cell on both axes and no offsets are set.
		if (m_coOffset == 0 && m_liOffset == 0 && diffCo * diffCo <= 1 && diffLi * diffLi <= 1)
			return;
		
		// A diagonal difference collapses to one axis: the larger wins, and a tie keeps the column
		// axis, so (li 3, co 3) becomes a horizontal trail of 3.
		if (diffLi != 0 && diffCo != 0)
		{
			if (Mathf.Abs(diffLi) > Mathf.Abs(diffCo))
				diffCo = 0;
			else
				diffLi = 0;
		}
		
        int signCo = diffCo == 0 ? 0 : diffCo > 0 ? +1 : -1;
		int signLi = diffLi == 0 ? 0 : diffLi > 0 ? +1 : -1;
		
		Vector3 start = m_owner.VisualBase.position;
		start.x += m_startCoOffset;
		start.y += m_startLiOffset;
		
		Vector3 end = start;
		
		end.x += diffCo;
		end.y += diffLi;
		
		end.z = m_target.VisualBase.position.z;
		
        // Both ends are pulled half a cell toward each other so the trail runs between cell edges;
        // EndOffset then pushes the end further in the direction of travel.
        if (signCo != 0)
        {
            start.x += signCo * 0.5f;
            end.x   -= signCo * 0.5f;
            end.x   += m_coOffset;
            end.x   += signCo * EndOffset;
        }

        if (signLi != 0)
        {
            start.y += signLi * 0.5f;
            end.y   -= signLi * 0.5f;
            end.y   += m_liOffset;
            end.y   += signLi * EndOffset;
        }

        // Counts the cells strictly between owner and target, with a minimum of 1: a 5-column gap
        // gives 3 cells and, at 2 per cell, (int)6.5 = 6 items.
        int numCellRange = Mathf.Max(Mathf.Abs(diffCo), Mathf.Abs(diffLi));
		numCellRange -= 2; // all cells, ignore first & last 
        if (numCellRange <= 0)
            numCellRange = 1;

        int numItem = (int)(numCellRange * paramNumItemPerCell + 0.5f);
        // From then on, the count ignores span changes until _setVisible resets it.
        if (ConservativeCircleNumber)
        {
            if (m_conservativeCircleNumber < 0)
                m_conservativeCircleNumber = numItem;
            else
                numItem = m_conservativeCircleNumber;
        }

        Vector3 incr = Vector3.zero;
		if (diffCo != 0)
		{
			// horizontal
			incr.x = (end.x - start.x) /numItem;
		}
		else
		{
			// vertical
			incr.y = (end.y - start.y) /numItem;
		}

        int dirId = ActorBase.DirIdFromDirxDiry(diffCo, diffLi);

        Vector3 scale = Vector3.one;

		// update transform
		Quaternion orientation = ActorBase.getRotation(dirId);
		
		Vector3 pos;
        float t;

        // other params
        Vector3 d = end - start;
        float distance = Mathf.Abs(diffCo != 0 ? d.x : d.y); // cell range

        // Offset added to every item's t, always smaller than one item spacing; with the default
        // negative speed, items drift toward the start and wrap around to the end.
        float shift = Time.time * paramShiftSpeed % 1.0f / (float)numItem;

		MaterialPropertyBlock materialPropertyBlock = m_itemPrefab.OverrideMaterial ? m_materialProperty : null;
		Color col = m_itemPrefab.Sprite.color;

        start.y += FromYOffset;
		
		for (int i = 0; i < numItem; ++i)
		{
			if (diffCo != 0)
			{
				// Equal to i / numItem, so items sit evenly on [0,1) before shifting.
				t = i * incr.x / d.x;
			}
			else
			{
				t = i * incr.y / d.y;
            }

			t += shift;
			// Wraps t back into [0,1]: with 6 items and a shift of -0.05, item 0 lands at t 0.95,
			// near the end.
			if (t < 0f)
				t = 1f + t;
			else if (t > 1f)
				t--;
			
			pos = Vector3.Lerp(start, end, t);
			DepthSorter.ComputeDepth(0, ref pos, -0.45f, -0.55f);

			// scale anim
			float scaleDest = Mathf.Lerp(paramMinMaxScale.x, paramMinMaxScale.y, t);
            // Sine wobble whose phase depends on world distance along the trail (t times distance)
            // and on time, so the wobble travels along the line.
            float scaleDestOffset = scale.x * Mathf.Lerp(paramMinMaxScaleOffset.x, paramMinMaxScaleOffset.y, Mathf.Sin(t * distance * paramScaleOffsetSpeeds.x + Time.time * paramScaleOffsetSpeeds.y) * 0.5f + 0.5f);
			scaleDest += scaleDestOffset;

            // ScaleFactor
            scaleDest *= m_scaleFactor;

			scale.x = scaleDest * m_scaleSign.x;
			scale.y = scaleDest * m_scaleSign.y;

			
			if (materialPropertyBlock != null)
			{
				// Colour is re-read for each item; all four channels, alpha included, are
				// multiplied by the fade factor, which is 1 - t by default, so items vanish toward
				// the end.
				col = m_itemPrefab.Sprite.color;
				
				float colorFactor;
				if (paramFadeCurve != null)
				{
					colorFactor = paramFadeCurve.Evaluate(t);
				}
				else
				{
					colorFactor = 1f - t;
				}
				
				col.r *= colorFactor;
				col.g *= colorFactor;
				col.b *= colorFactor;
				col.a *= colorFactor;
				
				materialPropertyBlock.Clear();
				materialPropertyBlock.AddColor("_Color", col);
			}

			// Items in the first fifth of the span are forced 0.1 in front of the owner's depth.
			if (FirstCircleAlwaysOverOwner && t < 0.2f)
			{
				pos.z = m_owner.VisualBase.position.z - 0.1f;
			}
			
            // Draws two parallel lines: the perpendicular axis gets plus and minus
            // m_drawTwiceOffset (y for a horizontal trail, x for a vertical one).
            if (m_bDrawTwice)
            {
                Vector3 pp = pos;
                pp.x += signLi * m_drawTwiceOffset;
                pp.y += signCo * m_drawTwiceOffset;
                m_itemInstance.DrawAt(pp, orientation, scale, materialPropertyBlock);
                pp = pos;
                pp.x -= signLi * m_drawTwiceOffset;
                pp.y -= signCo * m_drawTwiceOffset;
                m_itemInstance.DrawAt(pp, orientation, scale, materialPropertyBlock);
            }
            else
            {
                m_itemInstance.DrawAt(pos, orientation, scale, materialPropertyBlock);
            }
		}
	}

	/// <summary>
	/// Places items at a fixed spacing instead of a fixed count, so density stays the same on any
	/// span length. Positions are laid on a virtual 17-unit line from the start, scrolled by time
	/// and wrapped, and those past the real end are dropped.
	/// </summary>
	private void _densityDraw()
	{
		if (!m_owner.IsInsideVisibleScreen())
			return;
		
		if (m_target.Level == null)
			return;
		
		int targetCoId = m_target.GlobalCoID;
		int targetLiId = m_target.GlobalLiID;
		
		if (RecomputeTargetLiCo)
			BtmGridUtil.GetCellID(m_target.position.x, m_target.position.y, out targetLiId, out targetCoId);

        int diffCo = targetCoId - m_owner.GlobalCoID + m_coOffset;
		int diffLi = targetLiId - m_owner.GlobalLiID + m_liOffset;
		
		if (m_coOffset == 0 && m_liOffset == 0 && diffCo * diffCo <= 1 && diffLi * diffLi <= 1)
			return;
		
		if (diffLi != 0 && diffCo != 0)
		{
			if (Mathf.Abs(diffLi) > Mathf.Abs(diffCo))
				diffCo = 0;
			else
				diffLi = 0;
		}
		
        int signCo = diffCo == 0 ? 0 : diffCo > 0 ? +1 : -1;
		int signLi = diffLi == 0 ? 0 : diffLi > 0 ? +1 : -1;
		
		Vector3 start = m_owner.VisualBase.position;
		start.x += m_startCoOffset;
		start.y += m_startLiOffset;
		
		Vector3 end = start;
		
		end.x += diffCo;
		end.y += diffLi;
		
		end.z = m_target.VisualBase.position.z;
		
        // Unlike in _draw, EndOffset is not applied here.
        if (signCo != 0)
        {
            start.x += signCo * 0.5f;
            end.x -= signCo * 0.5f;
            end.x += m_coOffset;
        }
		
        if (signLi != 0)
        {
            start.y += signLi * 0.5f;
            end.y -= signLi * 0.5f;
            end.y += m_liOffset;
        }
		
        Vector3 incr = Vector3.zero;
		
        // Spacing in world units; 2 items per cell gives 0.5.
        float dist = 1f / paramNumItemPerCell;

		if (diffCo != 0)
		{
            // horizontal
            incr.x = dist * signCo;
		}
		else
		{
            // vertical
            incr.y = dist * signLi;
		}

        int dirId = ActorBase.DirIdFromDirxDiry(diffCo, diffLi);

        Vector3 scale = Vector3.one;
		
		// update transform
		Quaternion orientation = ActorBase.getRotation(dirId);
		
        Vector3 pos;
        float t;

        // other params
        Vector3 d = end - start;
        // Unwrapped scroll distance; the modulo on t wraps it later.
        float shift = Time.time * paramShiftSpeed;
		
		MaterialPropertyBlock materialPropertyBlock = m_itemPrefab.OverrideMaterial ? m_materialProperty : null;
		Color col = m_itemPrefab.Sprite.color;
		
		start.y += FromYOffset;

        Vector3 current = start;

        float shiftX = 0;
        float shiftY = 0;
        
        // The virtual line: 17 units from the start in the trail direction, independent of the
        // real end.
        Vector3 fakeEnd = start + new Vector3(signCo * 17, signLi * 17, 0);
        Vector3 fakeDirection = fakeEnd - start;

        shiftX = shift * signCo;
        shiftY = shift * signLi;
        
        current.x += shiftX;
        current.y += shiftY;

        // The loop runs while the remaining distance still holds a full step, about 17 / dist
        // times: 34 at a spacing of 0.5.
        float distance = 17.0f;
        float maxDistance = 17.0f;
		
        do
        {
            bool useX = fakeDirection.x != 0;

            if (useX)
                t = (current.x - start.x) / fakeDirection.x;
            else
                t = (current.y - start.y) / fakeDirection.y;

            // The C# % operator keeps the sign, so a negative t from a backward scroll is moved
            // back into [0,1).
            t %= 1;
            if (t < 0)
                ++t;

            pos = Vector3.Lerp(start, fakeEnd, t);

            float dt;

            // dt is the position's fraction of the real span and drives fade and
            // FirstCircleAlwaysOverOwner, while t over the virtual line drives size.
            if (useX)
                dt = (pos.x - start.x) / d.x;
            else
                dt = (pos.y - start.y) / d.y;

            // Advances before the check: continue in a do-while jumps to the loop condition, so
            // skipped items still consume a step.
            current += incr;
            if (dt > 1)
                continue;

			DepthSorter.ComputeDepth(0, ref pos, -0.45f, -0.55f);

			// scale anim
			float scaleDest = Mathf.Lerp(paramMinMaxScale.x, paramMinMaxScale.y, t);
            float scaleDestOffset = Mathf.Lerp(paramMinMaxScaleOffset.x, paramMinMaxScaleOffset.y, Mathf.Sin(t * maxDistance * paramScaleOffsetSpeeds.x + Time.time * paramScaleOffsetSpeeds.y) * 0.5f + 0.5f);
			scaleDest += scaleDestOffset;

            scaleDest *= m_scaleFactor;

			scale.x = scaleDest * m_scaleSign.x;
			scale.y = scaleDest * m_scaleSign.y;

			
			if (materialPropertyBlock != null)
			{
				col = m_itemPrefab.Sprite.color;
				
				float colorFactor;
				if (paramFadeCurve != null)
				{
					colorFactor = paramFadeCurve.Evaluate(dt);
				}
				else
				{
					colorFactor = 1f - dt;
				}
				
				col.r *= colorFactor;
				col.g *= colorFactor;
				col.b *= colorFactor;
				col.a *= colorFactor;
				
				materialPropertyBlock.Clear();
				materialPropertyBlock.AddColor("_Color", col);
			}

			if (FirstCircleAlwaysOverOwner && dt < 0.2f)
			{
				pos.z = m_owner.VisualBase.position.z - 0.1f;
			}

            if (m_bDrawTwice)
            {
                Vector3 pp = pos;
                pp.x += signLi * m_drawTwiceOffset;
                pp.y += signCo * m_drawTwiceOffset;
                m_itemInstance.DrawAt(pp, orientation, scale, materialPropertyBlock);
                pp = pos;
                pp.x -= signLi * m_drawTwiceOffset;
                pp.y -= signCo * m_drawTwiceOffset;
                m_itemInstance.DrawAt(pp, orientation, scale, materialPropertyBlock);
            }
            else
            {
                m_itemInstance.DrawAt(pos, orientation, scale, materialPropertyBlock);
            }
		}
		while ((distance -= dist) >= dist);

        // The impact is skipped for player-layer targets. It sits at the target's visual position,
        // moved onto the trail's line and half a cell back toward the owner, then nudged in depth
        // by InFrontOffset or BehindOffset.
        if (EndImpact && m_target.LayerID != BtmLayer.eBtmLayerType.BLT_Player)
        {
            Vector3 impactPos = m_target.VisualBase.position;

            if (signCo != 0)
                impactPos.y = start.y;
            else
                impactPos.x = start.x;

            impactPos.x -= signCo * 0.5f;
            impactPos.y -= signLi * 0.5f;
            EndImpact.UpdateDraw(impactPos + ((signCo > 0 || signLi < 0) ? InFrontOffset : BehindOffset), signCo, signLi);
        }
	}
	
	/// <summary>
	/// With UseTargetScaleFactor, Hide only starts the shrink by setting the target to 0; the trail
	/// stays visible until the factor reaches 0, unless forced.
	/// </summary>
	public void Hide(bool _bForce = false)
	{
        if (UseTargetScaleFactor)
        {
            TargetScaleFactor = 0f;
            if (_bForce || m_scaleFactor <= 0f)
            {
                m_scaleFactor = 0f;
                _setVisible(false);
            }
        }
        else 
        {
            _setVisible(false);
        }
	}
	
    /// <summary>
    /// Every visibility change clears the frozen item count, so the next draw takes a fresh one.
    /// </summary>
    private void _setVisible(bool _bValue)
    {
        m_bVisible = _bValue;

        if (ConservativeCircleNumber)
            m_conservativeCircleNumber = -1;
    }

	public void Show()
	{
        if (UseTargetScaleFactor)
        {
            TargetScaleFactor = 1f;
        }

		_setVisible(true);
		
		// The item is created once and kept across Hide and Show; it is parented to the owner and
		// deactivated, and the trail draws it through DrawAt.
		if (m_itemInstance == null)
		{
			m_itemInstance = (CircleTrailItem)GameObject.Instantiate(m_itemPrefab);

            m_itemInstance.transform.parent = m_owner.transform;
            m_itemInstance.transform.localPosition = Vector3.zero;
			
			m_itemInstance.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// After Destroy, a later Show creates a fresh instance.
	/// </summary>
	public void Destroy()
	{
		if (m_itemInstance != null)
		{
			GameObject.Destroy(m_itemInstance.gameObject);
			m_itemInstance = null;
		}
	}

    public bool Visible { get { return m_bVisible; } }

    public float StartX { get { return m_owner.x; } }
    public float StartY { get { return m_owner.y; } }

    public float EndX { get { return m_target.x; } }
    public float EndY { get { return m_target.y; } }

    /// <summary>
    /// Turns on drawing each item twice; nothing in this class turns it off again.
    /// </summary>
    public void DrawTwice(float _offset)
    {
        m_bDrawTwice = true;
        m_drawTwiceOffset = _offset;
    }

    public BeamImpact EndImpact { get; set; }
}
