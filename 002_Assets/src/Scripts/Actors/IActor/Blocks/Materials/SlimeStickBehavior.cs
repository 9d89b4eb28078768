/*
 * StickBehavior records, for its owning block, which of four sides carry slime. It creates a
 * SlimeStick decoration under the block's visual base the first time a side is set. SetStick
 * updates the flag, the decoration's visibility and the owner's custom stick offset. Always-static
 * void-ground blocks also get z corrections from _checkSpecialOffsetCases. CanStick tells whether
 * a neighbouring block lies on a stuck side.
 */
using UnityEngine;

public class StickBehavior {
	
	//CONSTANTS
	// SERIALIZED ATTRIBUTES
	// NON-SERIALIZED ATTRIBUTES
	protected BtmBlockBase m_owner;
	protected SlimeStick m_visuals;
	/// <summary>
	/// Indices follow GetSticks: 0 north, 1 south, 2 west, 3 east.
	/// </summary>
	protected bool[] m_stickDirs = new bool[4];
	
	public StickBehavior(ActorBase _owner) {
		System.Array.Clear(m_stickDirs, 0, 4);
		m_owner = (BtmBlockBase)_owner;
	}
		
	/// <summary>
	/// Re-runs SetStick for every stuck side, which reapplies visibility and offsets.
	/// </summary>
	public void UpdateCustomOffset() {
		if (m_visuals != null) {
			for (int i = 0; i < 4; ++i) {
				if (m_stickDirs[i]) {
					SetStick(i, true);
				}
			}
		}
	}
	
	public void UpdateStickCropAndCustomOffset() {
		if (m_visuals != null) {
			m_visuals.UpdateStickCropAndCustomOffset(m_owner);
			for (int i = 0; i < 4; ++i) {
				if (m_stickDirs[i]) {
					_checkSpecialOffsetCases(i);
				}
			}
		}
	}
	
	public void SetStick (int _dir, bool _bValue) {
		// The decoration is only created when a side is set true; if the palette slot is empty,
		// flags are still kept but nothing is shown.
		if (_bValue && m_visuals == null) {
			GameObject _decorationPrefab = BtmMain.Instance.GameplayTable.m_decorationPalette.GetItem((int)eDecorationSlot.SlimeStickPlayground);
			if (_decorationPrefab != null) {
				GameObject _decorationObject = Object.Instantiate(_decorationPrefab) as GameObject;
				m_visuals = _decorationObject.GetComponent<SlimeStick>();
				m_visuals.transform.parent = m_owner.VisualBase.transform;
				m_visuals.transform.localPosition = Vector3.zero;
				m_visuals.transform.localScale = Vector3.one;
				m_visuals.HideAll();
			}
		}
		
		if (m_stickDirs[_dir] != _bValue) {
			m_stickDirs[_dir] = _bValue;
		}
		
		if (m_visuals != null) {
			m_visuals.SetVisible(_dir, _bValue, m_owner);
			// While the level is loading, the z correction is skipped;
			// UpdateStickCropAndCustomOffset runs it for every stuck side.
			if (m_owner.Level != null && !m_owner.Level.Loading) {
				_checkSpecialOffsetCases(_dir);
			}
			m_owner.SetCustomStickOffset(m_visuals, _dir);
		}
	}
	
	protected void _checkSpecialOffsetCases (int _dir) {
		// Corrections apply only to always-static void-ground blocks with a same-ID neighbour.
		// Example: neighbour z 1 and block z 3 give +2 on side 0 and -2 on side 2.
		if ( m_owner.AlwaysStatic && m_owner.IsConsideredAsVoidGround() ) { 
			if (_dir==0) { 
				ActorBase _actor =  m_owner.Level.GetActorAt(m_owner.LayerID, m_owner.GlobalLiID, m_owner.GlobalCoID - 1);
				if (_actor!=null && _actor.ID == m_owner.ID) {
					ActorBase _topactor =  m_owner.Level.GetActorAt(m_owner.LayerID, m_owner.GlobalLiID+1, m_owner.GlobalCoID - 1);
					// When the next-row block at that column is also the same kind, side 0 gets no
					// correction.
					if ( _topactor!=null && _topactor.ID==m_owner.ID) {
						// _topactor is up to stick gently make it's way first ..
					} else { 
						// NOT CENTERED AN OFFSET TO SOUTH VISUAL HERE
						float _actorZ 		= _actor.VisualBase.localPositionZ();
						float _blockZ		= m_owner.VisualBase.localPositionZ ();
						if ( _actorZ < _blockZ ) {
							m_visuals.SetCustomOffset(_dir, _blockZ - _actorZ);
						}
					}
				}
			} else if ( _dir==2 ) {
				ActorBase _actor =  m_owner.Level.GetActorAt(m_owner.LayerID, m_owner.GlobalLiID-1, m_owner.GlobalCoID);
				if (_actor!=null && _actor.ID == m_owner.ID) {
					float _actorZ 		= _actor.VisualBase.localPositionZ();
					float _blockZ		= m_owner.VisualBase.localPositionZ ();
					if ( _actorZ < _blockZ ) {
						m_visuals.SetCustomOffset(_dir, _actorZ - _blockZ);
					}
				}
			}
		}
	} 
	
	public bool HasAnyStick () {
		for (int i = 0; i < m_stickDirs.Length; ++i) {
			if (m_stickDirs[i]) {
				return true;		
			}
		}
		return false;
	}
	
	public void GetSticks (Bool4 _stick) {
		_stick.north = m_stickDirs[0];
		_stick.south = m_stickDirs[1];
		_stick.east = m_stickDirs[3];
		// Index 2 maps to west and 3 to east, matching m_stickDirs.
		_stick.west = m_stickDirs[2];
	}
	
	public bool IsStickingInDir (int _dir) {
		return m_stickDirs[_dir];
	}
	
	public bool CanStick (BtmBlockBase _other) {
		// Sticking is refused when the other block cannot hold things or either block is being
		// fired from a cannon. Otherwise the answer is the flag for the side the other block lies
		// on.
		if (!_other.CanStickThings) { // custom ref to dontstick
			return false;
		}
		if (_other.CanonRejecting || m_owner.CanonRejecting) {
			return false;
		}
		
		int _dirx = _other.GlobalCoID - m_owner.GlobalCoID;
		int _diry = _other.GlobalLiID - m_owner.GlobalLiID;
		int _dir = ActorBase.DirIdFromDirxDiry(_dirx, _diry);
		return m_stickDirs[_dir];
	}
}
