using UnityEngine;

public static class RectExtensions
{
	public static Vector2 xMinYMin( this Rect _this )
	{
		return new Vector2( _this.xMin, _this.yMin );
	}

	public static Vector2 xMaxYMax( this Rect _this )
	{
		return new Vector2( _this.xMax, _this.yMax );
	}

	// the rect between two corners, in any order
	public static Rect fromMinMax( Vector2 _a, Vector2 _b )
	{
		return Rect.MinMaxRect( Mathf.Min( _a.x, _b.x ), Mathf.Min( _a.y, _b.y ), Mathf.Max( _a.x, _b.x ), Mathf.Max( _a.y, _b.y ) );
	}
}

public static class CameraExtensions
{
	// a world rect seen by the camera, in GUI coordinates (pixels, y down)
	public static Rect worldToGUIRect( this Camera _this, Rect _worldRect )
	{
		Vector3 a = _this.WorldToScreenPoint( _worldRect.xMinYMin() );
		Vector3 b = _this.WorldToScreenPoint( _worldRect.xMaxYMax() );
		return RectExtensions.fromMinMax( new Vector2( a.x, Screen.height - a.y ), new Vector2( b.x, Screen.height - b.y ) );
	}
}
