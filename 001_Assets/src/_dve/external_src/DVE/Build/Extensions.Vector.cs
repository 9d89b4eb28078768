/*
 * MeshData holds the vertex positions, UVs, colors and index list for a mesh on the CPU side. It
 * can preallocate these arrays for a batch of quads with the index pattern already filled in, push
 * them into a Unity Mesh, and compare them against one. The usual order is to construct or call
 * init, fill the vertex arrays, then call apply. The Vector2 and Vector3 extensions add
 * per-component multiply and divide, reciprocals, per-axis tolerance tests, 2D rotation from an
 * angle or a precomputed cos/sin pair, and a lerp with a separate clamped factor per axis.
 */
using System;
using UnityEngine;

public class MeshData
{
	public Vector3[]	vertices;
	public Vector2[]	uvs;
	public Color[]		colors;
	public int[]		triangles;

	public MeshData()
	{

	}

	public MeshData( int _quadCount )
	{
		init( _quadCount );
	}

	public MeshData( int _vertexCount, int _triangleCount )
	{
		init( _vertexCount, _triangleCount );
	}
	
	/// <summary>
	/// Each quad takes 4 vertices and 6 indices, forming the triangles (0,1,2) and (2,3,0). For
	/// example, quad i=2 gets vertOffset 8 and triOffset 12, which writes indices 8,9,10,10,11,8.
	/// Vertex data is left at its defaults for the caller to fill.
	/// </summary>
	public void init( int _quadCount )
	{
		init( _quadCount * 4, _quadCount * 6 );

		for( int i = 0; i < _quadCount; i++ )
		{
			int vertOffset	= i * 4;
			int triOffset	= i * 6;

			triangles[ triOffset + 0 ] = vertOffset + 0;
			triangles[ triOffset + 1 ] = vertOffset + 1;
			triangles[ triOffset + 2 ] = vertOffset + 2;
						
			triangles[ triOffset + 3 ] = vertOffset + 2;
			triangles[ triOffset + 4 ] = vertOffset + 3;
			triangles[ triOffset + 5 ] = vertOffset + 0;
		}
	}

	/// <summary>
	/// This allocates new arrays and drops any earlier ones. The second count is the length of the
	/// index array, so each triangle takes three entries; uvs and colors are sized to match the
	/// vertices.
	/// </summary>
	public void init( int _vertexCount, int _triangleCount )
	{
		vertices	= new Vector3[ _vertexCount ];
		uvs			= new Vector2[ _vertexCount ];
		colors		= new Color[ _vertexCount ];
		triangles	= new int[ _triangleCount ];
	}

	/// <summary>
	/// Vertices are assigned before triangles so that Unity checks the new indices against the new
	/// vertex count. Bounds are then recalculated because the positions changed.
	/// </summary>
	public void apply( Mesh _mesh )
	{
		_mesh.vertices	= vertices;
		_mesh.uv		= uvs;
		_mesh.colors	= colors;
		_mesh.triangles	= triangles;

		_mesh.RecalculateBounds();
	}

	/// <summary>
	/// The count checks come first, so arrays of different sizes short-circuit before any element
	/// comparison. The assertion only checks this object's own arrays, not the mesh.
	/// </summary>
	public bool isContentEqual( Mesh _mesh )
	{
		int vCount = vertices.Length;
		int tCount = triangles.Length;

		DebugExt.AssertError( uvs.Length == vCount && colors.Length == vCount, "all mesh dimensions should be equal" );
		return
			_mesh.vertexCount == vCount &&
			_mesh.triangles.Length == tCount &&
			vertices.isContentEqual( _mesh.vertices,	vCount ) &&
			uvs.isContentEqual( _mesh.uv,				vCount ) &&
			colors.isContentEqual( _mesh.colors,		vCount ) &&
			triangles.isContentEqual( _mesh.triangles,	tCount );
	}

	/// <summary>
	/// This draws with GUILayout, so it only works when called from inside OnGUI.
	/// </summary>
	public void debug( string _header )
	{
		GUILayout.Label( string.Format(
			"{3}\r\n\tverts\t{0}\r\n\ttris\t{1}\r\n\tuvs\t{2}",
			vertices.Length,
			triangles.Length,
			uvs.Length,
			_header
		) );
	}
}



namespace UnityEngine
{
	public static class Vector2Extensions
	{
		/// <summary>
		/// Rotates 90 degrees counterclockwise, so (1,0) becomes (0,1).
		/// </summary>
		public static Vector2 perpendicular( this Vector2 _this )
		{
			return new Vector2( -_this.y, _this.x );
		}
		
