
/*
 * Wraps a sprite drawn as a beam between two points on an owning actor, and caches the last
 * endpoints so the geometry is rebuilt only when something changes. Join is the per-frame entry
 * point. It may advance a random UV-offset timer, re-orients the sprite when the endpoints, max
 * distance, a forced flag or a pending refresh differ, and always draws. When the owner's x scale
 * is negative, the end x is mirrored about the owner's x before being stored, and SetOffset undoes
 * that mirror before calling Join again. Several setters do nothing when the sprite is missing.
 */
using UnityEngine;

public class WindTrail
{
	protected ActorBase m_owner;
	protected BtmSprite m_visual;
	protected Vector2 m_lastJoinStart = Vector2.zero;
	protected Vector2 m_lastJoinEnd = Vector2.zero;
	protected Vector4 m_offset = Vector4.zero;
	protected float m_lastMaxDist;
	
	protected float m_refreshTime;
	protected float m_refreshLeftTime;
	protected float m_minOffsetBetweenRefresh;
	protected bool m_bUvperturbator;
	protected bool m_bRefreshThisFrame;

	protected float m_scaleWidthTarget = 1f;
	protected float m_OffsetPerturbator;

	/// <summary>
	/// The sprite is created under the owner's object as a square of the given width, placed at z
	/// 1, and kept hidden until Show.
	/// </summary>
	public WindTrail(ActorBase _owner, float _width, Color _color, Material _baseMaterialOrNil = null, bool _bUseSubSprite = true)
	{
		m_owner = _owner;		
		if( _bUseSubSprite )
			m_visual = BtmSprite.CreateBtmSprite<BtmSubSprite>("windTrail", _owner.gameObject, _baseMaterialOrNil);
		else
			m_visual = BtmSprite.CreateBtmSprite<BtmSprite>("windTrail", _owner.gameObject, _baseMaterialOrNil);
		m_visual.LoadGraphics(_width, _width, _color);
		m_visual.z = 1f;
		m_visual.Visible = false;
	}

	//---------------------------------------------------------------------------------------------------
	// Getter
	public GameObject Root
	{
		get { return m_visual.Root; }	
	}	
	public float StartX
	{
		get { return m_lastJoinStart.x; }
	}
	public float StartY
	{
		get { return m_lastJoinStart.y; }
	}
	public float EndX
	{
		get { return m_lastJoinEnd.x; }
	}
	public float EndY
	{
		get { return m_lastJoinEnd.y; }
	}
	public bool Visible
	{
		get { return m_visual.Visible; }
	}

	//---------------------------------------------------------------------------------------------------
	public void CheckVoidOffset(bool _bCheck)
	{
		if (m_visual != null)
		{
			m_visual.CheckVoidOffset(_bCheck);
		}
	}

	public void SetCustomEndingDepth(float _depth)
	{
		if( m_visual != null )
			m_visual.SetCustomEndingDepth(_depth);
	}

	public void SetCustomStartingDepth(float _depth)
	{
		if( m_visual != null )
			m_visual.SetCustomStartingDepth(_depth);
	}

	public void SetOffset(Vector4 _offset)
	{
		// Only a changed offset forces a rebuild from the cached endpoints.
		if( m_offset != _offset )
		{
			m_offset = _offset;
			float endx = m_lastJoinEnd.x;
			// Join stored the end x already mirrored, so it is mirrored back before being passed
			// in. With owner x 10 and a stored 6, this gives 14, which Join maps back to 6.
			if (m_owner.transform.localScale.x < 0f)
				endx = m_owner.x + (m_owner.x - endx);
			Join(m_lastJoinStart.x, m_lastJoinStart.y, endx, m_lastJoinEnd.y, m_lastMaxDist, true);
		}
	}

	public void SetColor(Color _color)
	{
		if( m_visual != null )
			m_visual.SetColor(_color);
	}
	
	public Color GetColor()
	{
		// Return the color we want in this function.
		// For example on the ColorWidth component the visual is a sub component so return his color
		if( m_visual != null )
			return m_visual.GetColor();
		return Color.white;
	}
	
	public void SetUVperturbator(float _refreshTime, float _minOffsetBetweenRefresh)
	{
		m_refreshTime = _refreshTime;
		m_refreshLeftTime = _refreshTime;
		m_minOffsetBetweenRefresh = _minOffsetBetweenRefresh;
		// A refresh time of zero or less turns the random UV offset off; otherwise Join counts it
		// down.
		m_bUvperturbator = _refreshTime > 0;
		// here pertubation offset will be set on update
	}
	
