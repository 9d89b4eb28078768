/*
 * Axis-aligned 2D box stored as min and max offsets relative to an ActorBase; world bounds add the
 * actor's x and y. Center and Size are derived from the stored corners, and their setters rewrite
 * both corners so that editing one keeps the other. The world bounds feed the alignment,
 * segment-overlap and axis ray-cast queries. The box is drawn as a wire cube gizmo when selected.
 */
using UnityEngine;

public class BtmBoxCollider : MonoBehaviour {

    public ActorBase    Actor;

	private static Vector2 HalfOnePos = new Vector2( 0.5f,  0.5f);
	private static Vector2 HalfOneNeg = new Vector2(-0.5f, -0.5f);

	private static Vector3 _Position = Vector3.zero;
	private static Vector3 _Size = Vector3.one;

	[SerializeField, HideInInspector]   protected Vector2 m_minBounds = BtmBoxCollider.HalfOneNeg;
    [SerializeField, HideInInspector]   protected Vector2 m_maxBounds = BtmBoxCollider.HalfOnePos;

    [BtmEditorData ("Center", null, null, true, true, null, -1)]
    public Vector2 Center       { get { return m_minBounds + (m_maxBounds-m_minBounds) * 0.5f; } 
                                  set { Vector2 diff = value-Center; m_minBounds += diff; m_maxBounds += diff; } }

    /// <summary>
    /// Size keeps the center: corners (-0.5,-0.5) and (0.5,0.5) set to size (2,1) become (-1,-0.5)
    /// and (1,0.5). Center shifts both corners by the same delta.
    /// </summary>
    [BtmEditorData ("Size", null, null, true, true, null, -1)]
    public Vector2 Size         { get { return m_maxBounds-m_minBounds; } set { Vector2 center = Center; Vector2 s = value*0.5f; m_minBounds = center-s; m_maxBounds = center+s; } }

    /// <summary>
    /// True only when both width and height are below 1.1.
    /// </summary>
    public bool OneCellOccupation { get { Vector2 size = Size; return size.x < 1.1f && size.y < 1.1f; } }

	protected Vector2	m_helper				= Vector2.zero;

	private static Color	SelectedColor		= Color.red;

    /// <summary>
    /// Both getters write into the shared m_helper and return it; because Vector2 is a struct, the
    /// caller receives a copy.
    /// </summary>
    public	Vector2	minBounds				{ get { m_helper.x = Actor.x + m_minBounds.x; m_helper.y = Actor.y + m_minBounds.y; return m_helper; } }
    public	Vector2	maxBounds				{ get { m_helper.x = Actor.x + m_maxBounds.x; m_helper.y = Actor.y + m_maxBounds.y; return m_helper; } }

	public	Vector2	minBoundsLocal          { get { return m_minBounds; } }
    public	Vector2	maxBoundsLocal			{ get { return m_maxBounds; } }

    protected virtual void OnDrawGizmosSelected()
	{
		_drawGizmo(SelectedColor);
	}

	protected void _drawGizmo(Color _color)
	{
		Gizmos.color = _color;
		
		// Reuses static vectors. The cube is centered at the transform position plus Center and
		// has depth 1.
		BtmBoxCollider._Position = transform.position;
		BtmBoxCollider._Position.x += Center.x;
		BtmBoxCollider._Position.y += Center.y;

		BtmBoxCollider._Size = Vector3.one;
		BtmBoxCollider._Size.x = Size.x;
		BtmBoxCollider._Size.y = Size.y;

		Gizmos.DrawWireCube(BtmBoxCollider._Position, BtmBoxCollider._Size);
	}

	/// <summary>
	/// Tests whether the boxes overlap along x when horizontal is false, or along y when it is
	/// true. The other box first grows by otherInflatePerc of its size on each side: size 2 with
	/// 0.1 widens it by 0.2 per side.
	/// </summary>
	public bool AlignedTo(BtmBoxCollider other, bool horizontal, float otherInflatePerc = 0f)
	{
		var myMinBounds = this.minBounds;
		var myMaxBounds = this.maxBounds;

		var otherMinBounds = other.minBounds;
		var otherMaxBounds = other.maxBounds;

		otherMinBounds -= other.Size * otherInflatePerc;
		otherMaxBounds += other.Size * otherInflatePerc;

		if (horizontal == false)
		{
			if (myMinBounds.x <= otherMaxBounds.x && otherMinBounds.x <= myMaxBounds.x)
			{
				return true;
			}
			else if (myMinBounds.x <= otherMinBounds.x && otherMinBounds.x <= myMaxBounds.x)
			{
				return true;
			}
		}
		else
		{
			if (myMinBounds.y <= otherMaxBounds.y && otherMinBounds.y <= myMaxBounds.y)
			{
				return true;
			}
			else if (myMinBounds.y <= otherMinBounds.y && otherMinBounds.y <= myMaxBounds.y)
			{
				return true;
			}
		}

		return false;
	}

	public bool OverlapRay(float _startx, float _starty, float _endx, float _endy)
	{
		Vector2 minBounds = this.minBounds;
		Vector2 maxBounds = this.maxBounds;

		// The segment is reduced to its bounding box, so this tests box against box rather than
		// the exact line.
		var bondingBoxMinBoundX = Mathf.Min(_startx, _endx);
		var bondingBoxMinBoundY	= Mathf.Min(_starty, _endy);
		var boundingBoxMin		= new Vector2(bondingBoxMinBoundX, bondingBoxMinBoundY);
		var bondingBoxMaxBoundX = Mathf.Max(_startx, _endx);
		var bondingBoxMaxBoundY = Mathf.Max(_starty, _endy);
		var boundingBoxMax		= new Vector2(bondingBoxMaxBoundX, bondingBoxMaxBoundY);
		return BtmUtil.OverlapFastAABB(minBounds.x, minBounds.y, maxBounds.x, maxBounds.y, boundingBoxMin.x, boundingBoxMin.y, boundingBoxMax.x, boundingBoxMax.y);
	}

	public void RayCast(float _fromx, float _fromy, int _dirx, int _diry, out float _x, out float _y)
	{
		// Returns the box edge reached from the start point along the direction id. Ids 0 and 1
		// take the bottom and top y, ids 2 and 3 the right and left x, and any other id returns
		// the start point.
		var dirId = ActorBase.DirIdFromDirxDiry(_dirx, _diry);

		switch (dirId)
		{
			case 0:
				// to front
				_x = _fromx;
				_y = minBounds.y;
				break;
			case 1:
				// to back
				_x = _fromx;
				_y = maxBounds.y;
				break;
			case 2:
				// to right
				_x = maxBounds.x;
				_y = _fromy;
				break;
			case 3:
				// to left
				_x = minBounds.x;
				_y = _fromy;
				break;
			default:
				_x = _fromx;
				_y = _fromy;
				break;
		}
	}
}
