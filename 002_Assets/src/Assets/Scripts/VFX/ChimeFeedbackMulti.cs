/*
 * Draws chime overlays on a group of meshes. All the overlays share one moving sweep position: the
 * leftmost x of the visible meshes' bounds, plus an offset, plus a time term that repeats. Awake
 * builds one Element per MeshFilter, each holding its own copy of the chime material and that
 * mesh's texture. Hidden or inactive meshes are skipped both when the leftmost edge is found and
 * when drawing.
 */
using System;
using UnityEngine;

public class ChimeFeedbackMulti : BaseMonoBehaviour
{
	public MeshFilter[] meshFilters;
	public Material chimeMaterial;
	public float chimeOffset;
	public float chimeSpeed = 10f;
	public float chimeFrequency = 6f;
	
	private ChimeFeedbackMulti.Element[] elements;
	private static readonly Vector3 zOffset = new Vector3(0f, 0f, -0.01f);
	private void Awake()
	{
		this.elements = Array.ConvertAll<MeshFilter, ChimeFeedbackMulti.Element>(this.meshFilters, delegate(MeshFilter mf)
		{
			return new ChimeFeedbackMulti.Element
			{
				filter = mf,
				renderer = mf.renderer,
				material = new Material(this.chimeMaterial)
				{
					mainTexture = mf.renderer.sharedMaterial.mainTexture
				}
			};
		});
	}
	private void LateUpdate()
	{
		// Starts at infinity so any visible mesh lowers it. With none visible, nothing is drawn.
		float num = float.PositiveInfinity;
		for (int i = 0; i < this.elements.Length; i++)
		{
			ChimeFeedbackMulti.Element element = this.elements[i];
			if (element.enabled)
			{
				num = Mathf.Min(num, element.renderer.bounds.min.x);
			}
		}
		// Reads as (Time.time*chimeSpeed) % chimeFrequency. At time 1, speed 10 and frequency 6,
		// it adds 4, and the term cycles within [0,6).
		float y = num + this.chimeOffset + Time.time * this.chimeSpeed % this.chimeFrequency;
		for (int j = 0; j < this.elements.Length; j++)
		{
			ChimeFeedbackMulti.Element element2 = this.elements[j];
			if (element2.enabled)
			{
				Material material = element2.material;
				material.SetFloat("_ChimeOffset", y);
				Transform transform = element2.filter.transform;
				Graphics.DrawMesh(element2.filter.sharedMesh, Matrix4x4.TRS(transform.position + ChimeFeedbackMulti.zOffset, transform.rotation, transform.lossyScale), material, element2.gameObject.layer);
			}
		}
	}
	/// <summary>
	/// Per-mesh cache of the filter, its renderer and a private material instance.
	/// </summary>
	private class Element
	{
		public MeshFilter filter;
		public Renderer renderer;
		public Material material;
		public GameObject gameObject
		{
			get
			{
				return this.filter.gameObject;
			}
		}
		public bool enabled
		{
			get
			{
				// Visible only when the renderer is enabled and its object is active in the
				// hierarchy.
				return this.renderer.enabled && this.gameObject.activeInHierarchy;
			}
		}
	}
}
