/*
 * Returns copies of a Color with one channel, or the three colour channels, replaced; Color is a
 * struct passed by value, so the caller's colour stays unchanged.
 */
using UnityEngine;

// Copies of a colour with one or more channels replaced.
public static class ColorExt
{
	public static readonly Color zero = new Color( 0.0f, 0.0f, 0.0f, 0.0f );

	public static Color r( this Color _this, float _r )
	{
		// Only the local copy changes: after d = c.r(1f), c keeps its old red.
		_this.r = _r;
		return _this;
	}

	public static Color g( this Color _this, float _g )
	{
		_this.g = _g;
		return _this;
	}

	public static Color b( this Color _this, float _b )
	{
		_this.b = _b;
		return _this;
	}

	public static Color a( this Color _this, float _a )
	{
		_this.a = _a;
		return _this;
	}

	// the alpha is kept
	public static Color rgb( this Color _this, float _r, float _g, float _b )
	{
		return new Color( _r, _g, _b, _this.a );
	}

	public static Color rgb( this Color _this, Color _rgb )
	{
		return new Color( _rgb.r, _rgb.g, _rgb.b, _this.a );
	}
}
