using System;
using UnityEngine;

/// <summary>
/// Serializable so Unity stores arrays of these inside tk2dFontData.
/// </summary>
[System.Serializable]
public class tk2dFontChar
{
    public Vector3 p0;
    public Vector3 p1;
    public Vector3 uv0;
    public Vector3 uv1;
    public Vector2[] gradientUv;
    public float advance;
}

/// <summary>
/// Serializable so the kerning array is stored with the font data.
/// </summary>
[System.Serializable]
public class tk2dFontKerning
{
    public int c0;
    public int c1;
    public float amount;
}

[AddComponentMenu("2D Toolkit/Backend/tk2dFontData")]
/// <summary>
/// Reference this and don't use the tk2dFont directly. They're too heavy to reference from sprites and users
/// should reference this tk2dFontData object in most cases.
/// tk2dFontData doesn't depend on the tk2dFont parent, so they remain intact despite design time changes to the tk2dFont.
/// This is only really a bean shell - everything else uses it.
/// </summary>
public class tk2dFontData : MonoBehaviour
{
    public float lineHeight;
    public tk2dFontChar[] chars;
    public tk2dFontKerning[] kerning;
    public float largestWidth;

    public Material material;

    public Texture2D gradientTexture;
    public bool textureGradients = false;
    /// <summary>
    /// Defaults to 1, the same as tk2dFont.gradientCount.
    /// </summary>
    public int gradientCount = 1;
}
