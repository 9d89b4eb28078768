/*
 * Static helpers used across the game. They cover resource and project path handling, resizing 2D
 * arrays and growing object arrays, and compacting null slots. They also include 2D segment, point
 * and box tests, modulo and angle wrapping, and a raw string-to-byte conversion. Path values are
 * computed once in the static constructor and field initialisers.
 */
using System;
using UnityEngine;

public static class BtmUtil
{
	private const string GameFolderName = "Tetrobot and Co";
	private const string ResourceTag = "/Resources/";
	/// <summary>
	/// The platform ApplicationData folder followed by "/" and the game folder name.
	/// </summary>
	public static readonly string AppdataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "/" + GameFolderName;
	public static readonly string projectPath;
	/// <summary>
	/// The two vectors hold the lowest and the highest finite float in both components.
	/// </summary>
	public static readonly Vector2 MinVector2 = new Vector2(-3.40282347E+38f, -3.40282347E+38f);
	public static readonly Vector2 MaxVector2 = new Vector2(3.40282347E+38f, 3.40282347E+38f);
	static BtmUtil()
	{
		string text = Application.dataPath;
		int num = text.LastIndexOfAny(new char[]
		{
			'/',
			'\\'
		});
		if (num != -1)
		{
			// Drops the last path segment of Application.dataPath, so "C:/Game/Assets" becomes
			// "C:/Game".
			text = text.Substring(0, num);
		}
		BtmUtil.projectPath = text;
	}
	/// <summary>
	/// Example: "Assets/Resources/Sprites/hero.png" gives "Sprites/hero". The tag match is
	/// case-insensitive and uses the last occurrence.
	/// </summary>
	public static string getResourcePath(string _assetPath)
	{
		_assetPath = BtmUtil.removeExtension(_assetPath);
		int num = _assetPath.LastIndexOf(BtmUtil.ResourceTag, StringComparison.InvariantCultureIgnoreCase);
		if (num != -1)
		{
			_assetPath = _assetPath.Substring(num + BtmUtil.ResourceTag.Length);
		}
		return _assetPath;
	}
	public static string removeExtension(string _path)
	{
		// The last dot anywhere in the string is the one removed, even when it sits in a folder
		// name.
		int num = _path.LastIndexOf('.');
		if (num != -1)
		{
			_path = _path.Substring(0, num);
		}
		return _path;
	}
	public static void ResizeArray<T>(ref T[,] original, int newLiCount, int newCoCount, bool _bCopyContent)
	{
		int length = original.GetLength(0);
		int length2 = original.GetLength(1);
		// When the size is unchanged, the same array is kept, contents included.
		if (length != newLiCount || length2 != newCoCount)
		{
			T[,] array = new T[newLiCount, newCoCount];
			if (_bCopyContent)
			{
				// Only the overlapping top-left block is copied. Going from 3x4 to 2x5 copies rows
				// 0–1 and columns 0–3, and the rest stays default.
				int num = Mathf.Min(length2, newCoCount);
				int num2 = Mathf.Min(length, newLiCount);
				for (int i = 0; i < num2; i++)
				{
					for (int j = 0; j < num; j++)
					{
						array[i, j] = original[i, j];
					}
				}
			}
			original = array;
		}
	}
	public static float SqrLen(float _x1, float _y1, float _x2, float _y2)
	{
		float num = _x2 - _x1;
		float num2 = _y2 - _y1;
		// Squared distance with no square root. (0,0) to (3,4) gives 25.
		return num * num + num2 * num2;
	}
	public static int GetDirFactor(float _start, float _end)
	{
		if (_start < _end)
		{
			return 1;
		}
		if (_start > _end)
		{
			return -1;
		}
		return 0;
	}
	public static int Modulo(int _value, int _modulo)
	{
		if (_value >= 0)
		{
			return _value % _modulo;
		}
		// Expects a positive _modulo. Example: -7 mod 3 goes -4, -1, 2 and returns 2.
		while (_value < 0)
		{
			_value = _modulo + _value;
		}
		return BtmUtil.Modulo(_value, _modulo);
	}
	public static float WrapAngleDeg(float degrees)
	{
		// Wraps the magnitude, then restores the sign. 190 gives -170 and -190 gives 170.
		return ((degrees * Mathf.Sign(degrees)+180f) % 360f -180f) * Mathf.Sign(degrees);
	}
	public static float WrapAngleRad(float radians)
	{
		return ((radians * Mathf.Sign(radians) + Mathf.PI) % (2f * Mathf.PI) - Mathf.PI) * Mathf.Sign(radians);
	}
	public static void ArrayMakeRoom<T>(int _startIndex, int _endIndex, ref T[] _array) where T : class
	{
		T t = null;
		// Counts the non-null entries in [_startIndex, _endIndex].
		int num = _endIndex - _startIndex + 1;
		for (int i = _startIndex; i <= _endIndex; i++)
		{
			if (_array[i] == t)
			{
				num--;
			}
		}
		if (num > 0)
		{
			int num2 = _startIndex + num;
			int num3 = _array.Length - 1;
			// Moves entries from _startIndex+count onward later by count, dropping those pushed
			// past the end. The range itself is then cleared.
			for (int j = num3; j >= num2; j--)
			{
				int num4 = j;
				int num5 = j + num;
				if (num5 <= num3)
				{
					_array[num5] = _array[num4];
				}
				_array[num4] = null;
			}
			for (int k = _startIndex; k <= _endIndex; k++)
			{
				_array[k] = t;
			}
		}
	}
	public static void CheckDataSize<T>(ref T[] _array, int _desiredSize) where T : class, new()
	{
		if (_array == null)
		{
			_array = new T[_desiredSize];
		}
		else if (_array.Length != _desiredSize)
		{
			Array.Resize<T>(ref _array, _desiredSize);
		}
		// Array.Resize keeps existing entries; any null slot left is filled with a new instance.
		for (int i = 0; i < _desiredSize; i++)
		{
			if (_array[i] == null)
			{
				_array[i] = Activator.CreateInstance<T>();
			}
		}
	}
	public static void ShiftArrayDefaultElement<T>(ref T[] _array, out int _usedSlot) where T : class
	{
		bool flag = false;
		int num = 0;
		T t = null;
		// Passes repeat until none swaps. Each null bubbles past the element after it, so non-null
		// order is kept: [A,null,B,null,C] becomes [A,B,C,null,null].
		do
		{
			flag = false;
			int num2 = num;
			while (num2 < _array.Length - 1)
			{
				if (_array[num2] == t && _array[num2 + 1] != t)
				{
					flag = true;
					_array[num2] = _array[num2 + 1];
					_array[num2 + 1] = t;
				}
				num2++;
			}
		}
		while (flag);
		// _usedSlot is the index of the first null, or Length when there is none; it is 3 in the
		// example above.
		for (_usedSlot = 0; _usedSlot < _array.Length; _usedSlot++)
		{
			if (_array[_usedSlot] == t)
			{
				break;
			}
		}
	}
	public static bool SegmentIntersectFast(float _s1x, float _s1y, float _e1x, float _e1y, float _s2x, float _s2y, float _e2x, float _e2y, bool _bIncludeExtremity)
	{
		// Each segment's endpoints must lie on opposite sides of the other segment's line.
		return BtmUtil._vectorsOnEachSideOfLine(_e1x - _s1x, _e1y - _s1y, _s2x - _s1x, _s2y - _s1y, _e2x - _s1x, _e2y - _s1y, _bIncludeExtremity) && BtmUtil._vectorsOnEachSideOfLine(_e2x - _s2x, _e2y - _s2y, _s1x - _s2x, _s1y - _s2y, _e1x - _s2x, _e1y - _s2y, _bIncludeExtremity);
	}
	private static bool _vectorsOnEachSideOfLine(float _lineDirx, float _lineDiry, float _v1x, float _v1y, float _v2x, float _v2y, bool _bIncludeExtremity)
	{
		// 2D cross products; their product is negative when the points are on opposite sides and
		// zero when one is on the line.
		float num = _lineDirx * _v1y - _lineDiry * _v1x;
		float num2 = _lineDirx * _v2y - _lineDiry * _v2x;
		return (!_bIncludeExtremity) ? (num * num2 < 0f) : (num * num2 <= 0f);
	}
	public static bool SegmentPointIntersectFast(float _sx, float _sy, float _ex, float _ey, float _ptx, float _pty, bool _bIncludeExtermity)
	{
		float num = _ex - _sx;
		float num2 = _ey - _sy;
		float num3 = _ex - _ptx;
		float num4 = _ey - _pty;
		if (num3 != 0f || num4 != 0f)
		{
			float num5 = num * num + num2 * num2;
			float num6 = num3 * num3 + num4 * num4;
			// The point must be nearer e than s is. Its normalized direction to e must then match
			// the segment's, with dot ≥ 1: s=(0,0), e=(4,0), pt=(1,0) gives true.
			if (num6 < num5)
			{
				float num7 = Mathf.Sqrt(num5);
				float num8 = Mathf.Sqrt(num6);
				float num9 = num / num7;
				float num10 = num2 / num7;
				float num11 = num3 / num8;
				float num12 = num4 / num8;
				float num13 = num9 * num11 + num10 * num12;
				return num13 >= 1f;
			}
			if (_bIncludeExtermity && _ptx == _sx && _pty == _sy)
			{
				return true;
			}
		}
		else if (_bIncludeExtermity)
		{
			return true;
		}
		return false;
	}
	public static bool OverlapFastAABB(float _minxA, float _minyA, float _maxxA, float _maxyA, float _minxB, float _minyB, float _maxxB, float _maxyB)
	{
		float num = _maxxB - _minxA;
		float num2 = _maxyB - _minyA;
		float num3 = _maxxA - _minxB;
		float num4 = _maxyA - _minyB;
		// Touching edges count only when B's max x meets A's min x or A's max y meets B's min y;
		// the other two edges need real overlap.
		return num >= 0f && num2 > 0f && num3 > 0f && num4 >= 0f;
	}
	public static bool OverlapFastAABB(float _minxA, float _minyA, float _maxxA, float _maxyA, float _minxB, float _minyB, float _maxxB, float _maxyB, float _inflatex, float _inflatey)
	{
		// Scales each box's half-extents about its centre. A from 0 to 2 with _inflatex 1.5
		// becomes -0.5 to 2.5.
		if (_inflatex != 1f || _inflatey != 1f)
		{
			float num = (_maxxA - _minxA) * 0.5f;
			float num2 = (_maxyA - _minyA) * 0.5f;
			float num3 = _minxA + num;
			float num4 = _minyA + num2;
			float num5 = (_maxxB - _minxB) * 0.5f;
			float num6 = (_maxyB - _minyB) * 0.5f;
			float num7 = _minxB + num5;
			float num8 = _minyB + num6;
			num *= _inflatex;
			num2 *= _inflatey;
			num5 *= _inflatex;
			num6 *= _inflatey;
			_minxA = num3 - num;
			_minyA = num4 - num2;
			_maxxA = num3 + num;
			_maxyA = num4 + num2;
			_minxB = num7 - num5;
			_minyB = num8 - num6;
			_maxxB = num7 + num5;
			_maxyB = num8 + num6;
		}
		float num9 = _maxxB - _minxA;
		float num10 = _maxyB - _minyA;
		float num11 = _maxxA - _minxB;
		float num12 = _maxyA - _minyB;
		return num9 >= 0f && num10 > 0f && num11 > 0f && num12 >= 0f;
	}
	public static byte[] GetBytes(string str)
	{
		// Raw UTF-16 code units, two bytes per char in the platform's byte order; GetString
		// reverses this.
		byte[] array = new byte[str.Length * 2];
		Buffer.BlockCopy(str.ToCharArray(), 0, array, 0, array.Length);
		return array;
	}
	public static string GetString(byte[] bytes)
	{
		char[] array = new char[bytes.Length / 2];
		Buffer.BlockCopy(bytes, 0, array, 0, bytes.Length);
		return new string(array);
	}
	public static void ClearLog()
	{
	}
	public static void PauseEditor()
	{
	}
}
