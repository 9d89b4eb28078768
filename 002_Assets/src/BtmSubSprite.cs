/*
 * Splits a beam sprite's single quad into grid-aligned segment meshes and draws each one itself,
 * so every segment gets its own depth. Orientate rebuilds the segments from the base mesh's
 * corners after the base class lays it out. It first returns the old meshes to a pool, which
 * _getPoolMesh and _buildMesh draw from again. SpecificDraw then runs each frame: it steps the
 * animated width toward its target, switches off the base renderer and issues one DrawMesh per
 * segment, placing the start and end impacts alongside. The offset and void-check flags only
 * change depth while drawing.
 */
using UnityEngine;
using System.Collections.Generic;

public class BtmSubSprite : BtmSprite
{
	public BtmSubSprite (){}
	
	/// <summary>
	/// Depth offset passed to DepthSorter.ComputeDepth for every segment centre.
	/// </summary>
	private const float DepthOffset = -0.5f;

	/// <summary>
	/// Midpoints of the base quad's start edge (vertices 0 and 1) and end edge (vertices 2 and 3)
	/// in local space, set by Orientate and used to place and depth-sort the segments.
	/// </summary>
	public Vector3 startCenter;
	private Vector3 endCenter;
	
	/// <summary>
	/// Segment meshes and, at the same index, the normalized position of each segment's middle
	/// along the beam (0 at start, 1 at end); the two lists must stay the same length.
	/// </summary>
	private List<Mesh> meshes = new List<Mesh> (10);
	private List<float> lerpCenters = new List<float> (10);

	/// <summary>
	/// Meshes released by the last Orientate, handed out by _getPoolMesh before any new Mesh is
	/// created.
	/// </summary>
	private List<Mesh> poolMeshes = new List<Mesh> (10);

	protected bool checkVoidOffset;
	
	/// <summary>
	/// Index buffer shared by every segment: two triangles spanning vertices 0 and 1 at one end and
	/// 2 and 3 at the other.
	/// </summary>
	private static int[] triangles = new int[]
	{
		0,1,2,
		2,1,3
	};

	/// <summary>
	/// Width factor applied to the beam's cross axis when drawing, kept within 0..1 while it
	/// animates.
	/// </summary>
	protected float scaleWitdh = 1;
	protected float scaleTarget = 1;
	protected float scaleSpeed = 1;
	protected bool scaleTargetReached = true;

	private BeamImpact impactEnd;
	private BeamImpact impactStart;
	
	/// <summary>
	/// When set, the first or last segment is placed at the exact beam end and drawn with an extra
	/// -0.1 depth.
	/// </summary>
	private bool startOffseted = false;
	private bool endOffseted = false;
	
	/// <summary>
	/// Scratch colour buffer reused by _buildMesh for each segment's four vertices.
	/// </summary>
	private Color[] colors = new Color[4];

	public override void CheckVoidOffset (bool _bCheck)
	{
		checkVoidOffset = _bCheck;
	}

