/*
 * Stores source textures and their packed atlas; atlasRects holds each texture's rect at the same
 * index.
 */
using System;
using UnityEngine;

[Serializable]
public class TextureAtlas : ScriptableObject
{
	public int padding;
	public Texture2D[] textures;
	public bool premultiplyAlpha, additive, solidify;
	public int maxAtlasSize=2048;

	public Texture2D atlas;
	public Rect[] atlasRects;

	public TextureAtlas()
	{
	}

	// index by tex
	public Rect this[Texture2D tex]
	{
		get
		{
			// A texture not in the array gives index -1, which throws.
			var index = Array.IndexOf(textures, tex);
			return atlasRects[index];
		}
	}

	public bool contains(Texture2D tex)
	{
		var index = Array.IndexOf(textures, tex);
		return index != -1;
	}
}
