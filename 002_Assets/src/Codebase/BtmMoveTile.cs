/*
 * Draws one tile of a movement path as a center sprite plus four arm sprites and animates their
 * alpha and scale toward per-sprite targets. The NSEW array indexes the arms as 0 north, 1 south,
 * 2 west and 3 east, with 4 for the center, and targetAlpha and targetScale share those indexes.
 * MoveDelta and MoveDeltaPrevious record the outgoing direction and rebuild which sprites are
 * visible, showing the arm toward the exit and the arm facing the entry. A last tile shows only
 * the center playing "end". Other tiles expose three sub-items, entry arm, center and exit arm,
 * whose alpha and scale follow a distance value along the tile through the update methods.
 */
using UnityEngine;

public class BtmMoveTile : ActorBase
{
	public tk2dAnimatedSprite			m_visualSpriteCenter;
	public tk2dAnimatedSprite			m_visualSpriteN;
	public tk2dAnimatedSprite			m_visualSpriteS;
	public tk2dAnimatedSprite			m_visualSpriteE;
	public tk2dAnimatedSprite			m_visualSpriteW;

	protected tk2dAnimatedSprite[]		m_visualSpritesNSEW;
	
	protected int						m_dirxIn;
	protected int						m_diryIn;

	protected int						m_dirxOut;
	protected int						m_diryOut;

	protected bool						m_bLastTile;

	protected eMoveTileType				m_moveType;

	/// <summary>
	/// One target per sprite index; alpha targets start at 0, and Awake sets the scale targets to
	/// 1.
	/// </summary>
	private float[]						targetAlpha = new float[5];
	private float[]						targetScale = new float[5];

	public int							TileDirOutX		{ get { return m_dirxOut; } }
	public int							TileDirOutY		{ get { return m_diryOut; } }

	public int							TileDirInX		{ get { return m_dirxIn; } }
	public int							TileDirInY		{ get { return m_diryIn; } }

	public eMoveTileType				MoveTileType	{ get { return m_moveType; } set { m_moveType = value; } }
	
	public void ResetDirXY()
	{
		m_dirxIn  = 0;
		m_diryIn  = 0;
		
		m_dirxOut = 0;
		m_diryOut = 0;
	}
	
	public override void Awake()
	{
		base.Awake();

		// Set the default scale to each sprite
		for (int i = 0; i < targetScale.Length; ++i )
			targetScale[i] = 1f;

		// Init. quick reference array
		m_visualSpritesNSEW			= new tk2dAnimatedSprite[5];
		// E and W fill indexes 3 and 2, matching the index order of Bool4 and of the arm logic
		// below.
		m_visualSpritesNSEW[0]		= m_visualSpriteN;
		m_visualSpritesNSEW[1]		= m_visualSpriteS;
		m_visualSpritesNSEW[3]		= m_visualSpriteE;
		m_visualSpritesNSEW[2]		= m_visualSpriteW;
		m_visualSpritesNSEW[4]		= m_visualSpriteCenter;

		// Reinit
		_hideAll();
	}

	protected override void _onVisibilityChanged(bool _newVisibility)
	{
		if (_newVisibility)
		{
			_showDependingDir();
		}
		else
		{
			// Hiding resets the tile to a regular move and restores full alpha and unit scale on
			// every sprite. The targets go to alpha 0 and scale 1, so the next display starts from
			// these values.
			MoveTileType = eMoveTileType.RegularMove;
			for (int i = 0; i < m_visualSpritesNSEW.Length; ++i)
			{
				targetAlpha[i] = 0f;
				targetScale[i] = 1f;

				m_visualSpritesNSEW[i].color = m_visualSpritesNSEW[i].color.a(1f);
				m_visualSpritesNSEW[i].scale = Vector3Extensions.uniform2d(1f);
			}

			_hideAll();
		}
	}

	protected override void _recomputeDepthPositionning()
	{
	}

	protected override void _register()
	{

	}

	protected override void _unregister()
	{

	}

	public void MoveDeltaPrevious(int _dx, int _dy)
	{
		if (Visible == false)
			return;

		m_dirxOut = _dx;
		m_diryOut = _dy;

		_showDependingDir();
	}

	protected void _log(int i)
	{
		Debug.Log("Rotate case " + i);
	}

	public void MoveDelta(int _dx, int _dy, int _lastDxOrientation)
	{
		if (Visible == false)
			return;

		m_dirxOut = _dx;
		m_diryOut = _dy;

		_showDependingDir(_lastDxOrientation);
	}

	public void LastTile(bool _bValue)
	{
		m_bLastTile = _bValue;
	}

	public void LastTileFacing(bool _bValue)
	{
		if (m_bLastTile == false)
			return;

		_showDependingDir(_bValue ? 1 : -1);
	}
	
	protected void _hideAll()
	{
		for (int i = 0; i < 5; ++i)
        {
			m_visualSpritesNSEW[i].Visible = false;
        }
    }

