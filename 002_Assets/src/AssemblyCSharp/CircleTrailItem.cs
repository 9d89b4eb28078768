/*
 * Wraps one tk2dSprite used as a stamp: its own object is hidden at start, and callers draw it
 * repeatedly through DrawAt, optionally with a per-instance copy of OverrideMaterial.
 */
using UnityEngine;

public class CircleTrailItem : BaseMonoBehaviour
{
	public tk2dSprite Sprite = null;
	public Material OverrideMaterial = null;
	
	Material m_overrideMaterialInstance = null;

	// Use this for initialization
	void Start () 
	{
		_checkMaterial();
		
		Sprite.gameObject.SetActive(false);	
		this.enabled = false;
	}
	
	/// <summary>
	/// Clones OverrideMaterial once, on first need, and gives the copy the sprite renderer's
	/// texture; without an override the instance stays null and DrawAt passes null.
	/// </summary>
	void _checkMaterial()
	{
		if (OverrideMaterial != null && m_overrideMaterialInstance == null)
		{
			m_overrideMaterialInstance = new Material(OverrideMaterial);
			m_overrideMaterialInstance.mainTexture = Sprite.renderer.material.mainTexture;
		}
	}
	
	public void	DrawAt(Vector3 _pos, Quaternion _orientation, Vector3 _scale, MaterialPropertyBlock _materialPropertyBlock = null, int _layer = 0)
	{
		_checkMaterial();
		
		Sprite.DrawAt(Matrix4x4.TRS(_pos, _orientation, _scale),
		              _materialPropertyBlock,
		              m_overrideMaterialInstance,
		              _layer);
	}
}