	public override void SpecificDraw ()
	{
		if (!Visible)
			return;
		
		if (meshes.Count == 0)
			return;
		
		BtmLevel Level = BtmMain.Instance != null ? BtmMain.Instance.Level : null;
		
		// Avoid "flickering" with missing debug lasers
		if (Level != null && Level.GroundSkin != BtmBlockPalette.PaletteSlot.VoidWater && !this.gameObject.activeInHierarchy)
			return;
		
		// The width is stepped before the target check, so a step that lands within range snaps to
		// the target in the same frame.
		_updateScaleWidth ();
		
		_checkReachTarget ();
		
		// The base quad stays hidden; the segments drawn below replace it.
		m_meshRenderer.enabled = false;

		Quaternion rot = m_transform.rotation;
		int layer = m_transform.gameObject.layer;

		Material currentMat = m_meshRenderer.material;

		Vector3 initPos = m_transform.position;
		
		float fOffsetDepth = 0.0f;
		
		if (BtmMain.Instance != null)
		{
			Vector3 forcedPos = m_transform.position;
			
			int dx, dy;
			// A horizontal beam (dx != 0) is thinned along local y, a vertical one along local x.
			ActorBase.DxDyFromMove(endCenter.x - startCenter.x, endCenter.y - startCenter.y, out dx, out dy);
			Vector3 scaleVec = dx != 0 ? new Vector3(1, scaleWitdh, 1) : new Vector3(scaleWitdh, 1, 1);
			int lastMeshIdx = meshes.Count - 1;
			
			for(int i = 0; i < meshes.Count; i++)
			{
				float lerpCenter = lerpCenters[i];

				// Offset end segments take the exact beam end instead of their middle, so their
				// snapped cell and depth come from that end.
				if ((startOffseted && i < 1) || (endOffseted && i > meshes.Count - 2))
				{
					// do not lerp center for first and last element, we must keep the position pure untouched
					// and offset the size a bit to better match the real beam to avoid gap between LD override
					lerpCenter = startOffseted && i < 1 ? 0.0f : 1.0f;
					fOffsetDepth = -0.1f;;
				}
				else
				{
					fOffsetDepth = 0.0f;;
				}

				// Only this probe point's snapped cell sets the segment's depth; x and y come from
				// initPos plus startCenter, because the vertices are stored relative to
				// startCenter.
				Vector3 center = forcedPos + Vector3.Lerp(startCenter, endCenter, lerpCenter);
				BtmGridUtil.SnapToGrid (ref center.x, ref center.y);

			   
				DepthSorter.ComputeDepth(0, ref center, DepthOffset, DepthOffset);

				center.z += 0.05f + fOffsetDepth;

				// After the loop initPos.z still holds the last segment's depth, which the end
				// impact reuses.
				initPos.z = center.z;
				Vector3 posSum = initPos + startCenter;
				
				if (checkVoidOffset)
				{
				    // A static block on the physics layer at this cell (y passed before x) pushes
				    // the segment just beyond the largest depth DepthSorter reports.
				    BtmBlockBase voidBlock = (BtmBlockBase)Level.GetActorAt(BtmLayer.eBtmLayerType.BLT_Physics, (int)center.y, (int)center.x, null);
				    if (voidBlock != null && voidBlock.AlwaysStatic)
				    {
				        posSum.z = DepthSorter.GetMaxZ () + 0.1f;
				    }
				}
				
				if (i == 0)
				{
					// Non-zero custom depths override the first and last segments, and the start
					// impact takes the first segment's final position.
					if (m_customStartingDepth != 0.0f)
						posSum.z = m_customStartingDepth;
					
					if (impactStart != null)
					{
						impactStart.UpdateDraw(posSum, dx, dy, scaleWitdh);
					}
				}
				else if (i == lastMeshIdx)
				{
					if (m_customEndingDepth != 0.0f)
						posSum.z = m_customEndingDepth;
				}
	
				Graphics.DrawMesh(meshes[i], Matrix4x4.TRS (posSum, rot, scaleVec), currentMat, layer);
			}
		
			if (impactEnd != null)
			{
				initPos.x += endCenter.x;
				initPos.y += endCenter.y;

				if (m_customEndingDepth != 0.0f)
					initPos.z = m_customEndingDepth;

				// Places the end impact slightly below the last segment's depth.
				initPos.z -= 0.0002f;

				impactEnd.UpdateDraw (initPos, dx, dy, scaleWitdh);
			}
		}
		else
		{
			// Without BtmMain the segments are stacked by index: Mathf.Lerp(0, count, i / count)
			// equals i, so three segments get z 0, 1 and 2.
			float minDepthUv = 0.0f;
			float maxDepthUv = meshes.Count * 1.0f;
			float depthSplitValue = 1.0f / (1.0f * meshes.Count);
			initPos = m_transform.position;
			
			// For debug only
			for(int i = 0; i < meshes.Count; i++)
			{
				initPos.z = Mathf.Lerp(minDepthUv, maxDepthUv, depthSplitValue * i);
				Graphics.DrawMesh (meshes[i], initPos, rot, currentMat, layer);
			}
		}
	}

	protected override void _setColor (Color _color)
	{
		base._setColor (_color);
		
		if (meshes.Count > 0)
		{
			// Rewrites every vertex colour of the existing segments; segments built later take
			// m_color in _addMesh.
			for(int mIdx = 0; mIdx < meshes.Count; mIdx++)
			{
				Color[] tempColors = meshes[mIdx].colors;
				
				for(int i = 0; i < tempColors.Length; i++)
				{
					tempColors[i] = _color;
				}
				
				meshes[mIdx].colors = tempColors;
			}
		}
	}

	public override void SetBeamImpact (BeamImpact _impactEnd, BeamImpact _impactStart = null)
	{
		impactEnd = _impactEnd;
		impactStart = _impactStart;
	}
	
	public override void AddStartOffset (bool _bStartOffset)
	{
		startOffseted = _bStartOffset;
	}

	public override void AddEndOffset (bool _bEndOffset)
	{
		endOffseted = _bEndOffset;
	}

	public override void SetScaleWidthTarget (float _widthTarget, float _speed, bool _bInstant)
	{
		scaleTarget = _widthTarget;
		scaleSpeed = _speed;
		
		// Instant mode jumps to the target, so the check below marks it reached at once.
		if (_bInstant)
			scaleWitdh = _widthTarget;
		
		_checkReachTarget();
	}

