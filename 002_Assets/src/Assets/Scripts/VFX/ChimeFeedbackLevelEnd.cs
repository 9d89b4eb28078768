/*
 * Overlays each listed mesh with its own chime material instance every frame. It passes the
 * inspector's angle, size and offset values to the shader. It also tells the shader whether the
 * texture given is a separate alpha texture or the main one. Awake sets up the instances in the
 * same order as meshFilters, which LateUpdate relies on to pair them by index.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class ChimeFeedbackLevelEnd : BaseMonoBehaviour
{
	public MeshFilter[] meshFilters;
	public Material ChimeMaterial;
	public float TweakChimeAngle = 45f;
	public float TweakChimeSize = 0.78f;
	public float TweakChimeOffset;
	
	private static readonly Vector3 zOffset = new Vector3(0, 0, -.01f);
	private Material[] chimeMaterialInstances;
	
	private bool useAdditionalAlphaTexture;

	private void Awake()
	{
		// Only the first mesh's material is checked; the result decides the texture choice for
		// every mesh.
		useAdditionalAlphaTexture = meshFilters[0].renderer.material.mainAlphaTexture() != null;

		chimeMaterialInstances = Array.ConvertAll<MeshFilter, Material>(meshFilters, mf =>
		{
			// Each instance copies ChimeMaterial and takes its texture from that mesh's shared
			// material.
			return new Material(ChimeMaterial) { mainTexture =  useAdditionalAlphaTexture ? mf.renderer.sharedMaterial.mainAlphaTexture() : mf.renderer.sharedMaterial.mainTexture};
		});
	}

	void LateUpdate()
	{
		for (int i = 0; i < meshFilters.Length; i++)
		{
			MeshFilter meshFilter = meshFilters[i];
			Material materialInstance = chimeMaterialInstances[i];

			// Set on every frame, so inspector changes show up at once.
			materialInstance.SetFloat("_ChimeOffset", TweakChimeOffset);
			materialInstance.SetFloat("_ChimeAngle", TweakChimeAngle);
			materialInstance.SetFloat("_ChimeFactor", TweakChimeSize);
			// 1 or 0 tells the shader whether the texture holds alpha data.
			materialInstance.SetFloat("_LerpAlphaRedChannel", useAdditionalAlphaTexture ? 1 : 0);

			Transform t = meshFilter.transform;
			Graphics.DrawMesh(meshFilter.sharedMesh, Matrix4x4.TRS(t.position + zOffset, t.rotation, t.lossyScale), materialInstance, meshFilter.gameObject.layer);
		}
	}
}