		public static Vector2 mult( this Vector2 _this, Vector2 _v )
		{
			return new Vector2( _this.x * _v.x, _this.y * _v.y );
		}

		public static Vector2 div( this Vector2 _this, Vector2 _v )
		{
			return new Vector2( _this.x / _v.x, _this.y / _v.y );
		}

		/// <summary>
		/// A zero component gives infinity, following float division rules.
		/// </summary>
		public static Vector2 oneOver( this Vector2 _this )
		{
			return new Vector2( 1.0f / _this.x, 1.0f / _this.y );
		}

		/// <summary>
		/// Each axis is tested on its own with an inclusive bound, which makes the allowed region a
		/// square rather than a circle.
		/// </summary>
		public static bool approx( this Vector2 _a, Vector2 _b, float _epsilon = 0.000001f )
		{
			return	Math.Abs( _a.x - _b.x ) <= _epsilon
				&&	Math.Abs( _a.y - _b.y ) <= _epsilon
			;
		}

		/// <summary>
		/// The angle is in radians.
		/// </summary>
		public static Vector2 rotate( this Vector2 _this, float _a )
		{
			return _this.rotate( Mathf.Cos( _a ), Mathf.Sin( _a ) );
		}

		public static Vector2 rotate( this Vector2 _this, float _cos, float _sin )
		{
			return rotate( _this.x, _this.y, _cos, _sin );
		}

		/// <summary>
		/// Standard 2D rotation: rotating (1,0) with cos 0 and sin 1 gives (0,1).
		/// </summary>
		public static Vector2 rotate( float _x, float _y, float _cos, float _sin )
		{
			return new Vector2( _x * _cos - _y * _sin, _y * _cos + _x * _sin );
		}

		public static Vector2 rotateAround( this Vector2 _this, Vector2 _pivot, float _a )
		{
			return _this.rotateAround( _pivot, Mathf.Cos( _a ), Mathf.Sin( _a ) );
		}

		/// <summary>
		/// Shifts the point so the pivot is the origin, rotates it, then shifts back. Passing cos
		/// and sin lets callers reuse them across many points.
		/// </summary>
		public static Vector2 rotateAround( this Vector2 _this, Vector2 _pivot, float _cos, float _sin )
		{
			Vector2	point	= _this - _pivot;
					point	= point.rotate( _cos, _sin );
			return _pivot + point;
		}

		/// <summary>
		/// Each axis has its own factor, clamped to [0,1]. From (0,0) to (10,10) with tx 0.5 and ty
		/// 2, the result is (5,10).
		/// </summary>
		public static Vector2 lerp( Vector2 _from, Vector2 _to, float _tx, float _ty )
		{
			_tx = Mathf.Clamp01( _tx );
			_ty = Mathf.Clamp01( _ty );
			return new Vector2(
				_from.x + ( _to.x - _from.x ) * _tx,
				_from.y + ( _to.y - _from.y ) * _ty
			);
		}
	}

	public static class Vector3Extensions
	{
		/// <summary>
		/// Only x and y are rotated; z is kept as it is.
		/// </summary>
		public static Vector3 perpendicular( this Vector3 _this )
		{
			return new Vector3( -_this.y, _this.x, _this.z );
		}
		
		public static Vector3 mult( this Vector3 _this, Vector3 _v )
		{
			return new Vector3( _this.x * _v.x, _this.y * _v.y, _this.z * _v.z );
		}

		public static Vector3 div( this Vector3 _this, Vector3 _v )
		{
			return new Vector3( _this.x / _v.x, _this.y / _v.y, _this.z / _v.z );
		}

		public static Vector3 oneOver( this Vector3 _this )
		{
			return new Vector3( 1.0f / _this.x, 1.0f / _this.y, 1.0f / _this.z );
		}

		public static bool approx( this Vector3 _a, Vector3 _b, float _epsilon = 0.000001f )
		{
			return	Math.Abs( _a.x - _b.x ) <= _epsilon
				&&	Math.Abs( _a.y - _b.y ) <= _epsilon
				&&	Math.Abs( _a.z - _b.z ) <= _epsilon
			;
		}

		public static Vector3 uniform( float _xyz )
		{
			return new Vector3( _xyz, _xyz, _xyz );
		}

		/// <summary>
		/// z is fixed at 1, so the result can serve as a scale that leaves z unchanged.
		/// </summary>
		public static Vector3 uniform2d( this float _xy )
		{
			return new Vector3( _xy, _xy, 1.0f );
		}
	}
}
