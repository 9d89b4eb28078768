/*
 * A wood block ignites on fire, laser, or TNT contact; TNT destroys it instead when it can be
 * destroyed by TNT. While burning, elapsed time drives the fire decorator's cursor, and after
 * BurnDuration the block is destroyed and sends fire contact-end to its neighbours. Fire from a
 * same-ID block is ignored on contact and ignites only on contact-end, so wood burns out block by
 * block. Rewind stores the elapsed burn time and re-ignites when it is positive.
 */
using UnityEngine;

public class WoodMaterialBehavior : MaterialBehavior {
	
	// CONSTANTS
	private const float BurnDuration = 1500f / 1000f;
	
	// SERIALIZED ATTRIBUTES
	// NON-SERIALIZED ATTRIBUTES
	protected bool m_bFire = false;
	protected float m_fireDurationElapsed = 0f;
	private bool m_propagateOnNextUpdate = false;
	
	protected FireDecorator m_fireDecorator = null;
	
	private BtmBlockBase m_blockOwner = null;
	
	// INIT
	protected override void Init () {
		m_bFire = false;
		m_fireDurationElapsed = 0f;
		m_propagateOnNextUpdate = false;
		m_blockOwner = (BtmBlockBase)m_owner;
	}
	
	public override void OnEnterPool () {
		_stopFire();
	}
	
	// FUNCTIONS
	public override void OnElementContact (ActorBase _sourceOrNil, eElement _element, int _dirx, int _diry) {
		if (!m_bFire) {
			if (_element == eElement.Fire) {
				// Same-ID fire sources are skipped here and ignite this block through
				// OnElementContactEnd when they burn out.
				if (_sourceOrNil == null || _sourceOrNil.ID != m_owner.ID) {
					_startFire();
				}
			} 
			else if (_element == eElement.LaserBeam) {
				_startFire();
			}
			else if (_element == eElement.TNTBlow) {
				if (m_owner.CanBeDestroyedByTNT) {
					m_owner.GppDestroy();
				}
				else {
					_startFire();
				}
			}
		}
		base.OnElementContact (_sourceOrNil, _element, _dirx, _diry);
	}
	
	public override void OnElementContactEnd (ActorBase _sourceOrNil, eElement _element) {
		// End messages sent while undoing to the last keyframe must not ignite anything.
		if (BtmRewind.instance.isUndoingUntilLastKeyframe) {
			return;
		}
		if (!m_bFire) { 
			if (_element == eElement.Fire && _sourceOrNil != null && _sourceOrNil.ID == m_owner.ID) {
				_startFire();
			}
		}
	}
	
	public override bool IsPlayerCollectable () {
		// Burning wood cannot be collected by the player.
		return !m_bFire;
	}
	
	// MONOBEHAVIOUR
	public override void Update () {
		if (m_bFire) {
			m_fireDurationElapsed += BtmTime.frozenDeltaTime;
			// Example: 0.75 s elapsed of 1.5 s sets the cursor to 0.5, and the clamp stops it at 1
			// after burnout.
			m_fireDecorator.UpdateCursor(Mathf.Clamp(m_fireDurationElapsed / BurnDuration, 0f, 1f));
			// Set only by Load, so neighbours of a restored fire receive a fresh fire contact
			// once.
			if (m_propagateOnNextUpdate) {
				m_propagateOnNextUpdate = false;
				_propagate(false, true, false);
			}
			if (m_fireDurationElapsed > BurnDuration) {
				Manager.feedback.play( FeedbackBank.block.fireWoodEnd
										, m_owner.getScreen (), m_owner.position + new Vector3 (0, 0, -10)
										, m_owner );
				// Destroy first, then send the end messages; these ignite adjacent same-ID wood
				// and close the fire contact for other neighbours.
				m_owner.GppDestroy();
				_propagate(false, false, true);
				m_owner.PropagateContactEndMessage(0, 0);
			}
		}
	}
	
