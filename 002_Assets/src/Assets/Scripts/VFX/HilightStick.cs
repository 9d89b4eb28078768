/*
 * As scale x grows, the middle sprite fades with alpha = 1 - scale.x/2.6, so scale 1.3 gives 0.5.
 * On completion, the object is destroyed.
 */
using System;
using UnityEngine;

public class HilightStick : MonoBehaviour
{
	public tk2dSprite HilightMiddle;
	public const float ScaleTime = 0.1f;
	public const float ScaleTarget = 2.6f;
	protected void onScaleUpdate()
	{
		Color color = this.HilightMiddle.color;
		color.a = 1f - this.HilightMiddle.transform.localScale.x / ScaleTarget;
		this.HilightMiddle.color = color;
	}
	protected void onScaleComplete()
	{
		UnityEngine.Object.Destroy(base.gameObject);
	}
}