	public void SetScaleWidthTarget(float _widthTarget, float _speed, bool _bInstant)
	{
		m_scaleWidthTarget = _widthTarget;
		m_visual.SetScaleWidthTarget(_widthTarget, _speed, _bInstant);
	}
	
	public bool ScaleWitdhTargetReached()
	{
		return m_visual.ScaleWidthTargetReached();
	}
	
	public void SetUVscale(float _uvScale)
	{
		if( m_visual != null )
			m_visual.UvScale = _uvScale;
	}
	
	public void setFlip(bool _flip)
	{
		if( m_visual == null )
			return;
		// Only the sign of UvScale changes: a scale of 2 becomes -2 when flipped and stays 2
		// otherwise.
		m_visual.UvScale = Mathf.Abs(m_visual.UvScale) * (_flip ? -1 : 1);
	}
	
	public void SetUVoffset(float _offset)
	{
		if( m_visual.UvOffset != _offset )
		{
			m_visual.UvOffset = _offset;
			// Setting the refresh flag makes the next Join rebuild even when the endpoints are
			// unchanged.
			m_bRefreshThisFrame = true;
		}
	}
	
	public void SetMaterial(Material _material)
	{
		if( m_visual != null )
			m_visual.SetMaterial(_material);
	}
	
	public void Destroy()
	{
		m_visual.Destroy ();
	}
	
	public void Show()
	{
		m_visual.Visible = true;
	}
	
	public void Hide()
	{
		m_visual.Visible = false;
	}
	
	public bool AutoHide()
	{
		// Hides the trail only once a width target of zero or less has been reached. Returns true
		// whenever the sprite is hidden, including when it was already hidden.
		if( m_visual.Visible && m_scaleWidthTarget <= 0 && m_visual.ScaleWidthTargetReached())
			Hide();
		return !m_visual.Visible;
	}
	
	public void Join(float _startx, float _starty, float _endx, float _endy, float _maxDist = 0f, bool _bForce = false, BeamImpact _impact = null, BeamImpact _impactStart = null)
	{
		// With beam display off, Join returns before touching the impact, the UV timer, the cache
		// or the drawing.
		if (!AndroidDebug.displayBeam)
			return;
		
		m_visual.SetBeamImpact(_impact, _impactStart);

		// check animation
		if( m_bUvperturbator && AndroidDebug.animateUV)
		{
			m_refreshLeftTime -= Time.deltaTime;
			// When the timer runs out, it resets to the full refresh time and picks a UV offset
			// between 0 and 10, which also marks a rebuild.
			if(m_refreshLeftTime <= 0f)
			{
				m_bRefreshThisFrame = true;
				m_refreshLeftTime = m_refreshTime;
				m_visual.UvOffset = Random.Range(0f, 10f);
			}
		} 
		
		// check an update is required
		if( _bForce || m_bRefreshThisFrame || System.Math.Abs(m_lastJoinStart.x-_startx) > 0.001f || System.Math.Abs(m_lastJoinStart.y-_starty) > 0.001f  || System.Math.Abs(m_lastJoinEnd.x-_endx) > 0.001f  || System.Math.Abs(m_lastJoinEnd.y-_endy) > 0.001f || System.Math.Abs(m_lastMaxDist-_maxDist) > 0.001f)
		{
			m_bRefreshThisFrame = false;
			if (m_owner.transform.localScale.x < 0f)
			{
				// Mirrors the end about the owner: with owner x 10 and end x 14, the stored and
				// drawn end x becomes 6.
				_endx = m_owner.x + (m_owner.x - _endx);
			}

			m_lastJoinStart.x = _startx;
			m_lastJoinStart.y = _starty;
			m_lastJoinEnd.x = _endx;
			m_lastJoinEnd.y = _endy;
			m_lastMaxDist = _maxDist;

			
			// The offset adds x and y to the start and z and w to the end. The cache excludes it,
			// so SetOffset can reapply a new offset.
			m_visual.Orientate(_startx + m_offset.x, _starty + m_offset.y, _endx + m_offset.z, _endy + m_offset.w, _maxDist);
		}

		// always draw
		m_visual.SpecificDraw();
	}

	public void AddStartOffset(bool _bStartOffset)
	{
		m_visual.AddStartOffset( _bStartOffset );
	}
	public void AddEndOffset(bool _bEndOffset)
	{
		m_visual.AddEndOffset( _bEndOffset );
	}
}
