/*
 * A metal block rides magnet beams through its base class and also conducts high voltage. An
 * accepted HighVoltageBeam contact electrifies it: its element changes, its base sprite is tinted,
 * feedback loops, and the charge is pushed to the four grid neighbours. Moving across a cell
 * re-pushes the charge, and touching actors get a HighVoltageBeam reaction. When the owner is the
 * mirror block, direction checks against its reflecting sides gate every exchange. Rewind stores
 * the electrified flag as 1 or 0 and restores visuals from it.
 */
using UnityEngine;

public class MetalMaterialBehavior : MagnetCommonMaterialBehavior {
	static readonly Color EletrifiedColor = new Color(0.7411765f, 1f, 0.99215686f);
	static readonly Color NotEletrifiedColor = Color.white;
	
	protected bool m_bElectrified = false;
	
	
	private FeedbackManager.LoopInstance feedbackH;
	tk2dSprite spriteBase;

	// ABSTRACT Implementations
	protected override eElement GetFlyReactElement() {
		return eElement.MagnetBeam;
	}
	// Init
	protected override void Init () { 
		base.Init();
		_setElectrified(false);
	}
	
	public override void DestroyImmediate () {
		_stopElectrifying ();
		base.DestroyImmediate();
	}
	
	public override void OnEnterPool () { 
	}
	/// <summary>
	/// For the mirror owner, the raw grid difference to the target goes to CanReflect, and
	/// propagation is allowed only from a side the mirror does not reflect.
	/// </summary>
	protected override bool _canPropagateElement(ActorBase _actor)
	{
        const int MirrorID = 8;
		if (m_owner.ID == MirrorID) {
			int _dirx = m_owner.GlobalCoID - _actor.GlobalCoID;
			int _diry = m_owner.GlobalLiID - _actor.GlobalLiID;
			BtmBlockLaserMirror _mirror = (BtmBlockLaserMirror)m_owner;
			bool bCanReflect = _mirror.CanReflect (_dirx, _diry, true);
			return !bCanReflect;
		}
		else {
			return base._canPropagateElement(_actor);
		}
	}
	
	// Functions
	public override void OnElementContact (ActorBase _sourceOrNil, eElement _element, int _dirx, int _diry) { 
		base.OnElementContact (_sourceOrNil, _element, _dirx, _diry);
		
		// Only an uncharged block reacts, so a charge echoed back by an electrified neighbour
		// stops here instead of bouncing between the two forever.
		if (!m_bElectrified && _element == eElement.HighVoltageBeam) {
			bool _bcanReceive = canReceive (m_owner, _sourceOrNil, _dirx, _diry);
			bool _bcanGive = canGive (_sourceOrNil, m_owner, _dirx, _diry);
			if (_bcanReceive && _bcanGive) {
				_startElectrifying ();
				_propagate ();
			}
		}
	}
	
	/// <summary>
	/// Non-mirror receivers always accept. A mirror accepts only along a straight axis and only
	/// from a side it does not reflect.
	/// </summary>
	bool canReceive (ActorBase _receiver, ActorBase _emitterOrNil, int _dirx, int _diry) {
		if ( _receiver == null ) { 
			return false;
		}
		
		const int MirrorID = 8;
		if (_receiver.ID != MirrorID) {
			return true;
		}
		else {
			BtmBlockLaserMirror _mirr = (BtmBlockLaserMirror)_receiver;
			int _rectifdirx = _dirx;
			int _rectifdiry  = _diry;
			// A (0,0) direction is rebuilt from the clamped grid difference: receiver column 7 and
			// emitter column 4 give clamp(3) = 1.
			if (_emitterOrNil != null && _rectifdirx == 0 && _rectifdiry == 0) {
				_rectifdirx = Mathf.Clamp (_receiver.GlobalCoID - _emitterOrNil.GlobalCoID, -1, 1);
				_rectifdiry = Mathf.Clamp (_receiver.GlobalLiID - _emitterOrNil.GlobalLiID, -1, 1);
			}
			if (_rectifdirx != 0 && _rectifdiry != 0) {
				return false;
			} else {
				return !_mirr.CanReflect (_rectifdirx, _rectifdiry, true);
			}
		}
	}
	
	/// <summary>
	/// With no emitter the charge is always given. A mirror emitter gives only along a straight
	/// axis from a non-reflecting side.
	/// </summary>
	bool canGive ( ActorBase _emitterOrNil, ActorBase _receiver, int _dirx, int _diry) { 
		if (_emitterOrNil == null) {
			return true;
		}
		
		if ( _receiver == null ) { 
			return false;
		}
		
		const int MirrorID = 8;
		if (_emitterOrNil.ID != MirrorID) {
			return true;
		}
		else {
			BtmBlockLaserMirror _mirr = (BtmBlockLaserMirror)_emitterOrNil;
			int _rectifdirx = _dirx;
			int _rectifdiry = _diry;
			// The passed direction is replaced by the negated clamped difference, so it is seen
			// from the mirror's side: a receiver one column right of the mirror gives -1.
			if (_emitterOrNil != null) {
				_rectifdirx = -1 * Mathf.Clamp( _receiver.GlobalCoID - _emitterOrNil.GlobalCoID, -1, 1 );
				_rectifdiry = -1 * Mathf.Clamp( _receiver.GlobalLiID - _emitterOrNil.GlobalLiID, -1, 1 );
			}

			if (_rectifdirx != 0 && _rectifdiry != 0) {
				return false;
			} else {
				return !_mirr.CanReflect (_rectifdirx, _rectifdiry, true);
			}
		}
	}
	
