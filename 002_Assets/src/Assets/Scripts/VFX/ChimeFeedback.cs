/*
 * Draws a second copy of one mesh every frame with a chime material, slightly offset in z and
 * textured like the original. The mesh comes from ActorToChime when one is set, and from the
 * MeshFilter field otherwise.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ChimeFeedback : BaseMonoBehaviour {
	public ActorBase ActorToChime;
	public Material ChimeMaterial;
	
	/// <summary>
	/// A shift of 0.01 toward negative z keeps the overlay apart from the original mesh.
	/// </summary>
	private static readonly Vector3 zOffset = new Vector3(0, 0, -.01f);
	
	public MeshFilter meshFilter;
	private Renderer meshRenderer;
	private Material materialInstance;
	
	// Use this for initialization
	void Start ()
	{
		if (ActorToChime)
		{
			meshFilter = ActorToChime.VisualBase.gameObject.GetComponent<MeshFilter>();
		}
		meshRenderer = meshFilter.renderer;
		// A copied material lets this overlay take the source texture without changing the shared
		// ChimeMaterial.
		materialInstance = new Material(ChimeMaterial);
		materialInstance.mainTexture = meshRenderer.sharedMaterial.mainTexture;
	}
	
	void LateUpdate ()
	{
		// Nothing is drawn while the source mesh is hidden or inactive.
		if (!meshRenderer.enabled || !meshFilter.gameObject.activeInHierarchy)
			return;
		
		Transform t = meshFilter.transform;
		Graphics.DrawMesh(meshFilter.sharedMesh, Matrix4x4.TRS(t.position + zOffset, t.rotation, t.lossyScale), materialInstance, meshFilter.gameObject.layer);
	}
}
