/*
 * Edit-mode test harness that builds one BtmSubSprite on demand and re-orients it whenever a
 * tweakable value changes. The direction properties act as buttons: setting one records a unit
 * start and end point. _updateOrientation then scales both by Amplitude and pushes them outward by
 * the begin and end offsets before calling Orientate.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SubmeshTest : MonoBehaviour
{
	public Material SharedMaterial;
	
	private BtmSubSprite subSprite;
	
	[SerializeField][HideInInspector] private float offsetBegin = 0.0f;
	
	/// <summary>
	/// Each setter stores the value and re-orients at once; nothing happens until a direction has
	/// created the sprite.
	/// </summary>
	[BtmEditorLiveTweakData("OffsetBegin")]
	public float OffsetBegin {
		get { return offsetBegin; }
		set { offsetBegin = value; _updateOrientation(); }
	}
	
	[SerializeField][HideInInspector] private float offsetEnd = 0.0f;
	
	[BtmEditorLiveTweakData("OffsetEnd")]
	public float OffsetEnd {
		get { return offsetEnd; }
		set { offsetEnd = value; _updateOrientation(); }
	}
	
	[SerializeField][HideInInspector] private float amplitude = 10.0f;
	
	[BtmEditorLiveTweakData("Amplitude")]
	public float Amplitude {
		get { return amplitude; }
		set { amplitude = value; _updateOrientation(); }
	}
	
	private Vector2 start;
	private Vector2 end;
	
	/// <summary>
	/// The getter always returns false, so the entry works as a button; assigning any value applies
	/// the orientation.
	/// </summary>
	[BtmEditorLiveTweakData("Up")]
	public bool UpOrientate {
		get { return false; }
		set { _setOrientation(0.0f, 0.0f, 0.0f, 1.0f); }
	}
	
	[BtmEditorLiveTweakData("Down")]
	public bool DownOrientate {
		get { return false; }
		set { _setOrientation(0.0f, 0.0f, 0.0f, -1.0f); }
	}
	
	[BtmEditorLiveTweakData("Left")]
	public bool LeftOrientate {
		get { return false; }
		set { _setOrientation(0.0f, 0.0f, -1.0f, 0.0f); }
	}
	
	[BtmEditorLiveTweakData("Right")]
	public bool RightOrientate {
		get { return false; }
		set { _setOrientation(0.0f, 0.0f, 1.0f, 0.0f); }
	}
	
	protected void _createSprite()
	{
		if (subSprite == null)
		{
			// Created only once, as a 1x1 white sprite using SharedMaterial.
			subSprite = BtmSprite.CreateBtmSprite<BtmSubSprite>("submesh test", gameObject, SharedMaterial);
			subSprite.LoadGraphics(1.0f, 1.0f, Color.white);
			subSprite.SetMaterial(SharedMaterial);
		}
	}
	
	protected void _setOrientation(float _startx, float _starty, float _endx, float _endy)
	{
		_createSprite();
		
		start.x = _startx;
		start.y = _starty;
		end.x = _endx;
		end.y = _endy;
		
		_updateOrientation();
	}
	
	public void _updateOrientation()
	{
		if (subSprite == null)
			return;
		
		Vector2 direction = end - start;
		
		// If start equals end, the normalized direction is zero and both offsets vanish.
		direction.Normalize();
		
		Vector2 offBegin = (-1.0f * direction) * OffsetBegin;
		Vector2 offEnd = (1.0f * direction) * OffsetEnd;
		
		// Example: Right with Amplitude 10, OffsetBegin 1 and OffsetEnd 2 calls Orientate(-1, 0,
		// 12, 0, 100).
		subSprite.Orientate(start.x * Amplitude + offBegin.x, start.y * Amplitude + offBegin.y, end.x * Amplitude + offEnd.x, end.y * Amplitude + offEnd.y, 100.0f);
	}
}
