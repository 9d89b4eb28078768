/*
 * Converts between world positions and grid cells, and between global cell IDs and IDs local to
 * one level screen. Each cell is a one-unit square, with column on x and line on y, and each
 * screen is FullScreenW by FullScreenH cells. A screen can reserve a void border of
 * ScreenVoidWidth columns and ScreenVoidHeight lines on each side. The border queries reduce a
 * global cell to screen-local coordinates with modulo before testing it against that band. Cell
 * centers sit at index plus 0.5, which both SnapToGrid and PositionnateActorAt use.
 */
using UnityEngine;
using System.Runtime.CompilerServices;

public class BtmGridUtil
{
    public BtmGridUtil()
    {
    }

    /// <summary>
    /// Cell (li 3, co 2) covers x from 2 to 3 and y from 3 to 4.
    /// </summary>
    public static void GetCollideBounds(int _globalLi, int _globalCo, out Vector2 _minBounds, out Vector2 _maxBounds)
    {
		_minBounds.x = _globalCo * 1f;
		_maxBounds.x = _minBounds.x + 1f;
		_minBounds.y = _globalLi * 1f;
		_maxBounds.y = _minBounds.y + 1f;
    }

    public static void PositionnateActorAt(ActorBase _actor, int _globalLi, int _globalCo)
    {
        _actor.x = _globalCo * 1f + 0.5f;
        _actor.y = _globalLi * 1f + 0.5f;
    }

    /// <summary>
    /// The int cast truncates toward zero, so x 2.7 and y 3.2 give cell (2, 3).
    /// </summary>
    public static void GetCellID(float _x, float _y, out BtmCellID _globalCellID)
    {
        _globalCellID.x = (int)(_x * 1f);
        _globalCellID.y = (int)(_y * 1f);
    }

	public static BtmCellID GetCellID(float _x, float _y)
	{
		return new BtmCellID((int)(_x * 1f), (int)(_y * 1f));
	}

    public static void GetCellID(float _x, float _y, out int _globalLi, out int _globalCo)
    {
        _globalCo = (int)(_x * 1f);
        _globalLi = (int)(_y * 1f);
    }

	public static void SnapToGrid(ref BtmCellID _globalCellID, out float _x, out float _y)
	{
		SnapToGrid(_globalCellID.y, _globalCellID.x, out _x, out _y);
	}

    public static void SnapToGrid(int _globalLi, int _globalCo, out float _x, out float _y)
    {
        _x = _globalCo * 1f + 0.5f;
        _y = _globalLi * 1f + 0.5f;
    }

	public static Vector2 SnapToGrid(BtmCellID _globalCellID)
	{
		return new Vector2(_globalCellID.x * 1f + 0.5f, _globalCellID.y * 1f + 0.5f);
	}

    // Conversions

    public static void LocalCellIDtoGlobalCellID(BtmLevelScreen _screen, int _localIDx, int _localIDy, out BtmCellID _globalCellID)
    {
        _globalCellID.x = _localIDx;
        _globalCellID.y = _localIDy;
        LocalCellIDtoGlobalCellID(_screen, ref _globalCellID);
    }

    /// <summary>
    /// Offsets a local ID by the screen's origin cell: screen (1, 2) with FullScreenW 20 and
    /// FullScreenH 12 turns local (3, 4) into global (23, 28).
    /// </summary>
    public static void LocalCellIDtoGlobalCellID(BtmLevelScreen _screen, ref BtmCellID _localCellID)
    {
        _localCellID.x += (_screen.ID.x * _screen.Level.FullScreenW);
        _localCellID.y += (_screen.ID.y * _screen.Level.FullScreenH);
    }

    public static void LocalCellIDtoGlobalCellID(BtmLevelScreen _screen, int _localLi, int _localCo, out int _globalLi, out int _globalCo)
    {
        BtmCellID id;
        id.x = _localCo;
        id.y = _localLi;
        LocalCellIDtoGlobalCellID(_screen, ref id);
        _globalLi = id.y;
        _globalCo = id.x;
    }

	//--------------------------------------------------------------

