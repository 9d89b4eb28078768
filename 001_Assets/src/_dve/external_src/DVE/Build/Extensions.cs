/*
 * Extends Unity's Texture, Transform, GameObject and Component with helpers for hierarchy searches
 * and transform access. The searches either walk down depth-first, with an option to skip inactive
 * objects, or walk up the parent chain to the root. Other helpers test ancestry, enumerate and
 * destroy children, set the layer on a whole subtree, and read or write single axes, 2D parts and
 * z angles in radians. Each setter reads the current vector, changes it and writes it back.
 * ComponentExtensions forwards to the GameObject and Transform versions, so the same calls work
 * from any component.
 */
using UnityEngine;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class TextureExtensions
	{
		/// <summary>
		/// If the height is zero the float division gives infinity or NaN. For example, 1920 by
		/// 1080 gives about 1.778.
		/// </summary>
		public static float ratio( this Texture _this )
		{
			return (float)_this.width / (float)_this.height;
		}
	}

	public static class TransformExtensions
	{
		/// <summary>
		/// This is a preorder depth-first search: it checks this object, then each child's subtree
		/// in order, and returns the first match. When inactive objects are excluded, an inactive
		/// object prunes its whole subtree, because none of its descendants are active in the
		/// hierarchy.
		/// </summary>
		public static T getComponentInChildren< T >( this GameObject _this, bool _includeInactive = true ) where T : Component
		{
			if( !_includeInactive && !_this.activeInHierarchy )
				return null;
			
			T rslt = _this.GetComponent< T >();

			// Unity's bool conversion is false both for null and for destroyed objects.
			if( rslt )
				return rslt;

			var tf = _this.transform;
			foreach( Transform child in tf )
			{
				// child is a Transform, so this call goes through
				// ComponentExtensions.getComponentInChildren back to the child's GameObject.
				rslt = child.getComponentInChildren< T >( _includeInactive );
				
				if( rslt )
					return rslt;
			}

			return null;
		}

		public static T[] getComponentsInChildren< T >( this GameObject _this, bool _includeInactive = true ) where T : Component
		{
			return _this.GetComponentsInChildren< T >( _includeInactive );
		}

		/// <summary>
		/// The search starts at the parent, so this object itself is skipped; a root object returns
		/// null.
		/// </summary>
		public static T getComponentInAncestors< T >( this Transform _child ) where T : Component
		{
			Transform parent = _child.parent;
			return parent ? parent.getComponentInAncestorsOrSelf< T >() : null;
		}

		public static T getComponentInAncestorsOrSelf< T >( this Transform _child ) where T : Component
		{
			T rslt = _child.GetComponent< T >();

			if( rslt )
				return rslt;

			Transform parent = _child.parent;
			return parent
				? parent.getComponentInAncestorsOrSelf< T >()
				: null
			;
		}

		public static List< T > getComponentsInAncestors< T >( this Transform _child ) where T : Component
		{
			Transform parent = _child.parent;
			return parent ? parent.getComponentsInAncestorsOrSelf< T >() : new List< T >();
		}

		/// <summary>
		/// The do-while loop always checks this object first, then each parent up to the root.
		/// Results are ordered nearest first, and the list is empty when nothing matches.
		/// </summary>
		public static List< T > getComponentsInAncestorsOrSelf< T >( this Transform _child ) where T : Component
		{
			List< T > rslt = new List< T >();

			do
			{
				T component = _child.GetComponent< T >();

				if( component )
					rslt.Add( component );

				_child = _child.parent;
			}
			while( _child );
			
			return rslt;
		}
		
		/// <summary>
		/// An object counts as its own ancestor. The recursion goes as deep as the hierarchy.
		/// </summary>
		public static bool isMyAncestor( this Transform _child, Transform _ancestor )
		{
			if( _child == _ancestor )
				return true;

			Transform parent = _child.parent;
			if( parent )
				return isMyAncestor( parent, _ancestor );

			return false;
		}

		/// <summary>
		/// This does the same upward walk as isMyAncestor with the arguments swapped, so an object
		/// also counts as its own descendant.
		/// </summary>
		public static bool isMyDescendant( this Transform _ancestor, Transform _child )
		{
			if( _child == _ancestor )
				return true;

			Transform parent = _child.parent;
			if( parent )
				return isMyDescendant( _ancestor, parent );

			return false;
		}

		/// <summary>
		/// Returns a snapshot array, so later reparenting or destruction does not disturb a loop
		/// over it.
		/// </summary>
		public static Transform[] getChildren( this Transform _this )
		{
			var childCount	= _this.childCount;
			var rslt		= new Transform[ childCount ];

			for( var i = 0; i < childCount; i++ )
				rslt[ i ] = _this.GetChild( i );

			return rslt;
		}

		public static Transform[] getChildrenSortedByName( this Transform _this )
		{
			return global::MiscUtility.SortByName< Transform >(
				_this.getChildren()
			);
		}

		/// <summary>
		/// Names are prepended while walking up the chain, so a root "A" with child "B" gives
		/// "A/B".
		/// </summary>
		public static string fullName( this Transform _this )
		{
			var	sb		= new System.Text.StringBuilder();
			var	parent	= _this;

			while( parent )
			{
				sb.Insert( 0, parent.name );
				parent = parent.parent;
				if( parent )
					sb.Insert( 0, '/' );
			}

			return sb.ToString();
		}

		/// <summary>
		/// Iterating a snapshot keeps the loop steady: Destroy takes effect at the end of the
		/// frame, while DestroyImmediate below detaches each child at once.
		/// </summary>
		public static void destroyChildren( this Transform _this )
		{
			foreach( var i in _this.getChildren() )
				GameObject.Destroy( i.gameObject );
		}

		public static void destroyChildrenImmediate( this Transform _this )
		{
			foreach( var i in _this.getChildren() )
				GameObject.DestroyImmediate( i.gameObject );
		}

		/// <summary>
		/// Enumerating a Transform visits inactive children too, so every descendant gets the
		/// layer.
		/// </summary>
		public static void setLayerRecursively( this Transform _this, int _layer )
		{
			_this.gameObject.layer = _layer;
			foreach( Transform child in _this )
				setLayerRecursively( child, _layer );
		}

		public static void setLayerRecursively( this GameObject _this, int _layer )
		{
			_this.transform.setLayerRecursively( _layer );
		}

		/// <summary>
		/// The implicit Vector3 to Vector2 conversion drops z.
		/// </summary>
		public static Vector2 position2d( this Transform _this )
		{
			return _this.position;
		}

		/// <summary>
		/// Transform.position returns a copy, so the changed copy must be assigned back. z is kept,
		/// and the per-axis setters below follow the same pattern.
		/// </summary>
		public static void position2d( this Transform _this, Vector2 _value )
		{
			var newPos = _this.position;
			newPos.x = _value.x;
			newPos.y = _value.y;
			_this.position = newPos;
		}

		public static Vector2 localPosition2d( this Transform _this )
		{
			return _this.localPosition;
		}

		public static void localPosition2d( this Transform _this, Vector2 _value )
		{
			var newPos = _this.localPosition;
			newPos.x = _value.x;
			newPos.y = _value.y;
			_this.localPosition = newPos;
		}
		
		public static Vector2 localScale2d( this Transform _this )
		{
			return _this.localScale;
		}

		public static void localScale2d( this Transform _this, Vector2 _value )
		{
			var newScale = _this.localScale;
			newScale.x = _value.x;
			newScale.y = _value.y;
			_this.localScale = newScale;
		}

		public static float positionX( this Transform _this )
		{
			return _this.position.x;
		}

		public static void positionX( this Transform _this, float _value )
		{
			var pos = _this.position;
			pos.x = _value;
			_this.position = pos;
		}

		public static float localPositionX( this Transform _this )
		{
			return _this.localPosition.x;
		}

		public static void localPositionX( this Transform _this, float _value )
		{
			var pos = _this.localPosition;
			pos.x = _value;
			_this.localPosition = pos;
		}
		
		public static float localScaleX( this Transform _this )
		{
			return _this.localScale.x;
		}

		public static void localScaleX( this Transform _this, float _value )
		{
			var scale = _this.localScale;
			scale.x = _value;
			_this.localScale = scale;
		}

		public static float positionY( this Transform _this )
		{
			return _this.position.y;
		}

		public static void positionY( this Transform _this, float _value )
		{
			var pos = _this.position;
			pos.y = _value;
			_this.position = pos;
		}
		
		public static float localPositionY( this Transform _this )
		{
			return _this.localPosition.y;
		}
		
		public static void localPositionY( this Transform _this, float _value )
		{
			var pos = _this.localPosition;
			pos.y = _value;
			_this.localPosition = pos;
		}

		public static float localScaleY( this Transform _this )
		{
			return _this.localScale.y;
		}

		public static void localScaleY( this Transform _this, float _value )
		{
			var scale = _this.localScale;
			scale.y = _value;
			_this.localScale = scale;
		}
		
		public static float positionZ( this Transform _this )
		{
			return _this.position.z;
		}

		public static void positionZ( this Transform _this, float _value )
		{
			var pos = _this.position;
			pos.z = _value;
			_this.position = pos;
		}

		public static float localPositionZ( this Transform _this )
		{
			return _this.localPosition.z;
		}

		public static void localPositionZ( this Transform _this, float _value )
		{
			var pos = _this.localPosition;
			pos.z = _value;
			_this.localPosition = pos;
		}
		
		public static float localScaleZ( this Transform _this )
		{
			return _this.localScale.z;
		}

		public static void localScaleZ( this Transform _this, float _value )
		{
			var scale = _this.localScale;
			scale.z = _value;
			_this.localScale = scale;
		}

		/// <summary>
		/// Unity reports euler angles in degrees from 0 to 360, so this returns radians from 0 to
		/// 2π.
		/// </summary>
		public static float angle( this Transform _this )
		{
			return _this.eulerAngles.z * Mathf.Deg2Rad;
		}

		/// <summary>
		/// The value is in radians; the x and y euler angles are kept.
		/// </summary>
		public static void angle( this Transform _this, float _value )
		{
			var angles = _this.eulerAngles;
			angles.z = _value * Mathf.Rad2Deg;
			_this.eulerAngles = angles;
		}

		public static float localAngle( this Transform _this )
		{
			return _this.localEulerAngles.z * Mathf.Deg2Rad;
		}

		public static void localAngle( this Transform _this, float _value )
		{
			var angles = _this.localEulerAngles;
			angles.z = _value * Mathf.Rad2Deg;
			_this.localEulerAngles = angles;
		}

		/// <summary>
		/// Position and rotation are set in world space, but scale can only be set locally.
		/// </summary>
		public static void setIdentity( this Transform _this )
		{
			_this.position		= Vector3.zero;
			_this.rotation		= Quaternion.identity;
			_this.localScale	= Vector3.one;
		}

		/// <summary>
		/// Like setIdentity, but the z position is left unchanged.
		/// </summary>
		public static void setIdentity2d( this Transform _this )
		{
			_this.position2d( Vector2.zero );
			_this.rotation		= Quaternion.identity;
			_this.localScale	= Vector3.one;
		}

		public static void setLocalIdentity( this Transform _this )
		{
			_this.localPosition	= Vector3.zero;
			_this.localRotation	= Quaternion.identity;
			_this.localScale	= Vector3.one;
		}

		public static void setLocalIdentity2d( this Transform _this )
		{
			_this.localPosition2d( Vector2.zero );
			_this.localRotation	= Quaternion.identity;
			_this.localScale	= Vector3.one;
		}

		/// <summary>
		/// Setting parent this way keeps the world position. The message then goes to this object
		/// and its children, and it is not an error if no script handles it.
		/// </summary>
		public static void setParent( this Transform _this, Transform _parent )
		{
			_this.parent = _parent;
			_this.BroadcastMessage( "onAncestorChanged", SendMessageOptions.DontRequireReceiver );
		}
	}

	public static class ComponentExtensions
	{
		/// <summary>
		/// Forwards to the GameObject version, which the recursive search also relies on.
		/// </summary>
		public static T getComponentInChildren< T >( this Component _this, bool _includeInactive = true ) where T : Component
		{
			return _this.gameObject.getComponentInChildren< T >( _includeInactive );
		}

		public static T[] getComponentsInChildren< T >( this Component _this, bool _includeInactive = true ) where T : Component
		{
			return _this.gameObject.GetComponentsInChildren< T >( _includeInactive );
		}

		public static T getComponentInAncestors< T >( this Component _child ) where T : Component
		{
			return _child.transform.getComponentInAncestors< T >();
		}

		public static T getComponentInAncestorsOrSelf< T >( this Component _child ) where T : Component
		{
			return _child.transform.getComponentInAncestorsOrSelf< T >();
		}

		public static List< T > getComponentsInAncestors< T >( this Component _child ) where T : Component
		{
			return _child.transform.getComponentsInAncestors< T >();
		}
		
		public static List< T > getComponentsInAncestorsOrSelf< T >( this Component _child ) where T : Component
		{
			return _child.transform.getComponentsInAncestorsOrSelf< T >();
		}
	}
}
