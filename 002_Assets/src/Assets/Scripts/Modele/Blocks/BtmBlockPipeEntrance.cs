/*
 * Turns a pipe end into an entrance that searches along connected pipes for another entrance with
 * the same ID, then lets a Psychobot go in here and be placed beside the linked end.
 * _computeLinkMask first derives the single open side from EndDirection and then, inside a level,
 * runs _findExit, which walks the chain, hands every visited pipe the start and end entrances, and
 * links both ends to each other. LinkTo keeps m_bLinkedToExit, plays on/off feedback and redraws
 * the sprite. The enter hint depends on whether the cell in front of the end direction is empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class BtmBlockPipeEntrance : BtmBlockPipe
{
	public GrabHint EnterHint;

	[BtmEditorData("EndDirection", "Ending direction of the pipe. None for regular auto pipe", typeof(ActorBase.GenericDirectionFilter))]
	public eDirection EndDirection
	{
		get{ return m_endDirection;}
		// Only a real change redraws, so assigning the current value again does nothing.
		set{ 
			if (value != m_endDirection)
			{
				m_endDirection = value;
				_onEndDirectionChanged();
			}
		}
	}

	public int EndDirectionX
	{
		// Neighbour column 0 is the column offset and column 1 the line offset, matching how they
		// are added to GlobalCoID and GlobalLiID below.
		get { return ActorBase.Neighbour[(int)m_endDirection, 0]; }
	}
	public int EndDirectionY
	{
		get { return ActorBase.Neighbour[(int)m_endDirection, 1]; }
	}
	public bool isLinkedToExit
	{
		get{ return m_bLinkedToExit; }
	}

	protected bool m_bLinkedToExit = false;
	protected BtmBlockPipeEntrance m_linkedEntrance = null;
	[SerializeField]
	[HideInInspector]
	private eDirection m_endDirection = eDirection.Unknown;
	/// <summary>
	/// Scratch list reused by _findExit to hold the pipes visited in one search.
	/// </summary>
	protected List<BtmBlockPipe> m_pipesHelper = new List<BtmBlockPipe>();

	public override void Start()
	{
		base.Start();

		// A null actor makes the hint depend only on whether the exit cell is empty.
		_checkEnterFeedBack(null);
		_onEndDirectionChanged();
	}

	protected void _checkEnterFeedBack(ActorBase _actorOrNil)
	{
		bool shouldShow = false;
		// No hint unless both entrances are set. For a block actor, the hint shows only when the
		// block sits in the end-direction cell and is not Standing; a block anywhere else leaves
		// it hidden.
		if (m_entrance1 != null && m_entrance2 != null)
		{
			if (_actorOrNil == null)
			{
				shouldShow = ExitClear();
			}
			else
			{
				BtmBlockBase ablock = _actorOrNil as BtmBlockBase;
				if (ablock != null)
				{
					int dirId = (int)m_endDirection;
					if (GlobalLiID + ActorBase.Neighbour[dirId, 1] == _actorOrNil.GlobalLiID && GlobalCoID + ActorBase.Neighbour[dirId, 0] == _actorOrNil.GlobalCoID)
					{
						shouldShow = !ablock.Standing;
					}
				}
				else
				{
					shouldShow = true;
				}
			}
		}
		
		if (shouldShow)
			EnterHint.Show(false);
		else
			EnterHint.Hide(false);
	}

	protected bool _leadingToVoid()
	{
		// Checks the cell behind the pipe, opposite the end direction.
		int dirId = ActorBase.OppositeDirId((int)m_endDirection);
		return BtmGridUtil.IsBorderVoidAt(m_level, GlobalLiID + ActorBase.Neighbour[dirId, 1], GlobalCoID + ActorBase.Neighbour[dirId, 0], false);
	}

	protected void _onEndDirectionChanged()
	{
		if (VisualBase != null)
		{
			Vector3 angles = Vector3.zero;
			// North and West use "west" and South and East use "east", with North and South
			// rotated -90. For example, South linked gives "east_on" at -90; Unknown stays "west"
			// at 0.
			string spriteName = "west";
			switch (m_endDirection)
			{
			case eDirection.North:
				angles.z = -90f;
				break;
			case eDirection.South:
				angles.z = -90f;
				spriteName = eDirection.East.ToString().ToLower();
				break;
			case eDirection.East:
				angles.z = 0f;
				spriteName = eDirection.East.ToString().ToLower();
				break;
			case eDirection.West:
				angles.z = 0f;
				break;
			default:
				break;
			}

			VisualBase.eulerAngles = angles;

			if (m_bLinkedToExit)
				spriteName += "_on";
			else
				spriteName += "_off";

			Play(spriteName, false);
		}
	}

	public override bool IsEditorOrientable()
	{
		return true;
	}

	public override void OnEditorOrientate(int _dirx, int _diry)
	{
		EndDirection = (eDirection)ActorBase.DirIdFromDirxDiry(_dirx, _diry);
	}

	protected override void _editorClean()
	{
		
	}

	protected override void _computeLinkMask(bool _bStart = false)
	{
		// The mask must exist before the search, because CanConnectFromDir and the neighbours
		// depend on the open side.
		_computeEndDirectionMask();

		if (m_level != null)
		{
			_computeLinkToExitFlag(_bStart);
		}
	}
	
	protected override void onRewindLoadEnd()
	{
		base.onRewindLoadEnd();
		
		// Outside a level no search runs, so the state after rewind is reset to unlinked.
		if (m_level == null)
		{
			m_bLinkedToExit = false;
			_onEndDirectionChanged();
		}
	}
	
	protected void _computeLinkToExitFlag(bool _bStart)
	{
		// Cleared first so a failed search leaves this end unlinked.
		m_bLinkedToExit = false;
		//we are looking for another endpipe wich exit is clear
		m_linkedEntrance = _findExit();
		LinkTo(m_linkedEntrance, _bStart);
		
		//if we found one, inform this one that we are the started endpipe
		if (m_linkedEntrance != null)
		{
			// Links both ends so each can send an actor to the other.
			m_linkedEntrance.LinkTo(this, _bStart);
		}
	}
	
	protected void LinkTo(BtmBlockPipeEntrance _entranceOrNil, bool _bStart)
	{
		bool bWasLinkedToExit = m_bLinkedToExit;

		m_bLinkedToExit = _entranceOrNil != null ? true : false;
		m_linkedEntrance = _entranceOrNil;
		// Feedback sounds only on a real change during play, not at start, in edit mode or while
		// undoing to the last keyframe.
		if (_bStart == false && 
		    BtmRewind.instance.isUndoingUntilLastKeyframe == false &&
		    m_level != null &&
		    m_level.IsInEditMode() == false &&
		    m_bLinkedToExit != bWasLinkedToExit)
		{
			if (m_bLinkedToExit)
				Manager.feedback.play(FeedbackBank.block.pipeOn, getScreen(), position, this);
			else
				Manager.feedback.play(FeedbackBank.block.pipeOut, getScreen(), position, this);
		}
		_onEndDirectionChanged();
	}

	protected BtmBlockPipeEntrance _findExit()
	{
		m_pipesHelper.Clear();
		// Seeding the list with this entrance stops the walk from coming back into it.
		m_pipesHelper.Add(this);
		BtmBlockPipeEntrance endPipe = _findExitRecurse(this, ref m_pipesHelper);
		BtmBlockPipeEntrance startPipe = this;
		
		if (m_pipesHelper.Count > 0)
		{
			for (int i = 0; i < m_pipesHelper.Count; ++i)
			{
				BtmBlockPipe pipe = m_pipesHelper[i];
				// Every pipe on the walked chain gets this start and the found end, which is null
				// when the chain ends without a match.
				pipe.SetEntrances(startPipe, endPipe);
			}
		}
		
		return endPipe;
	}

	/// <summary>
	/// Depth-first along a single path: it follows the first unvisited neighbour, in direction
	/// order 0 to 3, that connects back, and returns null at a dead end instead of trying other
	/// branches.
	/// </summary>
	protected BtmBlockPipeEntrance _findExitRecurse(BtmBlockPipe _origin, ref List<BtmBlockPipe> _pipesHelper)
	{
		ActorBase actor;
		BtmBlockPipe pipe;
		int li;
		int co;
		for (int i = 0; i < 4; ++i)
		{
			if (_origin.CanConnectFromDir(i))
			{
				li = _origin.GlobalLiID + ActorBase.Neighbour[i, 1];
				co = _origin.GlobalCoID + ActorBase.Neighbour[i, 0];
				
				actor = m_level.GetActorAt(m_layer, li, co);
				if (actor != null)
				{
					pipe = actor as BtmBlockPipe;
					// The neighbour must accept a connection from the opposite side, for example
					// an east step needs a neighbour open to the west.
					if (pipe != null && pipe != _origin && pipe.CanConnectFromDir(ActorBase.m_OppositeNSWE[i]) && _pipesHelper.Contains(pipe) == false)
					{
						_pipesHelper.Add(pipe);
						
						// A pipe with the same ID ends the search; the cast gives null if that
						// pipe is not an entrance.
						if (pipe.ID == ID)
						{
							return pipe as BtmBlockPipeEntrance;
						}
						else
						{
							return _findExitRecurse(pipe, ref _pipesHelper);
						}
					}
				}
			}
		}
		return null;
	}

	protected void _computeEndDirectionMask()
	{
		// The open side faces away from the end direction, for example North gives SMask; Unknown
		// leaves 0.
		m_availableLinksMask = 0;
		switch (m_endDirection)
		{
		case eDirection.North:
			m_availableLinksMask = SMask;
			break;
		case eDirection.South:
			m_availableLinksMask = NMask;
			break;
		case eDirection.East:
			m_availableLinksMask = WMask;
			break;
		case eDirection.West:
			m_availableLinksMask = EMask;
			break;
		default:
			break;
		}
	}
	
	public bool IsEndPipe()
	{
		return (m_endDirection != eDirection.Unknown);
	}
	
	public bool ExitClear()
	{
		int dirId = (int)m_endDirection;
		// Clear means no actor occupies the end-direction cell on this layer.
		return (m_level.GetActorAt(m_layer, GlobalLiID + ActorBase.Neighbour[dirId, 1], GlobalCoID + ActorBase.Neighbour[dirId, 0]) == null);
	}

	public override int EvaluateDirectionnalChoice(Arrows _arrows)
	{
		int entranceId = (int)m_endDirection;
		int oppositeId = ActorBase.OppositeDirId(entranceId);
		
		bool hasExit = ExitClear();
		// The first mask lists the arrows shown. When the exit is blocked, the entrance bit moves
		// to the second mask and only the opposite arrow stays in the first.
		_arrows.Show(hasExit ? (1 << entranceId | 1 << oppositeId) : (1 << oppositeId), hasExit ? 0 : (1 << entranceId));

		if (Manager.input.InputJustDown)
		{
			//check input to find directional input
			int liid;
			int coid;
			BtmGridUtil.GetCellID(Manager.input.InputWorldPositionX, Manager.input.InputWorldPositionY, out liid, out coid);
			
			int diffx = coid - GlobalCoID;
			int diffy = liid - GlobalLiID;
			// Accepts only orthogonal neighbours: (1,0) passes, (1,1) fails because the product is
			// 1, and (0,0) fails both squares.
			if (diffx * diffy == 0 && (diffx * diffx == 1 || diffy * diffy == 1))
			{
				int directionFromInput = ActorBase.DirIdFromDirxDiry(diffx, diffy);
				if (directionFromInput == entranceId)
				{
					if (hasExit)
					{
						return directionFromInput;
					}
				}
				else if (directionFromInput == oppositeId)
				{
					return directionFromInput;
				}
			}
		}

		// -1 means no direction chosen this frame.
		return -1;
	}
	public override void SetEntrances(BtmBlockPipeEntrance _e1, BtmBlockPipeEntrance _e2)
	{
		base.SetEntrances(_e1, _e2);
		_checkEnterFeedBack(null);
	}

	public override bool CanBeExited()
	{
		return ExitClear();
	}

	public override bool CanConnectFromDir(int _dir)
	{
		// Connects only from the side opposite the end direction, which is the open side.
		return ActorBase.IsOppositeDirs((int)m_endDirection, _dir);
	}

	public override void OnEditiorInstanciated()
	{
		base.OnEditiorInstanciated();

		int li, co;
		// On placement, the first neighbour pipe that can connect back sets the end direction to
		// point away from it.
		for (int i=0;i<4;i++)
		{
			li = GlobalLiID+ActorBase.Neighbour[i,1];
			co = GlobalCoID+ActorBase.Neighbour[i,0];
			
			BtmBlockPipe pipe = m_level.GetActorAt(m_layer, li, co) as BtmBlockPipe;
			if (pipe != null && pipe.CanConnectFromDir(ActorBase.OppositeDirId(i)))
			{
				EndDirection = (eDirection) ActorBase.OppositeDirId(i);
				break;
			}
		}
	}

	#region Enter / exit

	public override bool IsActorCanEnter(ActorBase _actor, int _dirMove)
	{
		Psychobot psychobot = _actor as Psychobot;
		if (psychobot == null)
			return false;

		// A move of -1 skips the direction check; otherwise the move must run against the end
		// direction, and a linked exit is required in both cases.
		return (_dirMove == -1 || ActorBase.IsOppositeDirs(_dirMove, (int)m_endDirection)) && m_bLinkedToExit;
	}

	public override eDirection EnterDirection()
	{
		return m_endDirection;
	}
	
	public override bool HandleEnter(ActorBase _actor)
	{
		Psychobot psychobot = _actor as Psychobot;
		if (psychobot == null)
			return false;
		
		BtmBlockPipeEntrance toEntrance = null;
		toEntrance = m_linkedEntrance;
		if (toEntrance != null)
		{
			int exitDirId = (int)toEntrance.EndDirection;
			// The target is the cell one step past the linked entrance along its end direction,
			// snapped to the grid before BlockManager handles the transit.
			int li = toEntrance.GlobalLiID + ActorBase.Neighbour[exitDirId, 1];
			int co = toEntrance.GlobalCoID + ActorBase.Neighbour[exitDirId, 0];
			
			//snap pos on grid
			float posXSnap, posYSnap;
			BtmGridUtil.SnapToGrid(li, co, out posXSnap, out posYSnap);
			_actor.x = posXSnap;
			_actor.y = posYSnap;
			
			m_level.BlockManager.AddPipeHandling(_actor, this);
			return true;
		}
		return false;
	}
	#endregion

	protected override bool IsCollectableOverride()
	{
		return IsEndPipe();
	}

	protected override void _onDirMaskChanged()
	{
		// The beam collider is rebuilt only when exactly one side is open.
		if (m_availableLinksMask > 0 && _numBitInMask() == 1)
		{
			_rebuildBeamBoxCollider();	
		}
	}
}