	public static bool IsBorderVoidAt(ActorBase _actor)
	{
        if (_actor.Level == null)
        {
            return false;
        }

		return IsBorderVoidAt(_actor.Level, _actor.GlobalLiID, _actor.GlobalCoID);
	}

	public static bool IsBorderVoidNearAt(BtmLevel _level, int _globalLi, int _globalCo)
	{
		if (_level.ScreenVoidHeight == 0 && _level.ScreenVoidWidth == 0)
		{
			return false;
		}

		// Local coordinates on the screen
		int liID = _globalLi % _level.FullScreenH;
		int coID = _globalCo % _level.FullScreenW;
		int limin = _level.ScreenVoidHeight + 1;
		int comin = _level.ScreenVoidWidth + 1;
		int limax = _level.FullScreenH - limin;
		int comax = _level.FullScreenW - comin;

		if ((liID >= limax) || (coID >= comax) || (liID < limin) || (coID < comin))
		{
			return true;
		}
		return false;
	}

	public static bool IsBorderVoidAt(BtmLevel _level, int _globalLi, int _globalCo, bool _bExcludeCorners = false)
	{
        if (_level.ScreenVoidHeight == 0 && _level.ScreenVoidWidth == 0)
		{
			return false;
		}

		// Local coordinates on the screen
		int liID = _globalLi % _level.FullScreenH;
		int coID = _globalCo % _level.FullScreenW;
		int limax = _level.FullScreenH - _level.ScreenVoidHeight;
		int comax = _level.FullScreenW - _level.ScreenVoidWidth;

		if ((liID >= limax) || (coID >= comax) || (liID < _level.ScreenVoidHeight) || (coID < _level.ScreenVoidWidth))
		{
            // A cell inside both a horizontal and a vertical band is a corner, so excluding
            // corners leaves only the four edge strips.
            if (_bExcludeCorners)
            {
                // Any corner: top or bottom, and left or right
                if (((liID >= limax) || (liID < _level.ScreenVoidHeight)) && ((coID >= comax) || (coID < _level.ScreenVoidWidth)))
                {
                    return false;
                }

                // Bottom & left
                if ((liID < _level.ScreenVoidHeight) && (coID < _level.ScreenVoidWidth))
                {
                    return false;
                }
            }
			return true;
		}
		return false;
	}

	public static eDirection BorderVoidDirection(BtmLevel _level, int _globalLi, int _globalCo, bool _bIncludeOnlyNearBorder = true)
	{
		if (_level.ScreenVoidHeight == 0 && _level.ScreenVoidWidth == 0)
		{
			return eDirection.Unknown;
		}

		// Local coordinates on the screen
		int liID = _globalLi % _level.FullScreenH;
		int coID = _globalCo % _level.FullScreenW;
		int limax = _level.FullScreenH - _level.ScreenVoidHeight;
		int comax = _level.FullScreenW - _level.ScreenVoidWidth;

		bool bInVoidTop = (liID >= limax);
		bool bInVoidRight = (coID >= comax);
		bool bInVoideBot = (liID < _level.ScreenVoidHeight);
		bool bInVoidLeft = (coID < _level.ScreenVoidWidth);

        // Counting the bands the cell lies in lets corners, which touch two bands, fall through to
        // Unknown.
        int numDirs = 0;
		if (bInVoidTop) numDirs++;
		if (bInVoidRight) numDirs++;
		if (bInVoideBot) numDirs++;
		if (bInVoidLeft) numDirs++;

        // Only one direction accepted
        if (numDirs > 1)
        {
            return eDirection.Unknown;
        }
		else if (numDirs > 0)
		{
			if (bInVoidTop)
			{
                if (_bIncludeOnlyNearBorder && (liID - limax) > 0)
                {
                    return eDirection.Unknown;
                }
				return eDirection.North;
			}

			if (bInVoidRight)
			{
                if (_bIncludeOnlyNearBorder && (coID - comax) > 0)
                {
                    return eDirection.Unknown;
                }
				return eDirection.East;
			}

			if (bInVoideBot)
			{
                if (_bIncludeOnlyNearBorder && (_level.ScreenVoidHeight - liID) > 1)
                {
                    return eDirection.Unknown;
                }

                return eDirection.South;
			}

			if (bInVoidLeft)
			{
                if (_bIncludeOnlyNearBorder && (_level.ScreenVoidWidth - coID) > 1)
                {
                    return eDirection.Unknown;
                }
                return eDirection.West;
			}
		}

		return eDirection.Unknown;
	}

