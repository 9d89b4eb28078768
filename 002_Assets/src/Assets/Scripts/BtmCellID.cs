using UnityEngine;
using System;

/// <summary>
/// Structure used to store id for cell in Cells array.
/// </summary>
public struct BtmCellID
{
    public int x;
    public int y;

    public int X { get { return x; } set { x = value; } }
    public int Y { get { return y; } set { y = value; } }

    /// <summary>
    /// Returned by value, so callers modifying the result never change the shared (0, 0).
    /// </summary>
    static BtmCellID _zero = new BtmCellID(0, 0);  /**< Return (0, 0) */
    public static BtmCellID zero { get { return _zero; } }

    /// <summary>
    /// Constructor of BtmCellID structure.
    /// </summary>
    /// <param name="_x"> the x value of the id.</param>
    /// <param name="_y"> the y value of the id.</param>
    public BtmCellID(int _x, int _y)
    {
        x = _x;
        y = _y;
    }
    
    public override bool Equals(System.Object _other)
    {
        if (_other == null)
            return false;

        // A boxed value of any other type is unequal, even with matching fields.
        if (_other.GetType() != GetType())
            return false;

        return (BtmCellID)_other == this;
    }

    public override string ToString()
    {
        return "(" + x + "/" + y + ")";
    }

    public override int GetHashCode()
    {
        // Different cells can share a hash: (1, 2) and (2, 1) both give 3; equality still tells
        // them apart.
        return x ^ y;
    }

    public static bool operator == (BtmCellID lhs, BtmCellID rhs)
    {
        return lhs.x == rhs.x && lhs.y == rhs.y;
    }

    public static bool operator !=(BtmCellID lhs, BtmCellID rhs)
    {
        return lhs.x != rhs.x || lhs.y != rhs.y;
    }
}
