/*
 * Assigns z depths to level positions from two planes built over a screen-sized grid, which is 17
 * by 11 until ChangeScreenSize is called, so depth depends on a position's x and y within one
 * screen. The constructor stores itself as the single instance that all the static methods use. A
 * DepthSorter must therefore be built before any static call, and building a later one replaces
 * the first.
 */
using UnityEngine;

public class DepthSorter
{
	protected static DepthSorter m_Instance = null;
	
	protected BtmMain 	m_main;
	
	protected Vector4 	m_planEquation1 = Vector4.zero;
	protected Vector4 	m_planEquation2 = Vector4.zero;

	protected int 		m_screenw = 17;
	protected int 		m_screenh = 11;
	
	const float Offset = 20.0f; // ceil of z
	
	public DepthSorter(BtmMain _main)
	{
		m_Instance = this;
		m_main = _main;
		
		_computePlanEquation();
	}

	public static void ComputeDepth(int _layerID, ref Vector3 _inOutPosition, float _offsetx, float _offsety)
	{
		m_Instance._computeDepth(_layerID, ref _inOutPosition, _offsetx, _offsety);
	}
	
	public static float GetMaxZ()
	{
		return m_Instance._getMaxZ();
	}

	public static float GetMinZ()
	{
		return m_Instance._getMinZ();
	}
	
	public static void ChangeScreenSize(int _newW, int _newH)
	{
		m_Instance.m_screenh = _newH;
		m_Instance.m_screenw = _newW;
		
		m_Instance._computePlanEquation();
	}
	protected float _getMaxZ()
	{
		return Offset;
	}
	protected float _getMinZ()
	{
		// The smallest z is taken at the far corner (screenw, screenh); with the default 17 by 11
		// grid this gives -22 + 2 + 20 = 0.
		if( m_planEquation1.z != 0.0f )
		{
			// compute largest z
			Vector3 extremePt = new Vector3((float)m_screenw, (float)m_screenh, 0.0f);
			float zmax = -1.0f * _getZ(ref m_planEquation1, ref extremePt);
			zmax += -1.0f * _getZ(ref m_planEquation2, ref extremePt);
			zmax += Offset;
			return zmax;
		}
		
		return 0.0f;

	}
	protected void _computeDepth(int _layerID, ref Vector3 _inOutPosition,
	                         float _offsetx, float _offsety)
	{
		// A zero z coefficient, which a screen height or width of 0 produces, leaves z unsolvable
		// from the plane, so the depth falls back to 0.
		if( m_planEquation1.z != 0.0f )
		{			
			Vector3 pos = _inOutPosition;
			pos.x = pos.x % m_screenw + _offsetx;
			pos.y = pos.y % m_screenh + _offsety;
			
			// round cause some errors...
			pos.x = Mathf.Round(pos.x);
			pos.y = Mathf.Round(pos.y);
			
			// The two planes work out to z = -2y and z = 2x/screenw, so the result is 20 - 2y +
			// 2x/screenw after x wraps at screenw and y wraps at screenh; for example, position
			// (0,1) gets 18.
			_inOutPosition.z = -1.0f * _getZ(ref m_planEquation1, ref pos);
			_inOutPosition.z += -1.0f * _getZ(ref m_planEquation2, ref pos);
			_inOutPosition.z += Offset;
		}
		else
		{
			Debug.Log("Infinite depth solutions");
			_inOutPosition.z = 0.0f;
		}
	}
	
	protected float _getZ(ref Vector4 _plane, ref Vector3 _value)
	{
		// For the plane ax+by+cz+w=0 this returns (ax+by+w)/c, which is the plane's z negated;
		// that is why callers multiply the result by -1.
		return (_plane.x*_value.x + _plane.y*_value.y + _plane.w)/_plane.z;
	}
		   
	protected Vector4 _getPlaneEquation(Vector3 _pt0, Vector3 _pt1, Vector3 _pt2)
	{
		Vector3 x = _pt1 - _pt0;
		x.Normalize();
		
		Vector3 tmp = _pt2 - _pt0;
		tmp.Normalize();
		
		// This is the normal of the plane through the three points; w is then chosen so that the
		// plane passes through _pt0.
		Vector3 z = Vector3.Cross(tmp, x);
		
		float w = -1.0f * Vector3.Dot(_pt0, z);
		
		return new Vector4(z.x, z.y, z.z, w);

	}
	
	protected void _computePlanEquation()
	{
		float ratio = 2.0f;
		
		// compute first plane
		Vector3 pt00 = Vector3.zero;
		Vector3 pt01 = new Vector3((float)m_screenw, 0.0f, 0.0f);
		// The first plane drops by ratio (2) in z for each unit of y and does not depend on x.
		Vector3 pt02 = new Vector3((float)m_screenw, (float)m_screenh, -m_screenh*ratio);
		
		m_planEquation1 = _getPlaneEquation(pt00, pt01, pt02);
		
		
		// compute second plane
		Vector3 pt10 = Vector3.zero;
		Vector3 pt11 = new Vector3(0.0f, ratio * 0.5f, 0.0f);
		Vector3 pt12 = new Vector3((float)m_screenw, ratio * 0.5f, 0.0f);
		// Here pt12 gets z = 2, the un-negated value at y = 1, which tilts the second plane by 2
		// across the screen width in x.
		pt12.z = _getZ(ref m_planEquation1, ref pt12);
		
		m_planEquation2 = _getPlaneEquation(pt10, pt11, pt12);
	}
}