	//--------------------------------------------------------------
	//--------------------------------------------------------------

    // Conversions
    public static void GlobalCellIDtoLocalCellID(BtmLevel _level, int _globalIDx, int _globalIDy, out BtmCellID _localCellID)
    {
        _localCellID.x = _globalIDx;
        _localCellID.y = _globalIDy;
        GlobalCellIDtoLocalCellID(_level, ref _localCellID);
    }

    public static void GlobalCellIDtoLocalCellID(BtmLevel _level, ref BtmCellID _globalCellID)
    {
        // Modulo gives the position inside whichever screen holds the cell, without needing that
        // screen's ID.
        _globalCellID.x = _globalCellID.x % _level.FullScreenW;
        _globalCellID.y = _globalCellID.y % _level.FullScreenH;
    }

    /// <summary>
    /// Subtracts the chosen screen's origin, then clamps the result into that screen. Global x 45
    /// against screen x 1 with FullScreenW 20 gives 25, which is clamped to 19; the NoClamp variant
    /// below keeps 25, or a negative value.
    /// </summary>
    public static void GlobalCellIDtoLocalCellIDClamp(BtmLevel _level, BtmCellID _screenID, ref BtmCellID _globalCellID)
    {
        _globalCellID.x = _globalCellID.x - _screenID.x * _level.FullScreenW;
        _globalCellID.y = _globalCellID.y - _screenID.y * _level.FullScreenH;

        _globalCellID.x = Mathf.Clamp(_globalCellID.x, 0, _level.FullScreenW - 1);
        _globalCellID.y = Mathf.Clamp(_globalCellID.y, 0, _level.FullScreenH - 1);
    }

    public static void GlobalCellIDtoLocalCellIDNoClamp(BtmLevel _level, BtmCellID _screenID, ref BtmCellID _globalCellID)
    {
        _globalCellID.x = _globalCellID.x - _screenID.x * _level.FullScreenW;
        _globalCellID.y = _globalCellID.y - _screenID.y * _level.FullScreenH;
    }

    public static void GetScreenIdFromGlobalCellID(BtmLevel _level, ref BtmCellID _globalCellID)
    {
        // Overwrites the cell ID in place with its screen ID, mapping line to y and column to x.
        // Global (45, 30) with 20 by 12 screens becomes screen (2, 2).
        GetScreenIdFromGlobalCellID(_level, _globalCellID.y, _globalCellID.x, out _globalCellID.y, out _globalCellID.x);
    }
    public static void GetScreenIdFromGlobalCellID(BtmLevel _level, int _globalLi, int _globalCo, out int _screenLi, out int _screenCo)
    {
        _screenLi = (_globalLi / _level.FullScreenH);
        _screenCo = (_globalCo / _level.FullScreenW);
    }
    /// <summary>
    /// Works in world units, not cells: screen (1, 0) with width 16 and height 9 gives center (24,
    /// 4.5).
    /// </summary>
    public static void GetSCreenCenter(ref BtmCellID _screenID, float _screenw, float _screenh, out float _centerx, out float _centery)
    {
        _centerx = _screenID.x * _screenw;
        _centery = _screenID.y * _screenh;

        // Got to the center
        _centerx += _screenw * 0.5f;
        _centery += _screenh * 0.5f;
    }

    //---------------------------------------

	public static void SnapToGrid(ref float _x, ref float _y)
	{
		// returns bottom left + 0.5 cell coord
		int li, co;
		// Moves a point to the center of the cell that contains it, so (2.7, 3.2) becomes (2.5,
		// 3.5).
		BtmGridUtil.GetCellID(_x, _y, out li, out co);
		BtmGridUtil.SnapToGrid(li, co, out _x, out _y);
	}
}

// EOF