	protected void _showDependingDir(int _lastDxOrientation = 0)
	{
		// With the entry copied from the exit, an exit of (1,0) shows both the east and west arms.
		if (m_dirxIn == 0 && m_diryIn == 0)	// Fixes some tiles wrong orientation at the start of the game
		{
			m_dirxIn = m_dirxOut;
			m_diryIn = m_diryOut;
		}

		_hideAll();

		// With no exit direction, every sprite stays hidden.
		if (m_dirxOut == 0 && m_diryOut == 0)
			return;

		// Always display center one.
		m_visualSpritesNSEW[4].Visible = true;

		if (m_bLastTile)
		{
			// We go back to "done", no need to display anything else than last tile :)
			m_visualSpritesNSEW[4].Play("end");

			if (_lastDxOrientation != 0)
			{
				// A negative _lastDxOrientation such as -1 mirrors the end sprite horizontally; 0
				// keeps the normal scale.
				m_visualSpritesNSEW[4].transform.localScale = new Vector3(_lastDxOrientation, 1f, 1f);
			}
			else
			{
				m_visualSpritesNSEW[4].transform.localScale = Vector3.one;
			}
		}
		else
		{
			m_visualSpritesNSEW[4].transform.localScale = Vector3.one;

			m_visualSpritesNSEW[4].Play("dot");

			if (m_dirxOut > 0)
			{
				m_visualSpritesNSEW[3].Visible = true;
			}
			else if (m_dirxOut < 0)
			{
				m_visualSpritesNSEW[2].Visible = true;
			}

			if (m_diryOut > 0)
			{
				m_visualSpritesNSEW[0].Visible = true;
			}
			else if (m_diryOut < 0)
			{
				m_visualSpritesNSEW[1].Visible = true;
			}


			// Entry arms sit opposite the entry direction: coming in with positive x shows the
			// west arm, and positive y shows the south arm.
			if (m_dirxIn > 0)
			{
				m_visualSpritesNSEW[2].Visible = true;
			}
			else if (m_dirxIn < 0)
			{
				m_visualSpritesNSEW[3].Visible = true;
			}

			if (m_diryIn > 0)
			{
				m_visualSpritesNSEW[1].Visible = true;
			}
			else if (m_diryIn < 0)
			{
				m_visualSpritesNSEW[0].Visible = true;
			}
		}
	}

	public void updateScaleTarget(float _dist, float _distMin, float _distMax, float _scaleMagnetDist, float _targetScaleMax)
	{
		// Last tile have no scale animation
		if (m_bLastTile)
			return;

		// Sub-items sit between a quarter and three quarters of the range. With min 0 and max 1, i
		// = 0, 1 and 2 fall at 0.25, about 0.417 and about 0.583.
		var subitemCount  = _getSubElemCount();
		var boundDistance = (_distMax - _distMin) * 0.25f;
		var distA		  = _distMin +                boundDistance;
		var distB		  = _distMin + boundDistance * 3f;

		// If only 1 subitem it's central (which is at drawn at 50%)
		if (subitemCount == 1)
			distA = distB = _distMin + 0.5f * boundDistance;

		float subitemCountInv = 1f / subitemCount;

		for (int i = 0; i < subitemCount; ++i) 
		{
			var subItem = _getSubItem(i);
			var subDist = Mathf.Lerp(distA, distB, i * subitemCountInv);			// The subitem center ratio between min and max ratio
			var diffDst = Mathf.Abs(subDist - _dist);								// Distance from the subitem center and the mouse ratio
			
			// Only sub-items already passed by _dist and within _scaleMagnetDist grow, from
			// _targetScaleMax at zero gap down to 1 at the magnet edge. For example, magnet 0.2,
			// max 1.5 and gap 0.1 give 1.25. Scale is set directly, not through targetScale.
			if (subDist < _dist && diffDst < _scaleMagnetDist)
			{
				float t = diffDst / _scaleMagnetDist;
				subItem.scale = Vector3Extensions.uniform2d( Mathf.Lerp(_targetScaleMax, 1f, t) );
			}
			else
				subItem.scale = Vector3Extensions.uniform2d(1f);
		}
	}

	public void setScaleTarget(float _targetScale)
	{
		for (int i = 0; i < 5; ++i)
		{
			tk2dAnimatedSprite item = m_visualSpritesNSEW[i];
			
			_setTargetScale(item, _targetScale);
		}
	}

	public void setAlphaTarget(float _targetAlpha) 
	{
		for (int i = 0; i < 5; ++i)
		{
			tk2dAnimatedSprite item = m_visualSpritesNSEW[i];

			_setTargetAlpha(item, _targetAlpha);
		}
	}

	public void resetAlpha(float _alpha, float _targetAlpha = 0f)
	{
		// Sets the current alpha at once and the target separately, so updateAlpha then fades from
		// _alpha to _targetAlpha.
		for (int i = 0; i < 5; ++i)
		{
			tk2dAnimatedSprite item = m_visualSpritesNSEW[i];
			
			_setTargetAlpha(item, _targetAlpha);
			item.color = item.color.a(_alpha);
		}
	}

