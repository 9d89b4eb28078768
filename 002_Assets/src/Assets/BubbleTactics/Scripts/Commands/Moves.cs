/*
 * Maps the four compass values of eDirection to unit steps, either as a BtmCellID grid offset or
 * as a Unity Vector2, with West/East on x and South/North on y.
 */
using System;
using UnityEngine;


public static class eDirectionExtensions
{
    public static BtmCellID toCell(this eDirection _this)
    {
        switch (_this)
        {
            case eDirection.West:
                return new BtmCellID(-1, 0);
            case eDirection.East:
                return new BtmCellID(1, 0);
            case eDirection.South:
                return new BtmCellID(0, -1);
            case eDirection.North:
                return new BtmCellID(0, 1);
            // Unknown and Any name no single step, so they share the default branch and throw
            // rather than return a zero offset.
            case eDirection.Unknown:
            case eDirection.Any:
            default:
                throw new ArgumentOutOfRangeException("_this");
        }
    }

    /// <summary>
    /// Mirrors toCell component for component, so any mapping change must be made in both methods.
    /// </summary>
    public static Vector2 toVector2(this eDirection _this)
    {
        switch (_this)
        {
            case eDirection.West:
                return new Vector2(-1, 0);
            case eDirection.East:
                return new Vector2(1, 0);
            case eDirection.South:
                return new Vector2(0, -1);
            case eDirection.North:
                return new Vector2(0, 1);
            case eDirection.Unknown:
            case eDirection.Any:
            default:
                throw new ArgumentOutOfRangeException("_this");
        }
    }
}
