/*
 * Shared constants for layer indices, block sizing, level limits and depth values.
 * OneOverBlockSize must stay equal to 1 / BlockSize and HalfBlockSize to BlockSize / 2; with
 * BlockSize 1.0 both hold (1.0 and 0.5).
 */
using UnityEngine;

public class BtmGlobalValues
{
    public const int LayerDefault = 0;
    public const int LayerHUD = 8;

    public const float DecalOffset = 0.0001f;

    public static readonly Vector3 BlockSize3D = new Vector3(1.0f, 1.0f, 1.0f);

    public const int MaxLevelSize = 100;
    public const int MaxBlockInLevel = 1000000;
    public const float BlockSize = 1.0f;
    public const float HalfBlockSize = 0.5f;
    public const float OneOverBlockSize = 1.0f;
    public const float EditorCursorAreaDepth = -40f;
    public const float CamearDepth = -50f;
    public const float MoveTileDepth = -40f;
    public const float RejectArrowDepth = -41f;
    public const float GridDepth = 21;
    public const int TeleportCoolDownFrame = 3;
}