	protected void _updateScaleWidth()
	{
		if (!scaleTargetReached)
		{
			// Moves by Time.deltaTime * scaleSpeed toward the target, clamped to 0..1. Example:
			// width 0, target 1 and speed 2 at 0.016 s per frame rise by 0.032 each frame; a step
			// that overshoots reverses the sign next frame.
			float fTargetSign = Mathf.Sign(scaleTarget - scaleWitdh);
			
			scaleWitdh = Mathf.Clamp (scaleWitdh + fTargetSign * (Time.deltaTime * scaleSpeed), 0.0f, 1.0f);
		}
	}

	protected void _checkReachTarget()
	{
		// A squared gap under 0.001 (about 0.0316) counts as reached; the width snaps to the exact
		// target only when entering that state.
		float fValue = scaleWitdh - scaleTarget;
		fValue = fValue * fValue;
		
		if (fValue < 0.001f)
		{
			if (!scaleTargetReached)
			{
				scaleTargetReached = true;
				scaleWitdh = scaleTarget;
			}
		}
		else
		{
			scaleTargetReached = false;
		}
	}

	public override bool ScaleWidthTargetReached ()
	{
		return scaleTargetReached;
	}

	public override void Orientate (float _startx, float _starty, float _endx, float _endy, float _maxDist)
	{
		base.Orientate (_startx, _starty, _endx, _endy, _maxDist);

		// Old segments are pooled rather than destroyed, so repeated re-orientation reuses the
		// same Mesh objects.
		if (meshes.Count > 0)
		{
			// Back in pool
			poolMeshes.AddRange(meshes);
			meshes.Clear();
			lerpCenters.Clear();
		}

		// Corners and UVs are read from the base mesh after base.Orientate has laid it out.
		Vector3[] vertices = m_mesh.vertices;
		Vector2[] uvs = m_mesh.uv;
		
		float fDx = _endx - _startx;
		float fDy = _endy - _starty;
		
		float fAbsDx = Mathf.Abs(fDx);
		float fAbsDy = Mathf.Abs(fDy);
		
		int startidx = 0;
		int startidxBis = 1;
		int endidx = 2;
		int endIdxBis = 3;
		
		if (fAbsDx > fAbsDy)
		{
			startidx = 0;
			startidxBis = 1;
			endidx = 2;
			endIdxBis = 3;
		}
		
		Vector3 start = vertices[startidx];
		Vector3 startBis = vertices[startidxBis];
		Vector3 end = vertices[endidx];
		Vector3 endBis = vertices[endIdxBis];

		startCenter = start + ((startBis - start) * 0.5f);
		endCenter = end + ((endBis - end) * 0.5f);
		
		Vector2 startUv = uvs[startidx];
		Vector2 startBisUv = uvs[startidxBis];
		Vector2 endUv = uvs[endidx];
		Vector2 endBisUv = uvs[endIdxBis];
		
		float fInterval = 0.0f;
		float fOffsetStart = 0.0f;
		float fOverValue = 0.0f;
		
		Vector3 refpos = this.transform.position;
		
		// Beam length is measured along its dominant axis only.
		float fMaxBefore = Mathf.Max(fAbsDx, fAbsDy);
		
		// Vertex 1's world position is snapped to the grid; its distance from the snap along the
		// dominant axis sets the first piece's length so later cuts fall on grid lines.
		float fFirstSub = startBis.x + refpos.x;
		float fSecondSub = startBis.y + refpos.y;

		float fxBonus = fFirstSub;
		float fyBonus = fSecondSub;
		BtmGridUtil.SnapToGrid (ref fxBonus, ref fyBonus);

		if (fAbsDx > fAbsDy)
		{
			fOffsetStart = Mathf.Abs(fxBonus - fFirstSub);
		}
		else
		{
			fOffsetStart = Mathf.Abs(fyBonus - fSecondSub);
		}

		// A near-zero distance gives a half-unit first piece, otherwise 0.5 minus the distance.
		if (fOffsetStart * fOffsetStart < 0.001f)
		{
			fOffsetStart = 0.5f;
		}
		else
		{
			fOffsetStart = 0.5f - fOffsetStart;
		}
		
		// Whole one-unit pieces fill the rest, leaving more than 0.25 for the remainder. Example:
		// length 3 and first piece 0.5 give (int)2.25 = 2 intervals and a remainder of 0.5, so the
		// cuts fall at t = 0, 0.167, 0.5, 0.833 and 1.
		int nbInterval = (int)((fMaxBefore - fOffsetStart - 0.25f) / 1.0f);
		fInterval = 1.0f;
		fOverValue = (fMaxBefore - (fInterval * nbInterval)) - fOffsetStart;
		
		float fStart = 0.0f;
		float fStartUV = 0.0f;
		float fEndUV = 0.0f;
		
		float invMaxDist = 1.0f / fMaxBefore;

		// The corners become relative to startCenter; SpecificDraw adds startCenter back when
		// positioning.
		start -= startCenter;
		startBis -= startCenter;
		endBis -= startCenter;
		end -= startCenter;
		
		if (fOffsetStart > 0.0f)
		{
			fStartUV = fStart * invMaxDist;
			fStart += fOffsetStart;
			fEndUV = fStart * invMaxDist;
			
			// Each edge's pair is swapped against _addMesh's parameter names, so inside it
			// startBis is vertex 0 and start is vertex 1, which keeps the base quad's corner
			// order.
			_addMesh (ref startBis, ref start, ref endBis, ref end, ref startBisUv, ref startUv, ref endBisUv, ref endUv, fStartUV, fEndUV);
		}

		// Cut by 1 unit
		for (int i = 0 ; i < nbInterval ; i++)
		{
			fStartUV = fStart * invMaxDist;
			fStart += fInterval;
			fEndUV = fStart * invMaxDist;
			
			_addMesh (ref startBis, ref start, ref endBis, ref end, ref startBisUv, ref startUv, ref endBisUv, ref endUv, fStartUV, fEndUV);
		}

		if (fOverValue > 0.0f)
		{
			fStartUV = fStart * invMaxDist;
			fStart += fOverValue;
			fEndUV = fStart * invMaxDist;
			
			_addMesh (ref startBis, ref start, ref endBis, ref end, ref startBisUv, ref startUv, ref endBisUv, ref endUv, fStartUV, fEndUV);
		}
	}
	
