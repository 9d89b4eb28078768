using UnityEngine;

// A portal on the floor of the grid. Portals of one type and one PortalID are linked by pairs (BtmPortalManager):
// what the portal's type takes in (a block, a slime or the psychobot) and reaches its cell comes out at the
// linked portal and moves on the same way. Nothing goes through while the linked portal's cell is taken.
public class Portal : ActorBaseRegister
{
	public enum ePortalType
	{
		Block,
		Slime,
		Psychobot,
	}

	public GameObject ObstructedVisual; // shown while nothing can go through

	[SerializeField] private ePortalType m_type = ePortalType.Block;
	[HideInInspector, SerializeField] private int m_portalID = -1; // -1: the manager gives the first free id

	private Portal m_link;
	private bool m_bObstructed;
	private bool m_bManaged;		// registered to the level's portal manager
	private ActorBase m_arrived;	// came out of this portal: not taken back before it has left the cell

	public ePortalType Type { get { return m_type; } }

	public string PortalTypeStr { get { return m_type.ToString(); } }

	[BtmEditorData("PortalID")]
	public int PortalID
	{
		get { return m_portalID; }
		set { m_portalID = value; }
	}

	public override void Start()
	{
		base.Start();

		if (m_level != null)
		{
			m_level.PortalManager.RegisterPortal(this);
			m_level.PortalManager.ResolveLinks(this);
			m_bManaged = true;
		}
	}

	protected override void OnDestroy()
	{
		if (m_bManaged)
		{
			m_level.PortalManager.UnregisterPortal(this);
			if (m_link != null)
			{
				m_link.Unlink();
			}
			Unlink();
			m_bManaged = false;
		}

		base.OnDestroy();
	}

	public void Link(Portal _other)
	{
		m_link = _other;
	}

	public void Unlink()
	{
		m_link = null;
	}

	// called every frame: shows (and, once the level runs, sounds) the portal closing or opening
	public void UpdateObstrudedFeedback(bool _bCanEmitFeedback)
	{
		if (m_arrived != null && (m_arrived.GlobalLiID != GlobalLiID || m_arrived.GlobalCoID != GlobalCoID))
		{
			m_arrived = null;
		}

		bool obstructed = m_link == null || m_link._isCellTaken();
		if (obstructed == m_bObstructed)
		{
			return;
		}

		m_bObstructed = obstructed;
		if (ObstructedVisual != null)
		{
			ObstructedVisual.SetActive(obstructed);
		}
		if (_bCanEmitFeedback)
		{
			Manager.feedback.play(obstructed ? _shrinkFeedback() : _workingFeedback(), getScreen(), position, this);
		}
	}

	// an actor reached the portal's cell, moving by (_dirx, _diry) in _state
	public void TryAbsorb(ActorBase _actor, int _dirx, int _diry, BtmBlockBase.eBlockState _state)
	{
		if (_actor == m_arrived || m_link == null || !_accepts(_actor) || m_link._isCellTaken())
		{
			return;
		}

		int li = m_link.GlobalLiID;
		int co = m_link.GlobalCoID;
		m_link.m_arrived = _actor;

		Manager.feedback.play(_workingFeedback(), getScreen(), position, this);

		switch (m_type)
		{
			case ePortalType.Block:
				((BtmBlockBase)_actor).Teleport(li, co, _dirx, _diry, _state);
				break;
			case ePortalType.Slime:
				((Slime)_actor).Teleport(li, co);
				break;
			case ePortalType.Psychobot:
				((Psychobot)_actor).Teleport(li, co);
				break;
		}
	}

	private bool _accepts(ActorBase _actor)
	{
		switch (m_type)
		{
			case ePortalType.Block:
				return _actor is BtmBlockBase;
			case ePortalType.Slime:
				return _actor is Slime;
			default:
				return _actor is Psychobot;
		}
	}

	// something other than the portal stands on its cell
	private bool _isCellTaken()
	{
		ActorBase actor = m_level.GetActorAt(BtmLayer.eBtmLayerType.BLT_Physics, GlobalLiID, GlobalCoID);
		if (actor == null || actor == this)
		{
			actor = m_level.GetActorAt(BtmLayer.eBtmLayerType.BLT_Player, GlobalLiID, GlobalCoID);
		}
		return actor != null && actor != this;
	}

	private FeedbackOneshot _workingFeedback()
	{
		switch (m_type)
		{
			case ePortalType.Block:
				return FeedbackBank.block.portalBlockWorking;
			case ePortalType.Slime:
				return FeedbackBank.block.portalSlimeWorking;
			default:
				return FeedbackBank.block.portalPsyWorking;
		}
	}

	private FeedbackOneshot _shrinkFeedback()
	{
		switch (m_type)
		{
			case ePortalType.Block:
				return FeedbackBank.block.portalBlockShrink;
			case ePortalType.Slime:
				return FeedbackBank.block.portalSlimeShrink;
			default:
				return FeedbackBank.block.portalPsyShrink;
		}
	}

	protected override void _recomputeDepthPositionning()
	{
		if (VisualBase != null)
		{
			Vector3 depthPosition = m_position;
			if (m_level != null)
			{
				DepthSorter.ComputeDepth(0, ref depthPosition, -0.6f, -0.6f);
			}
			m_shakePosition.z = depthPosition.z;
			VisualBase.localPosition = m_shakePosition;
		}
	}
}
