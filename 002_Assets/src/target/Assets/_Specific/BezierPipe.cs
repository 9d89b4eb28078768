/*
 * Builds a flat ribbon mesh of the given width along a chain of four-point Bezier curves, one
 * curve for each pair of consecutive nodes, in edit mode as well as in play. OnEnable creates or
 * reuses the hidden mesh, assigns it to the MeshFilter and calls updateBezierCurve, which rebuilds
 * the beziers array and then calls buildMesh. Each curve is sampled segmentCount times. Each
 * sample adds a vertex on either side of the curve's normal, and the U coordinate grows with the
 * distance travelled, so the texture repeats along the length.
 */
using UnityEngine;

[ExecuteInEditMode]
public class BezierPipe : MonoBehaviour 
{
	public BezierNode2[] nodes;
	public int segmentCount = 10;
	public float width = 1.0f;
	public float textureRatio = 1.0f;

	[System.NonSerialized]
	public Bezier4[] beziers;

	private Mesh mesh;
	private Vector3[] vertices;
	private Vector2[] uvs;
	private int[] triangles;

	void OnEnable() {
		if(!mesh) {
			mesh = new Mesh();
			mesh.hideFlags = HideFlags.HideAndDontSave;
		}
		GetComponent<MeshFilter>().sharedMesh = mesh;
		this.updateBezierCurve();
	}
	public void updateBezierCurve() {
		// An array with fewer than two nodes is replaced by a straight default pair from (0,0) to
		// (2,0), so at least one curve exists.
		if(nodes.Length < 2) {
			nodes = new BezierNode2[] {
				new BezierNode2(new Vector2(0, 0), new Vector2(1,0)),
				new BezierNode2(new Vector2(2, 0), new Vector2(1,0))
			};
		}

		this.beziers = new Bezier4[nodes.Length - 1];

		for( int i = 0; i < nodes.Length - 1; i++) {
			BezierNode2 firstNode = nodes[i];
			BezierNode2 secondNode = nodes[i+1];

			// Each node's tangent is added after that node and subtracted before the next one, so
			// a curve leaves and enters its nodes along the tangent direction.
			this.beziers[i] = new Bezier4(firstNode.pos, firstNode.pos + firstNode.tan,
			                               secondNode.pos - secondNode.tan, secondNode.pos);
		}

	
		this.buildMesh();
	}

	private void buildMesh()
	{
		// Example: segmentCount 10 and 3 curves give 30 segments, 62 vertices (a pair per sample
		// plus the start pair) and 180 triangle indices.
		float stepAdd = 1.0f / this.segmentCount;
		int segementCountByBezier = this.segmentCount * this.beziers.Length;
		int vertexCount = (segementCountByBezier + 1) * 2;
		int verticesPerBezier = this.segmentCount * 2;
		int trinanglesIndexPerBezier = this.segmentCount * 6;
	
		this.vertices = new Vector3[vertexCount];
		this.uvs = new Vector2[vertexCount];
		this.triangles = new int[segementCountByBezier * 6];

		// populate 
		Bezier4 bezier = this.beziers[0];
		Vector2 currPos = bezier.p0;
		// The start normal comes from the first control direction, because the loop only computes
		// normals at samples after t = 0.
		Vector2 currNormal = (bezier.p1 - bezier.p0).normalized.perpendicular();

		float halfWidth = this.width * 0.5f;

		this.vertices[0] = (currPos - currNormal * halfWidth);
		this.vertices[1] = (currPos + currNormal * halfWidth);
		this.uvs[0] = new Vector2(0,0);
		this.uvs[1] = new Vector2(0,1);
		
		float lengthPos = 0;
		// U advances by 1 for every textureRatio × width units of length; for example, width 2 and
		// ratio 1 repeat the texture every 2 units.
		float ratioU = 1 / (this.textureRatio * this.width);

		for (int i = 0; i < this.beziers.Length; i++) {
			Bezier4 curr = this.beziers[i];

			for(int j = 0; j < this.segmentCount; j++ ){

				// t runs from 1/segmentCount to 1. t = 0 is skipped because it equals the previous
				// curve's end point, or the start pair for the first curve.
				float oT = (j + 1) * stepAdd;
				Vector2 newPos = curr.getPos(oT);
				Vector2 newNormal = curr.getTangent(oT).normalized.perpendicular();
				// The straight chord between samples is used, so lengthPos only approximates the
				// arc length.
				float newLength = (newPos - currPos).magnitude;
				lengthPos += newLength;

				currPos = newPos;
				currNormal = newNormal;
			
				// The +2 and +3 skip the start pair, so the pairs follow each other across curves:
				// curve 0, sample 9 writes vertices 20 and 21, and curve 1, sample 0 writes 22 and
				// 23.
				int indexOffset = i * verticesPerBezier + j * 2;
				this.vertices[indexOffset + 2] = currPos - currNormal * halfWidth;
				this.vertices[indexOffset + 3] = currPos + currNormal * halfWidth;
				
				
				this.uvs[indexOffset + 2] = new Vector2(ratioU * lengthPos, 0);
				this.uvs[indexOffset + 3] = new Vector2(ratioU * lengthPos, 1);
				
				int triangleIndex = i * trinanglesIndexPerBezier + j * 6;
				// Two triangles join the previous pair (offset, offset+1) to the new pair
				// (offset+2, offset+3).
				this.triangles[triangleIndex] = indexOffset;
				this.triangles[triangleIndex + 1] = indexOffset + 1;
				this.triangles[triangleIndex + 2] = indexOffset + 2;
				this.triangles[triangleIndex + 3] = indexOffset + 3;
				this.triangles[triangleIndex + 4] = indexOffset + 2;
				this.triangles[triangleIndex + 5] = indexOffset + 1;
			} 

		}

		// Clearing first keeps the old triangle list from referring to vertices beyond the new,
		// possibly shorter, vertex array while the arrays are replaced.
		this.mesh.Clear();
		this.mesh.vertices = this.vertices;
		this.mesh.uv = this.uvs;
		this.mesh.triangles = this.triangles;
		this.mesh.RecalculateBounds();
	}

}
