/*
 * Draws debug quads: the first call builds one shared unit quad and a material copy. SetColor then
 * fills the shared property block that every later DrawQuad uses until the next SetColor.
 */
using UnityEngine;







public class BtmEditorDebugDrawer
{
	private static MaterialPropertyBlock propertyBlock;
	private static Material				material;
	private static bool created;

	private static ProceduralMesh quadMesh = null;

	public static void SetColor(Color _color, float _alpha)
	{
		_checkCreated();
		propertyBlock.Clear();
		Color col2 = _color;
		float colorFactor = _alpha;
		// Premultiplies every channel by _alpha, alpha included, e.g. (1, 0.5, 0, 1) at 0.5
		// becomes (0.5, 0.25, 0, 0.5).
		col2.r *= colorFactor;
		col2.g *= colorFactor;
		col2.b *= colorFactor;
		col2.a *= colorFactor;
		propertyBlock.AddColor("_Color", col2);
	}

	public static void DrawQuad(Vector3 _center, Vector3 _scale, int _layer)
	{
		_checkCreated();

		Graphics.DrawMesh(quadMesh.mesh, Matrix4x4.TRS(_center, Quaternion.identity, _scale),
			material, _layer, null, 0, propertyBlock);
	}

	private static void _checkCreated()
	{
		if (!created)
		{
			quadMesh = new ProceduralMesh();
			quadMesh.init();
			// The -0.5 offset centers the unit quad, so _center is the quad's middle and _scale
			// its full size.
			quadMesh.addQuad(new Rect(0, 0, 1, 1), new Rect(0, 0, 1, 1),
				new Vector2(-0.5f, -0.5f));
			quadMesh.apply();

			material = new Material(Manager.feedback.DefaultPremulConstantColorMaterial);
			propertyBlock = new MaterialPropertyBlock();
			created = true;
		}
	}
}
