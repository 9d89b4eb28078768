/*
 * Draws a single coloured quad through a mesh it builds itself, and can stretch that quad into a
 * strip between two points with tiled UVs. CreateBtmSprite makes the GameObject, whose Awake
 * caches the transform and components; it then parents the sprite, picks a material and forces the
 * position. LoadGraphics must run before Orientate or a colour change, because both work on the
 * mesh it builds. Position and rotation are kept in cached fields and written to the transform
 * only when they change. The virtual no-op members are hooks for subclasses.
 */
using System;

using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class BtmSprite : MonoBehaviour 
{
        /// <summary>
        /// This material is shared by every BtmSprite. It is fetched from the gameplay table the
        /// first time SetMaterial gets null and reused after that.
        /// </summary>
        static protected Material m_SharedMaterial = null;

	protected GameObject	m_owner;
	protected Transform 	m_transform;
	protected MeshFilter	m_meshFilter;
	protected MeshRenderer 	m_meshRenderer;
	protected Mesh		m_mesh;
	protected Material	m_material;
	protected Vector3 	m_pivot = Vector3.zero;

	protected Vector2	m_size = Vector2.zero;
	protected Color 	m_color = Color.white;
 
        protected Vector2[] m_uvRef = null;
        protected float m_uvOffset = 0f;

	/// <summary>
	/// Mirrors the renderer's enabled state and starts true, matching a fresh renderer.
	/// </summary>
	protected bool 		m_bVisible = true;
	/// <summary>
	/// These are cached copies of the transform's local rotation and position, read in Awake. The
	/// setters compare against them to skip unchanged writes.
	/// </summary>
	protected Vector3 	m_rotation;
	protected Vector3 	m_position;

	public GameObject Root
	{
		get{ return m_owner; }
	}

        public Transform RootTR
        {
            get { return m_transform; }
        }

	public float rz
	{
		get{ return m_rotation.z; }
		set{ _setRotation( value );}
	}

	public float x
	{
		get { return m_position.x; }
		set {	_setPosition( value, m_position.y ); }
	}

	public float y
	{
		get { return m_position.y; }
		set {	_setPosition( m_position.x, value );	}
	}                                                        

	public float z
	{
		get { return m_position.z; }
		set 
		{ 	if ( value != m_position.z )
			{
				m_position.z = value;
				m_transform.localPosition = m_position;
			}
		}
	}

	public bool Visible
	{
		get 
		{
			return m_bVisible;
		}
		set
		{
			if ( m_bVisible != value )
			{
				m_bVisible = value;
				m_meshRenderer.enabled = value;
			}
		}
	}

	/// <summary>
	/// This is the texture length per repeat along the strip in Orientate. Only Orientate reads it,
	/// so a change shows on the next Orientate call.
	/// </summary>
	protected float m_uvScale = 1f;

	public float UvScale
	{
		get{ return m_uvScale;}
		set
		{
			if( m_uvScale != value )
			{
				m_uvScale = value;
			}
		}
	}

	public float UvOffset
	{
		get{ return m_uvOffset; }
		set { m_uvOffset = value; }
	}

	public void SetPosition( float _x, float _y, bool _bForce = false )
	{
		_setPosition( _x, _y, _bForce );
	}

	/// <summary>
	/// Keeps z unchanged; _bForce writes even when the cache already matches.
	/// </summary>
	protected void _setPosition( float _x, float _y, bool _bForce = false )
	{
		if ( _bForce || m_position.x != _x || m_position.y != _y )
		{
			m_position.x = _x;
			m_position.y = _y;
			m_transform.localPosition = m_position;
		}
	}

	public void SetRotation( float _z )
	{
		_setRotation( _z );
	}

	/// <summary>
	/// Only z changes; x and y keep the values read in Awake.
	/// </summary>
	protected void _setRotation( float _z )
	{               
		if ( m_rotation.z != _z )
		{
			m_rotation.z = _z;
			m_transform.localEulerAngles = m_rotation;
		}
	}
	
        public float Width
        {
                get { return m_size.x; }
        }
                
        public float Height
        {
                get { return m_size.y; }
        }
                
	static public BtmSprite CreateBtmSprite( string _name, GameObject _parent, Material _baseMaterialOrNil = null  )
	{
		return CreateBtmSprite<BtmSprite>( _name, _parent, _baseMaterialOrNil );
	}
                
	/// <summary>
	/// AddComponent runs Awake right away, so components are cached before SetParent. Reparenting
	/// keeps the world position, which changes the local one while the cache still holds Awake's
	/// value. The forced (0, 0) write makes the transform and the cache agree.
	/// </summary>
	static public T CreateBtmSprite<T>( string _name, GameObject _parent, Material _baseMaterialOrNil = null ) where T : BtmSprite
	{
		GameObject go = new GameObject( _name );
                
		T btm = go.AddComponent<T>();
                
		btm.SetParent( _parent );
		btm.SetMaterial( _baseMaterialOrNil );
		btm._setPosition(0f,0f,true);
                
		return btm;
	}

        /// <summary>
        /// These are hooks for subclasses. Here they do nothing, and ScaleWidthTargetReached
        /// reports true.
        /// </summary>
        public virtual void CheckVoidOffset( bool _bCheck ) { }
        public virtual void SpecificDraw() { }
        public virtual void SetBeamImpact( BeamImpact _impact, BeamImpact _impactStart = null ) { }
        public virtual void AddStartOffset( bool _bStartOffset ) { }
        public virtual void AddEndOffset( bool _bEndOffset ) { }

        public virtual void SetScaleWidthTarget( float _widthTarget, float _speed, bool _bInstant ) { }
        public virtual bool ScaleWidthTargetReached() { return true; }

	void Awake()
	{
		m_owner = gameObject;
		m_meshFilter = m_owner.GetComponent<MeshFilter>();
		m_meshRenderer = m_owner.GetComponent<MeshRenderer>();

		m_transform = m_owner.transform;
		m_position = m_transform.localPosition;
		m_rotation = m_transform.localEulerAngles; 
	}

	/// <summary>
	/// Null selects the static shared material.
	/// </summary>
	public void SetMaterial( Material _material )
	{
			if( _material != null )
			{
					m_meshRenderer.material = _material;
			}
                        else
                        {
                                if ( m_SharedMaterial == null )
                                {
                                        m_SharedMaterial = BtmMain.Instance.GameplayTable.m_defaultBlockPalette.m_btmSpriteSharedMaterial;
                                }

                                m_meshRenderer.material = m_SharedMaterial;
                        }
        }

	/// <summary>
	/// A null parent leaves the object unparented and its layer unchanged. Otherwise the layer is
	/// copied from the parent, for this object only.
	/// </summary>
	protected void SetParent( GameObject _parent )
	{
		if ( _parent != null )
		{
			m_transform.parent = _parent.transform;
			m_owner.layer = _parent.layer;
		}
	}
        
	public void Destroy()
	{
		_destroy();
	}
	
	/// <summary>
	/// Destroys the whole GameObject and clears m_owner, so a second call does nothing.
	/// </summary>
	protected void _destroy()
	{
		if ( m_owner != null )
		{
			Destroy( m_owner );
                        m_owner = null;
		}
	}
        
	/// <summary>
	/// The pivot is the centre, so the quad is centred on the object. Example: _w 2 and _h 4 give
	/// corners (-1, 2), (1, 2), (-1, -2) and (1, -2).
	/// </summary>
	public void LoadGraphics( float _w, float _h, Color _color )
	{
		m_size.x = _w;
		m_size.y = _h;

                m_pivot.x = _w * 0.5f;
                m_pivot.y = _h * 0.5f;
                        
		_buildMesh();
                _setColor( _color );
	}
	
	/// <summary>
	/// Turns the quad into a strip of Width running from start to end. Both points are given in
	/// world space and made relative to the object's world position. Nothing happens before
	/// LoadGraphics.
	/// </summary>
	public virtual void Orientate( float _startx, float _starty, float _endx, float _endy, float _maxDist )
	{
		if ( m_mesh != null )
		{
			Vector3 segment = Vector3.zero;
			segment.x = _endx - _startx;
			segment.y = _endy - _starty;
			// This is the squared length, so the _maxDist test compares it against _maxDist² and
			// needs no square root.
			float distance = segment.sqrMagnitude;

			Vector3[] v3 = m_mesh.vertices;
                        
			if ( distance > 0f )
			{
				segment.Normalize();
                                
				// Example: start (0, 0), end (6, 8) and _maxDist 5 give 100 > 25, so end becomes
				// (3, 4). A _maxDist of 0 or less means no limit.
				if ( _maxDist > 0f && ( distance > _maxDist * _maxDist ) )
				{
					_endx = _startx + segment.x * _maxDist;
					_endy = _starty + segment.y * _maxDist;
				}
                                
				Vector3 objPos = m_transform.position;
				_startx -= objPos.x;
				_starty -= objPos.y;
				_endx -= objPos.x;
				_endy -= objPos.y;

				// This is the perpendicular of the unit segment in the xy plane, scaled to half
				// the width. For segment (0.6, 0.8) it is (0.8, -0.6); with Width 2, vertices 0
				// and 1 sit at start ± (0.8, -0.6) and vertices 2 and 3 at end ± the same.
				Vector3 cross = Vector3.Cross( segment, Vector3.forward );
				cross.x *= ( Width * 0.5f );
				cross.y *= ( Width * 0.5f );

				v3[0].x = _startx + cross.x;
				v3[0].y = _starty + cross.y;

				v3[1].x = _startx - cross.x;
				v3[1].y = _starty - cross.y;

				v3[2].x = _endx + cross.x;
				v3[2].y = _endy + cross.y;

				v3[3].x = _endx - cross.x;
				v3[3].y = _endy - cross.y;
			}
			else
			{
				// A zero length collapses all vertices onto start, so nothing is drawn.
				for ( int i = 0; i < v3.Length; ++i )
				{
					v3[i].x = _startx;
					v3[i].y = _starty;
				}
			}

			// UVs are rewritten only for a non-default scale or a positive offset; otherwise the
			// mesh keeps the UVs it last had.
			if ( m_uvScale != 1f || UvOffset > 0f )
			{
				float scale = 1f / m_uvScale;

				// Vertices 0 and 3 are opposite corners, and the larger of their x and y spans
				// stands for the strip's length. Example: a span of 10 with m_uvScale 2 gives v
				// from UvOffset to UvOffset + 5.
				float deltax = Mathf.Abs(v3[3].x - v3[0].x);
				float deltay = Mathf.Abs(v3[3].y - v3[0].y);

				if ( deltax > deltay )
				{
					scale *= deltax;
				}
				else
				{
					scale *= deltay;
				}
				m_uvRef[0] = new Vector2(0f,        UvOffset);
				m_uvRef[1] = new Vector2(1f,        UvOffset);
				m_uvRef[2] = new Vector2(0f, 1f*scale + UvOffset);
				m_uvRef[3] = new Vector2(1f, 1f*scale + UvOffset);
				m_mesh.uv = m_uvRef;
			}
			
			m_mesh.vertices = v3;
			m_mesh.RecalculateBounds();
		}
	}
	
	public void SetColor( Color _color )
	{
                _setColor( _color );
	}

	public Color GetColor()
	{
		return m_color;
	}
	
	public void SetLayer( int _layerID )
	{
		m_transform.gameObject.layer = _layerID;
	}

	/// <summary>
	/// The mesh is reused on later calls, so LoadGraphics can resize it in place. Vertex order is
	/// top-left, top-right, bottom-left, bottom-right around the pivot, with v = 1 on the top edge.
	/// </summary>
	protected void _buildMesh()
	{
		if ( m_mesh == null )
		{
			m_mesh = new Mesh ();
                        m_mesh.hideFlags = HideFlags.DontSave;
		}
		
		Vector3[] v = new Vector3[4];
		v[0] = new Vector3( -m_pivot.x,  0.0f + m_pivot.y, 0 );
		v[1] = new Vector3(  m_size.x - m_pivot.x,  0f + m_pivot.y, 0 );
		v[2] = new Vector3( -m_pivot.x, -m_size.y + m_pivot.y, 0 );
		v[3] = new Vector3(  m_size.x - m_pivot.x, -m_size.y + m_pivot.y, 0 );
		m_mesh.vertices = v;

		// Two triangles, (0, 1, 2) and (2, 1, 3), cover the quad.
		int[] t = new int[6] {  0, 1, 2,
									2, 1, 3 	};
		m_mesh.triangles = t;

		m_uvRef = new Vector2[4];
		m_uvRef[0] = new Vector2(0f, 1f);
		m_uvRef[1] = new Vector2(1f, 1f);
		m_uvRef[2] = new Vector2(0f, 0f);
		m_uvRef[3] = new Vector2(1f, 0f);
        	m_mesh.uv = m_uvRef;

		Vector3[] n = new Vector3[4];
		// All normals point to -z.
		n[0] = new Vector3( 0f, 0f, -1f );
		n[1] = new Vector3( 0f, 0f, -1f );
		n[2] = new Vector3( 0f, 0f, -1f );
		n[3] = new Vector3( 0f, 0f, -1f );
		m_mesh.normals = n;

		Color[] c = new Color[4];
		c[0] = m_color;
		c[1] = m_color;
		c[2] = m_color;
		c[3] = m_color;
		m_mesh.colors = c;

		m_mesh.RecalculateBounds();
		m_meshFilter.mesh = m_mesh;
		// Falls back to the shared material only when the renderer has none.
		if ( m_meshRenderer.sharedMaterial == null )
		{
			m_meshRenderer.material = m_SharedMaterial;
		}
	}
	
	/// <summary>
	/// Skips when the colour is unchanged. Otherwise it repaints every vertex, so a new colour
	/// needs the mesh from LoadGraphics.
	/// </summary>
	protected virtual void _setColor( Color _color )
	{
		if ( _color != m_color )
		{
			m_color = _color;
			Color[] colors = m_mesh.colors;
			for ( int i = 0; i < colors.Length; ++i )
			{
				colors[i] = _color;
			}
			m_mesh.colors = colors;
		}
	}
        
	/// <summary>
	/// Both custom depths are only stored here; nothing in this class reads them.
	/// </summary>
	protected float m_customEndingDepth;
	
	public void SetCustomEndingDepth( float _depth )
	{
		m_customEndingDepth = _depth;
	}
	
	protected float m_customStartingDepth;
	
	public void SetCustomStartingDepth( float _depth )
	{
		m_customStartingDepth = _depth;
	}
}