	public void updateAlpha(float _targetSpeed)
	{
		int subitemCount = _getSubElemCount();

		for (int i = 0; i < subitemCount; ++i)
		{
			var subitem			= _getSubItem(i);
			var subitemTarget	= _getTargetAlpha(subitem);

			var subitemAlpha	= subitem.color.a;

			// Moves a fixed fraction of the remaining gap on each call: speed 0.2 from 0 toward 1
			// gives 0.2, then 0.36.
			subitem.color		= subitem.color.a(subitemAlpha + (subitemTarget - subitemAlpha) * _targetSpeed);
		}
	}

	public void updateSinScale(Vector2 _amplitude, float _speed)
	{
		// Only the last tile has a sin scale animation
		if (m_bLastTile == false)
			return;

		// The sine is remapped from -1..1 to 0..1, so the scale oscillates between amplitude.x and
		// amplitude.y.
		_getSubItem(0).scale = Vector3Extensions.uniform2d( Mathf.Lerp(_amplitude.x, _amplitude.y, Mathf.Sin(Time.time * _speed) * 0.5f + 0.5f) );
	}
	
	public void updateScale(float _targetSpeed)
	{
		// Last tile have no scale animation
		if (m_bLastTile)
		 	return;

		int count = _getSubElemCount();
		
		for (int i = 0; i < count; ++i) {
			
			var subitem			= _getSubItem(i);
			var subitemTarget	= _getTargetScale(subitem);

			var subitemScale	= subitem.scale.x;
			
			// Only the x scale is read; the result is applied uniformly in 2D.
			subitem.scale       = Vector3Extensions.uniform2d(subitemScale + (subitemTarget - subitemScale) * _targetSpeed);
		}
	}
	
	public void updateAlphaTarget(float _t, float _tmin, float _tmax)
	{		
		// Last tile has always a central element that must be visible
		// It's the only element at 50%
		if (m_bLastTile)
		{
			var lastitem = _getSubItem(0);

			_setTargetAlpha(lastitem, 1.0f);
			return;
		}

		var subitemCount  = _getSubElemCount();
		var boundDistance = (_tmax - _tmin) * 0.25f;
		var distA		  = _tmin +                boundDistance;
		var distB		  = _tmin + boundDistance * 3f;

		// If only 1 subitem it's central (which is at drawn at 50%)
		if (subitemCount == 1)
			distA = distB = _tmin + 0.5f * boundDistance;
				
		float subitemCountInv = 1f / subitemCount;
		
		for (int i = 0; i < subitemCount; ++i) 
		{
			var subitem = _getSubItem(i);
			var subDist = Mathf.Lerp(distA, distB, i * subitemCountInv);
			
			// Sub-items whose position lies below _t target full alpha and the rest target zero,
			// so the path appears piece by piece as _t grows.
			if (subDist < _t) 
				_setTargetAlpha(subitem, 1.0f);
			else 
				_setTargetAlpha(subitem, 0.0f);
		}
	}
	
	/// <summary>
	/// One sub-item for a last tile, otherwise three: entry arm, center and exit arm.
	/// </summary>
	private int _getSubElemCount()
	{
		if (m_bLastTile) 
			return 1;
		
		return 3;
	}
	
	private tk2dAnimatedSprite _getSubItem(int _subItemId)
	{
		if (m_bLastTile)
			return m_visualSpriteCenter;
			
		switch (_subItemId) 
		{
		case 1:
			return m_visualSpriteCenter;
		case 0: 
		{
				// The entry direction id passes through OppositeDirId and is used directly as an
				// index into the NSEW array.
				int subId = ActorBase.OppositeDirId(ActorBase.DirIdFromDirxDiry(m_dirxIn, m_diryIn));
				return m_visualSpritesNSEW[subId];           
			}
		case 2:
			{
				int subId = ActorBase.DirIdFromDirxDiry(m_dirxOut, m_diryOut);
				return m_visualSpritesNSEW[subId];
			}
		
		}
		
		return m_visualSpriteCenter;
	}
	
	/// <summary>
	/// Finds the sprite by reference in the NSEW array; a sprite that is not in the array yields 0.
	/// </summary>
	private float _getTargetAlpha(tk2dAnimatedSprite _item)
	{
		for (int i = 0; i < 5 ; ++i)
		{
			if (m_visualSpritesNSEW[i] == _item)
				return targetAlpha[i];
		}

		return 0f;
	}
	
	/// <summary>
	/// Writes every slot holding this sprite; an unknown sprite changes nothing.
	/// </summary>
	private void _setTargetAlpha(tk2dAnimatedSprite _item, float _target) 
	{
		for (int i = 0; i < 5; ++i)
		{
			if (m_visualSpritesNSEW[i] == _item)
				targetAlpha[i] = _target;
		}
	}

	private float _getTargetScale(tk2dAnimatedSprite _item)
	{
		for (int i = 0; i < 5; ++i)
		{
			if (m_visualSpritesNSEW[i] == _item)
				return targetScale[i];
		}
		
		return 0f;
	}
	
	private void _setTargetScale(tk2dAnimatedSprite _item, float _target) 
	{
		for (int i = 0; i < 5; ++i)
		{
			if (m_visualSpritesNSEW[i] == _item)
				targetScale[i] = _target;
		}
	}
}
