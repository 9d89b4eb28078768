/*
 * Keeps a set of blocks that move together, holds one state shared by all of them and pushes each
 * state change to every member. Sticking, state changes and splitting are not done at once: the
 * group sets flags, registers with the manager, and does the work later in ResolveSticking and
 * ResolveSplitting. Joining and leaving members update the count of always-static blocks, and any
 * such block stops the group from moving. A timed highlight draws an overlay material on members
 * whose material matches the block that started it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

//Class to handle the movement of groups of blocks (besides single block movements).
public class BtmBlockGroup
{
	/// <summary>
	/// Stops the group from registering with the manager more than once until ResolveSticking
	/// clears it.
	/// </summary>
	protected bool m_bRegisteredThisFrame;		//True if the blockgroup registered this frame to check for sticking or for splitting.
	protected bool m_bCheckStickingThisFrame;	//True if the blockgroup needs to check the sticking of the blocks.
	protected bool m_bCheckSplitThisFrame;		//True if the blockgroup needs to check if the groups will split.
	protected bool m_bCheckStateThisFrame;		//True if the group needs to check the synced state.
	protected int m_ID;							//Group ID.
	protected BtmBlockManager m_manager;		//Object of the block manager.
	/// <summary>
	/// BS_Unkown here means no state change is waiting to be applied.
	/// </summary>
	protected BtmBlockBase.eBlockState m_nextSyncedState;	//The next state that the group needs to be.
	/// <summary>
	/// Count of AlwaysStatic members, so StaticGroup is true while at least one is present.
	/// </summary>
	protected int m_staticBlockCount;			//Number of static members of the group.
	/// <summary>
	/// Set by ResolveSplittingOnNextStand and used by _syncState the next time the state changes to
	/// Standing.
	/// </summary>
	protected bool m_checkSplittingOnNextSyncStand;	//True if the group should split apart on the next standing.
	/// <summary>
	/// Scratch list kept as a field so a split fills it again instead of allocating a new list.
	/// </summary>
	protected List<BtmBlockBase> m_SplitHelperList = new List<BtmBlockBase>(20);	//List of blocks to split. 
	protected List<BtmBlockBase> m_list = new List<BtmBlockBase>(20);				//List of blocks in the group.
	protected List<BtmBlockBase> m_listToRemove = new List<BtmBlockBase>(20);		//List of blocks to remove from group.
	
	/// <summary>
	/// While true, turning the highlight on is ignored, but turning it off still works.
	/// </summary>
	public static bool DiscardBlockHilight = false;
	
	protected bool m_bHighlighted;		//Whether the group is highlighted.
	private Material m_hilightMaterial;	//Material that overlaps the whole group.
	private eMaterial m_blockHilighMaterial;


	public BtmBlockGroup(int _ID, BtmBlockManager _manager)
	{
		m_manager = _manager;
		m_ID = _ID;
	}

	/// <summary>
	/// Passed to each block's DrawGroupStickHilight together with the overlay material.
	/// </summary>
	private static Vector3 HighlightOffset = new Vector3(0f, 0f, -0.05f);	

	public int ID
	{
		get { return m_ID; }
	}

	public bool StaticGroup
	{
		get { return m_staticBlockCount > 0; }
	}

	public bool Highlighted
	{
		get { return m_bHighlighted; }
		protected set
		{
			if (value && DiscardBlockHilight)
			{
				return;
			}
			m_bHighlighted = value;
			_onHighlightedChanged();
		}
	}
	
	protected BtmBlockBase.eBlockState m_syncedState = BtmBlockBase.eBlockState.BS_Standing;	//State of all the blocks of the group.

	public void StartHighlight(BtmBlockBase _initiator)
	{
		m_blockHilighMaterial = _initiator.Material;
		Highlighted = true;
	}

	/// <summary>
	/// Turning on resets the blink timer, creates the material copy on first use, and takes its
	/// texture from the first member that is not void ground. Turning off clears the texture so the
	/// next highlight picks one again from the current members.
	/// </summary>
	private void _onHighlightedChanged()
	{
		if (Highlighted)
		{			
			m_hilightTimeLeft = BtmMain.Instance.GameplayTable.GroupBlinkTime;
			if (m_hilightMaterial == null)
			{
				m_hilightMaterial = new Material(Manager.feedback.HighlightGroupMaterial);
			}
			
			if (m_hilightMaterial.mainTexture == null)
			{
				for (int i = 0; i < m_list.Count; ++i)
				{
					BtmBlockBase block = m_list[i];
					if (!block.IsConsideredAsVoidGround())
					{
						m_hilightMaterial.mainTexture = block.GetMainTexture();
						m_hilightMaterial.mainAlphaTexture(block.GetMainAlphaTexture());
						break;
					}
				}
			}

		}
		else
		{
			if (m_hilightMaterial != null)
			{
				m_hilightMaterial.mainTexture = null;
			}
		}
	}
	
	//=================================================================================================
	//Properties.
	//=================================================================================================
	
	public int Count
	{
		get { return m_list.Count; }
	}

	public BtmBlockBase.eBlockState SyncedState
	{
		get { return m_syncedState; }
	}

	public BtmBlockBase.eBlockState NextSyncedState
	{
		get { return m_nextSyncedState; }
	}

	public void AddToGroup(BtmBlockBase _block)
	{	
		AddToGroup(_block, true);
	}

	/// <summary>
	/// Pass false when the caller is looping over the old group's list, because RemoveFromGroup
	/// takes the block out of that list during the loop. Group is set to null in both cases.
	/// </summary>
	public void AddToGroup(BtmBlockBase _block, bool _bRemoveFromPreviousGroup)
	{
		if (!_block.CanBeGrouped())
		{
			return;
		}

		if (_block.Group != this)
		{			
			if (_block.Group != null)
			{
				if (_bRemoveFromPreviousGroup)
				{
					_block.Group.RemoveFromGroup(_block);
				}
				_block.Group = null;
			}
			m_list.Add(_block);
			_block.Group = this;

			if (_block.AlwaysStatic)
			{
				m_staticBlockCount++;
			}
			CheckStickingThisFrame();
			// While undoing to a keyframe, a block coming back in magnet flight puts the whole
			// group into that state with the block's direction. ForceMoveState skips the block
			// itself.
			if (BtmRewind.instance.isUndoingUntilLastKeyframe && _block.State == BtmBlockBase.eBlockState.BS_MagnetGroupFlying)
			{
				ForceMoveState(_block, BtmBlockBase.eBlockState.BS_MagnetGroupFlying, _block.Dirx, _block.Diry);
			}
		}
	}

	/// <summary>
	/// When deferred, the state is only stored and applied in ResolveSticking. A second call in the
	/// same frame replaces the stored state.
	/// </summary>
	public void CheckStateSyncThisFrame(BtmBlockBase.eBlockState _state, bool _bDeferredGroupHandling)
	{
		if (_bDeferredGroupHandling)
		{
			m_nextSyncedState = _state;
			m_bCheckStateThisFrame = true;
			_checkRegisterThisFrame();
		}
		else
		{
			_syncState(_state);
		}
	}

	public void CheckStickingThisFrame()
	{
		if (!m_bCheckStickingThisFrame)
		{
			m_bCheckStickingThisFrame = true;
			_checkRegisterThisFrame();
		}
	}

	protected void _checkRegisterThisFrame()
	{
		if (!m_bRegisteredThisFrame)
		{
			m_manager.ResolveSticking(this);
			m_bRegisteredThisFrame = true;
		}
	}


	/// <summary>
	/// A split is only requested if the triggering block's state is not the group state, or if
	/// forced. With _bForce true, _triggeringBlock may be null because the state check is then
	/// skipped. The flag is set only when the manager accepts the request.
	/// </summary>
	public void CheckGroupSplitThisFrame(BtmBlockBase _triggeringBlock, bool _bForce)
	{		
		if (!m_bCheckSplitThisFrame)
		{
			if (_bForce || _triggeringBlock.State != SyncedState)
			{
				if (m_manager.ResolveSplitting(this))
				{
					m_bCheckSplitThisFrame = true;
				}
			}
		}


	}

	public void CheckGroupSplitThisFrame(BtmBlockBase _triggeringBlock)
	{
		CheckGroupSplitThisFrame(_triggeringBlock, false);
	}

	public void ResolveSplittingOnNextStand()
	{
		m_checkSplittingOnNextSyncStand = true;
	}

	/// <summary>
	/// Must follow CheckGroupSplitThisFrame. The flag is cleared before splitting so that requests
	/// made during the split can register again.
	/// </summary>
	public void ResolveSplitting()
	{
		if (m_bCheckSplitThisFrame)
		{			
			m_bCheckSplitThisFrame = false;
			if (m_list.Count > 0)
			{				
				_splitThisFrame();			
			}
		}
	}

	public BtmBlockBase GetBlock(int _id)
	{
		return m_list[_id];
	}

	
	/// <summary>
	/// Applies the stored state before the sticking check, so _resolveStickThisFrame sees the new
	/// SyncedState. The flags stay set on an empty group, but registration is cleared in every
	/// case.
	/// </summary>
	public void ResolveSticking()
	{
		if (m_bRegisteredThisFrame)
		{			
			if (m_list.Count > 0)
			{
				if(m_bCheckStateThisFrame)
				{
					if(m_nextSyncedState != BtmBlockBase.eBlockState.BS_Unkown)
					{
						_syncState(m_nextSyncedState);
						m_nextSyncedState = BtmBlockBase.eBlockState.BS_Unkown;
					}
					m_bCheckStateThisFrame = false;
				}
				
				if (m_bCheckStickingThisFrame)
				{
					_resolveStickThisFrame();
					m_bCheckStickingThisFrame = false;
				}
			}
			m_bRegisteredThisFrame = false;
		}
	}

	/// <summary>
	/// Asks the manager whether a (0, -1) move is possible from the first block. If it is and the
	/// group is Standing or Shaking, the group becomes Falling when that block already falls,
	/// otherwise Shaking. If it is not, and the group is not magnet-flying, Standing is forced so
	/// that members sync even when the state is unchanged.
	/// </summary>
	protected void _resolveStickThisFrame()
	{
		if (StaticGroup)
		{
			return;
		}
		if (m_list.Count == 0)
		{
			return;
		}
	
		if (m_manager.PropagateGroupForMove(m_list[0], BtmBlockBase.eBlockState.BS_Shaking, 0, -1, true))
		{
 			if (SyncedState == BtmBlockBase.eBlockState.BS_Standing || SyncedState == BtmBlockBase.eBlockState.BS_Shaking)
			{
				if (m_list[0].State == BtmBlockBase.eBlockState.BS_Falling)
				{
					_syncState(BtmBlockBase.eBlockState.BS_Falling);
				}
				else
				{
					_syncState(BtmBlockBase.eBlockState.BS_Shaking);	
				}
			}
	
		}
		else if(SyncedState != BtmBlockBase.eBlockState.BS_MagnetGroupFlying)
		{
			_syncState(BtmBlockBase.eBlockState.BS_Standing, true);
		}
	}

	/// <summary>
	/// Splits by breaking the group apart: every block but the first is detached, and the first
	/// starts this group again. Each detached block then regroups through CheckGroupAffect, and the
	/// group it ends up in checks sticking.
	/// </summary>
	protected void _splitThisFrame()
	{
		if (m_list.Count > 1)
		{

			m_SplitHelperList.Clear();			

			int listCount = Count;

			BtmBlockBase firstBlock = m_list[0];
		
			foreach (BtmBlockBase block in m_list)
			{
				if (block != firstBlock)
				{
					m_SplitHelperList.Add(block);
				}
				block.ReinitStandingDelegate();
			}
			
			Clear();

			AddToGroup(firstBlock);

			foreach (BtmBlockBase block in m_SplitHelperList)
			{				
				block.CheckGroupAffect();
				if (block.Group != null)
				{
					block.Group.CheckStickingThisFrame();
				}
			}

			if (m_SplitHelperList.Count != listCount)
			{
				// m_list now holds the first block and any blocks that were regrouped into this
				// group.
				foreach (BtmBlockBase item in m_list)
				{
					item.TriggerCheckStickThisFrameAround();									
				}
				
				foreach (BtmBlockBase item in m_SplitHelperList)
				{
					item.TriggerCheckStickThisFrameAround();					
				}
			}	

		}
		else
		{
			// One member or none cannot split, so only the area around the blocks is checked again
			// for sticking.
			foreach (BtmBlockBase block in m_list)
			{
				block.TriggerCheckStickThisFrameAround();
			}
		}
	}

	/// <summary>
	/// Group is cleared before the checks run, and the split check compares the removed block's
	/// state with the group state.
	/// </summary>
	public bool RemoveFromGroup(BtmBlockBase _block)
	{
		if (_block.Group == this)
		{
			_block.Group = null;
			CheckStickingThisFrame();
			CheckGroupSplitThisFrame(_block);
			if (_block.AlwaysStatic)
			{
				m_staticBlockCount--;
			}
			return m_list.Remove(_block);
		}
		return false;
	}

	public void AddListToGroup(List<BtmBlockBase> _list)
	{
		for (int i = 0; i < _list.Count; ++i)
		{
			BtmBlockBase block = _list[i];
			if (block.Group != this)
			{
				if (block.Group == null)
				{
					AddToGroup(block);
				}
				else
				{
					// A block that belongs to another group brings that whole group in with it.
					AddGroupToGroup(block.Group, true);
				}
			}
		}
	}
	
	/// <summary>
	/// Members are added without being removed from _otherGroup, so its list is only emptied when
	/// _clearOtherGroup is true. Each moved block takes on this group's state.
	/// </summary>
	public void AddGroupToGroup(BtmBlockGroup _otherGroup, bool _clearOtherGroup)
	{
		
		for (int i = 0; i < _otherGroup.m_list.Count; ++i)
		{
			BtmBlockBase block = _otherGroup.m_list[i];	
			AddToGroup(block, false);
			block.GoToState(SyncedState);
		}

		CheckStickingThisFrame();
		if (_clearOtherGroup)
		{
			_otherGroup.m_list.Clear();			
		}
	}
	
	/// <summary>
	/// Also drops a pending split-on-stand, but leaves the synced state as it is.
	/// </summary>
	public void Clear()
	{
		for (int i = 0; i <  m_list.Count; i++)
		{
			BtmBlockBase block = m_list[i];
			block.Group = null;
		}
		m_list.Clear();
		m_staticBlockCount = 0;
		m_checkSplittingOnNextSyncStand = false;
	}

	/// <summary>
	/// Resets the state and frame flags but not the member list or the highlight.
	/// </summary>
	public void ResetState()
	{
		m_syncedState = BtmBlockBase.eBlockState.BS_Standing;
		m_nextSyncedState = BtmBlockBase.eBlockState.BS_Unkown;
		m_staticBlockCount = 0;
		m_bCheckSplitThisFrame = false;
		m_bCheckStateThisFrame = false;
		m_bCheckStickingThisFrame = false;
		m_bRegisteredThisFrame = false;
		TimeFlySpeed = 0f;
	}

	
	protected void _syncState(BtmBlockBase.eBlockState _state)
	{		
		_syncState(_state, false);
	}

	/// <summary>
	/// A forced call pushes the state to the blocks even when it has not changed. Reaching Standing
	/// with a split pending starts a forced split check with no triggering block.
	/// </summary>
	protected void _syncState(BtmBlockBase.eBlockState _state, bool _bForce)
	{
		if (_bForce || m_syncedState != _state)
		{
			m_syncedState = _state;
			foreach (BtmBlockBase block in m_list)
			{				
				block.GroupSyncState(_state);
			}			
			
			
			if (m_checkSplittingOnNextSyncStand && _state == BtmBlockBase.eBlockState.BS_Standing)
			{
				m_checkSplittingOnNextSyncStand = false;
				CheckGroupSplitThisFrame(null, true);
			}
		}		
	}

	/// <summary>
	/// Sets the group state without the change check or split handling of _syncState, and skips the
	/// initiating block.
	/// </summary>
	public void ForceMoveState(BtmBlockBase _blockInitiatingOrNil, BtmBlockBase.eBlockState _state, int _dirx = 0, int _diry = 0)
	{
		m_syncedState = _state;
		foreach (BtmBlockBase block in m_list)
		{
			if (block != _blockInitiatingOrNil)
			{
				block.ForceMoveState(_state, _dirx, _diry);
			}
		}
	}

	public void PropagateDir(int _dirx, int _diry)
	{
		if(!StaticGroup)
		{
			foreach(BtmBlockBase block in m_list)
			{
				block.SyncDir(_dirx, _diry);
			}
		}
	}

	public void PropagateState(BtmBlockBase.eBlockState _state)
	{
		if(!StaticGroup)
		{
			_syncState(_state);
		}
	}

	public void AddMembersToList(ref  List<BtmBlockBase> _list)
	{
		_list.AddRange(m_list);
	}

	/// <summary>
	/// Starts negative, so the first UpdateHighlight before any highlight turns it off.
	/// </summary>
	float m_hilightTimeLeft = -1f;
	/// <summary>
	/// Expected every frame. Once time runs out, the highlight is turned off and the texture
	/// cleared. Members that are void ground, or whose material differs from the initiator's, are
	/// not drawn, except that Mirror matches Iron and Glass both ways. For example, an Iron
	/// initiator draws Iron and Mirror blocks but not Glass.
	/// </summary>
	public void UpdateHighlight()
	{		
		if (m_hilightTimeLeft < 0f)
		{
			Highlighted = false;
			return;
		}
		m_hilightTimeLeft -= Time.deltaTime;
		if (m_hilightMaterial == null || m_hilightMaterial.mainTexture == null)
		{
			return;
		}
		for (int i = 0; i < m_list.Count; ++i)
		{
			BtmBlockBase block = m_list[i];

			if (block.IsConsideredAsVoidGround() || 
					(block.Material != m_blockHilighMaterial
					 && !(block.Material == eMaterial.Mirror && m_blockHilighMaterial == eMaterial.Iron)
					 && !(block.Material == eMaterial.Iron && m_blockHilighMaterial == eMaterial.Mirror)
					 && !(block.Material == eMaterial.Mirror && m_blockHilighMaterial == eMaterial.Glass)
					 && !(block.Material == eMaterial.Glass && m_blockHilighMaterial == eMaterial.Mirror)))
			{
				continue;
			}
			block.DrawGroupStickHilight(HighlightOffset, m_hilightMaterial);			
		}
	}

	public float TimeFlySpeed { get; set; }
}
