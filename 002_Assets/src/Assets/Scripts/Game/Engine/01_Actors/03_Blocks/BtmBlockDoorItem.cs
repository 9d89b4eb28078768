/// <summary>
/// Single segment of a door chain, spawned and pooled by BtmBlockDoorBase. It holds its depth in
/// the owner's stack (ItemID) and its expansion direction, which the owner reads to place the next
/// segment. It is never saved. Editor picks are sent to the owner, and destroying it in the editor
/// cuts the chain at this item.
/// </summary>
public class BtmBlockDoorItem : BtmBlockBase
{
	/////////
	// FIELDS
	protected BtmBlockDoorBase	m_baseOwner		= null;
	protected int				m_itemId		= 0;

	protected eDirection		m_expandDir;
	protected int				m_expandDirx	= 0;
	protected int				m_expandDiry	= 1;
	
	/////////
	// METHODS

	public int					ExpandDirX		{ get { return m_expandDirx; } }
	public int					ExpandDirY		{ get { return m_expandDiry; } }
	public int					ItemID			{ get { return m_itemId; } set { m_itemId = value; } }
	public BtmBlockDoorBase		BaseOwner		{ get { return m_baseOwner; } set { m_baseOwner = value; } }

	/// <summary>
	/// Picks a direction from the signs: positive x is East, negative x West, negative y South,
	/// anything else (including 0, 0) North.
	/// </summary>
	public void SetExpandDir(int _dirx, int _diry)
	{
		if (_dirx > 0)
			SetExpandDir(eDirection.East);
		else if (_dirx < 0)
			SetExpandDir(eDirection.West);
		else if (_diry < 0)
			SetExpandDir(eDirection.South);
		else
			SetExpandDir(eDirection.North);
	}

	public void SetExpandDir(eDirection _expandDir)
	{
		// On a change, refreshes the step offsets and plays the link animation keyed by the bit
		// flag 1 << direction.
		if (m_expandDir != _expandDir)
		{
			m_expandDir = _expandDir;

			int dirId = (int)_expandDir;

			m_expandDirx = Neighbour[dirId, 0];
			m_expandDiry = Neighbour[dirId, 1];

			Play(AnimLinkDictionnary[1 << (int)_expandDir]);
		}
	}

	public override bool CanBeSaved()
	{
		return (false);
	}

	public override bool CanBeEditorPick()
	{
		return false;
	}

	public override ActorBase EditorPickAlternative()
	{
		return m_baseOwner;
	}

	public override bool CanDoEditorCopyFrom(int _li, int _co)
	{
		return (false);
	}

	public override bool CanBeEditorDestroyed()
	{
		return (false);
	}

	public override void HandleEditorDestroyDiscard()
	{
		if (m_baseOwner != null)
			m_baseOwner.CutLinkAt(this, true);
	}

	public override bool useArchive { get { return false; } }
}