	// INTERN
	protected void _propagate (bool _bForced, bool _bStart, bool _bEnd) {
		// _bForced lets a non-burning block send the messages; none of the calls here pass true.
		if (!m_bFire && !_bForced) {
			return;
		}
		
		if (m_owner.Level == null) {
			return;
		}
			
		int li = m_owner.GlobalCellIDy;
		int co = m_owner.GlobalCellIDx;
		for (int k = 0; k < 4; k++) 
		{
			int di = ActorBase.Neighbour[k, 0];
			int dj = ActorBase.Neighbour[k, 1];
			ActorBase _actor = m_owner.Level.GetActorAt(m_owner.LayerID, li + di, co + dj);
			if (_actor) {
				if (_bStart) {
					_actor.OnElementContact(m_owner, eElement.Fire, dj, di);
				}
				if (_bEnd) {
					_actor.OnElementContactEnd(m_owner, eElement.Fire);
				}
			}
		}
	}
	
	protected void _startFire () {
		// Blocks in attraction, cannon or attraction-shield states do not ignite.
		if (BtmBlockBase.IsAttractingState(m_blockOwner.State) 
			|| BtmBlockBase.IsCanonState(m_blockOwner.State)
			|| BtmBlockBase.IsAttractionShieldState(m_blockOwner.State)) {
			return;
		}
		
		if (m_owner.Level == null) {
			return;
		}
		
		m_bFire = true;
		// The decorator comes from palette slot 0 and is instantiated once; later ignitions only
		// reparent and show it.
		if (m_fireDecorator == null && m_owner.Level != null) {
			GameObject _decorationPrefab = m_owner.Level.Main.GameplayTable.m_decorationPalette.GetItem(0);
			if (_decorationPrefab != null) {
				m_fireDecorator = (Object.Instantiate(_decorationPrefab, Vector3.zero, Quaternion.identity) as GameObject).GetComponent<FireDecorator>();
				m_fireDecorator.Visible = false;
			}
		}
		
		if (m_fireDecorator != null) {
			// The decorator attaches under the visual base when there is one, otherwise under the
			// owner itself.
			m_fireDecorator.Tr.parent = m_owner.VisualBase != null ? m_owner.VisualBase.transform : m_owner.transform;
			Vector3 _pos = Vector3.zero;
			_pos.z = -0.0001f; // Hard Coded Z Offset
			m_fireDecorator.Tr.localPosition = _pos;
			m_fireDecorator.Tr.localScale = Vector3.one;
			m_fireDecorator.Visible = true;
			m_fireDecorator.UpdateCursor(0f);
			m_fireDecorator.transform.setLayerRecursively( m_owner.gameObject.layer );
		}
		
		Manager.feedback.play(Manager.feedback.blockFeedbackBank.fireWoodStart, m_owner.getScreen(), m_owner.position, m_owner);
	}
	
	protected void _stopFire () {
		m_bFire = false;
		
		if (m_fireDecorator != null) {
			// On stop, the decorator is parked hidden under the pool transform to be reused, not
			// destroyed.
			m_fireDecorator.Tr.parent = ActorBase.MaterialBehaviorPoolFactory.PoolTR;
			m_fireDecorator.Tr.localScale = Vector3.one;
			m_fireDecorator.Visible = false;
		}
	}
	
	public override void Save (BtmBlockBase.FrameArchive frame) {
		frame.materialBehaviorHelper = m_fireDurationElapsed;
	}
	
	public override void Load (BtmBlockBase.FrameArchive frame) {
		m_fireDurationElapsed = frame.materialBehaviorHelper;
		// Any positive time re-ignites, and the cursor is reset to the restored progress after
		// _startFire set it to 0.
		if (m_fireDurationElapsed > 0) {
			_startFire();
			m_propagateOnNextUpdate = true;
			m_fireDecorator.UpdateCursor(Mathf.Clamp(m_fireDurationElapsed / BurnDuration, 0f, 1f));
		} else {
			_stopFire();
			m_propagateOnNextUpdate = false;
		}
	}
}