	public override void OnMoveAcrossGridCell () {
		base.OnMoveAcrossGridCell();
		
		_propagate();
	}
	
	/// <summary>
	/// While charged, an actor that keeps moving past this block is told its contact with this
	/// block's element has ended.
	/// </summary>
	public override void HandleMoveContinue(ActorBase _actor) {
		if (m_bElectrified) {
			_actor.OnElementContactEnd(m_owner, Element);
		}
	}
	
	public override void OnContact(ActorBase _actor) {
		if (m_bElectrified) {
			const int MirrorID = 8;
			if (m_owner.ID == MirrorID) {
				BtmBlockLaserMirror _mirror = (BtmBlockLaserMirror)m_owner;
				
				int _dirx = m_owner.GlobalCoID - _actor.GlobalCoID;
				int _diry = m_owner.GlobalLiID - _actor.GlobalLiID;
				// A diagonal difference is reduced to its vertical part before asking the mirror
				// whether it reflects from that side.
				if (_dirx != 0 && _diry != 0) {
					_dirx = 0;
				}
				
				if (_mirror.CanReflect(_dirx, _diry, false)) {
					return;
				}
			}
			_actor.OnElementContactReaction(m_owner, eElement.HighVoltageBeam);
		}
	}
	
	// INTERN
	protected void _setElectrified (bool _bValue) {
		// Element follows the flag, so neighbours receiving _propagate get HighVoltageBeam only
		// while charged. Init calls this with false, so no feedback plays then.
		m_bElectrified = _bValue;
		Element = _bValue ? eElement.HighVoltageBeam : eElement.None;
		if (_bValue) {
			Manager.feedback.play(Manager.feedback.blockFeedbackBank.blockElectrified, m_owner.getScreen(), m_owner.position, m_owner);
		}
	}
	
	protected void _propagate () {
		if (m_bElectrified) {
			int li = m_owner.GlobalCellIDy;
			int co = m_owner.GlobalCellIDx;
			ActorBase _actor;
			for (int k = 0; k < 4; k++) 
			{
				// Neighbour column 0 is the row offset and column 1 is the column offset; they are
				// passed on as (dirx = dj, diry = di).
				int di = ActorBase.Neighbour[k,0];
				int dj = ActorBase.Neighbour[k,1];
				_actor = m_owner.Level.GetActorAt(m_owner.LayerID, li + di, co + dj);
				if (_actor != null 
					&& _canPropagateElement(_actor)) {
					_actor.OnElementContact(m_owner, Element, dj, di);	
				}
			}
		}
	}
	
	protected void _startElectrifying () {
		_setElectrified(true);	
		// The looping feedback handle and the cached base sprite are created once and reused, so
		// repeated electrification does not stack effects.
		if (feedbackH == null) { 
			feedbackH = Manager.feedback.play( FeedbackBank.block.blockElectrifying, m_owner.getScreen (), Vector3.zero, m_owner );
			if (feedbackH!=null && feedbackH.particle!=null) { 
				feedbackH.AttachTo(m_owner.VisualBase, new Vector3(0,0,-0.08f));
			}
		}
		
		if (spriteBase == null) {
			spriteBase = m_owner.VisualBase.GetComponent<tk2dSprite>(); 
		}
		if (spriteBase != null) {
			spriteBase.color = EletrifiedColor;
			m_owner.OnVisualBaseColorChanged( EletrifiedColor );
		}
	}
	
	protected void _stopElectrifying () { 
		_setElectrified(false);
		// The loop feedback is only detached and stopped when it has a particle.
		if (feedbackH != null) { 
			if (feedbackH.particle != null) {
				feedbackH.Unattach();
				Manager.feedback.stop(ref feedbackH);
			}
		}
		
		if (spriteBase != null) {
			spriteBase.color = NotEletrifiedColor;
			m_owner.OnVisualBaseColorChanged( NotEletrifiedColor );
		}
	}
	
	public override void OnStateChange (BtmBlockBase.eBlockState _previousState, BtmBlockBase.eBlockState _nextState) {
		if (m_bElectrified) {
			// Entering a mouth-attraction state discharges the block.
			if (_nextState == BtmBlockBase.eBlockState.BS_MouthAttracting || _nextState == BtmBlockBase.eBlockState.BS_MouthAttracted) {
				_stopElectrifying();
			}
		}
	}
	
	public override void Save (BtmBlockBase.FrameArchive frame)
	{
		// Only charged or not is stored; Load treats any positive value as charged, but does not
		// re-propagate.
		frame.materialBehaviorHelper = m_bElectrified ? 1f : 0f;
	}
	
	public override void Load (BtmBlockBase.FrameArchive frame)
	{
		bool _bElec = frame.materialBehaviorHelper > 0f ? true : false;
		if (_bElec) {
			_startElectrifying();
		} else {
			_stopElectrifying();
		}
	}
}
