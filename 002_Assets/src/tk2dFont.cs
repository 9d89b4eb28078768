using System;
using UnityEngine;

[AddComponentMenu("2D Toolkit/Backend/tk2dFont")]
/// <summary>
/// Add this to a gameobject containing a tk2dFontData - don't use the tk2dFontData directly.
/// This perhaps could do all the things the tk2dFontData does, but this separation in the case of Font import
/// means we don't have to bundle rendering code with the data, or vice versa.
/// </summary>
public class tk2dFont : MonoBehaviour
{
    public UnityEngine.Object bmFont; // reference only

    public Material material; // reference only
    public Texture texture; // reference only
    public Texture2D gradientTexture; // reference only
    public bool dupeCaps; // reference only
    public bool flipTextureY;

    public bool manageMaterial = false;
    public tk2dFontData data;
    /// <summary>
    /// Together with targetOrthoSize, this is the screen setup the font is sized for.
    /// </summary>
    public int targetHeight = 640;
    public float targetOrthoSize = 1;

    public int gradientCount = 1;

    /// <summary>
    /// NonSerialized, so after loading this is always back to 256.
    /// </summary>
    [NonSerialized, HideInInspector]
    public int numCharacters = 256;
}
