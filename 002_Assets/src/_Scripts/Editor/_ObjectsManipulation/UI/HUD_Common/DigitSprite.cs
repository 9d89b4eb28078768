/*
 * Shows a single digit by playing a named animation on a tk2d sprite, and exposes that sprite's
 * alpha.
 */
using UnityEngine;
using System.Collections.Generic;

public class DigitSprite : BaseMonoBehaviour {
	
	public tk2dAnimatedSprite SpriteDigit;
	
	private static Dictionary<int, string> AnimDic;
    
	static DigitSprite()
	{
		AnimDic = new Dictionary<int, string>()
		{
			{0, "00"},
			{1, "01"},
			{2, "02"},
			{3, "03"},
			{4, "04"},
			{5, "05"},
			{6, "06"},
			{7, "07"},
			{8, "08"},
			{9, "09"}
		};
	}
	
	public void updateDigit(int _digit)
	{
		// Values out of range are clamped: 12 shows 9 and -3 shows 0.
		int toDisplay = Mathf.Clamp(_digit, 0, 9);
		SpriteDigit.Play(DigitSprite.AnimDic[toDisplay]);
	}
	
	public float Alpha {
		get 
		{
			return SpriteDigit.color.a;
		}
		set
		{
			SpriteDigit.color = ColorExt.a(SpriteDigit.color, value);
		}
	}
	
}