	protected void _addMesh (ref Vector3 start,
	                         ref Vector3 startBis,
	                         ref Vector3 end,
	                         ref Vector3 endBis,
	                         ref Vector2 startUv,
	                         ref Vector2 startUvBis,
	                         ref Vector2 endUv,
	                         ref Vector2 endUvBis,
	                         float t1, float t2)
	{
		// A null from the pool makes _buildMesh create a new mesh.
		Mesh mesh = _getPoolMesh();
       	_buildMesh (ref mesh, m_color
	           , Vector3.Lerp(startBis, endBis, t1) // BL
	           , Vector3.Lerp(start, end, t1) // TL
	           , Vector3.Lerp(startBis, endBis, t2) // BR
	           , Vector3.Lerp(start, end, t2) // TR
	           , Vector2.Lerp(startUvBis, endUvBis, t1)
	           , Vector2.Lerp(startUv, endUv, t1)
	           , Vector2.Lerp(startUvBis, endUvBis, t2)
	           , Vector2.Lerp(startUv, endUv, t2)
	           );

		meshes.Add(mesh);
		// Stores the middle of this segment's t range; for example, t1 0.5 and t2 0.833 give
		// 0.667.
		lerpCenters.Add(t1 + 0.5f * (t2 - t1));
	}

	protected Mesh _getPoolMesh()
	{
		if (poolMeshes.Count > 0)
		{
			Mesh retMesh = poolMeshes[0];
			poolMeshes.RemoveAt(0);
			return retMesh;
		}
		else
		{
			return null;
		}
	}
	
	protected void _buildMesh(ref Mesh mesh,
                              Color _color,
                              Vector3 start,
                              Vector3 startBis,
                              Vector3 end,
                              Vector3 endBis,
                              Vector2 startUv,
                              Vector2 startUvBis,
                              Vector2 endUv,
                              Vector2 endUvBis
                              )
	{
		bool bExistingMesh = (mesh != null);
		
		if (!bExistingMesh)
		{
			mesh = new Mesh();
			mesh.hideFlags = HideFlags.DontSave;
		}
		
		Vector3[] vertices = (bExistingMesh) ? mesh.vertices : new Vector3[4];
		vertices[0] = start;
		vertices[1] = startBis;
		vertices[2] = end;
		vertices[3] = endBis;
		mesh.vertices = vertices;

		mesh.triangles = triangles;
		
		Vector2[] uvs = (bExistingMesh) ? mesh.uv : new Vector2[4];
		uvs[0] = startUv;
		uvs[1] = startUvBis;
		uvs[2] = endUv;
		uvs[3] = endUvBis;
		mesh.uv = uvs;

		// Pooled meshes all come from this method, so only new meshes need their constant -z
		// normals.
		if (!bExistingMesh)
		{
			Vector3[] normals = new Vector3[4];
			normals[0] = new Vector3(0,0,-1);
			normals[1] = new Vector3(0,0,-1);
			normals[2] = new Vector3(0,0,-1);
			normals[3] = new Vector3(0,0,-1);
			mesh.normals = normals;
		}
		
		{
			for(int i = 0; i < colors.Length; i++)
			{
				colors[i] = _color;
			}

			mesh.colors = colors;
		}
		
		// Bounds are recalculated after the vertices move so culling sees the new segment extent.
		mesh.RecalculateBounds();
	}
}
