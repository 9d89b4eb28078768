using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Blocks that fly while at least one source of their react element is touching them, or touching
/// another magnet block in their group.
/// </summary>
public abstract class MagnetCommonMaterialBehavior : MaterialBehavior 
{
	// CONSTANTS
	// SERIALIZED ATTRIBUTES
	// NON-SERIALIZED ATTRIBUTES
	protected List<ActorBase> m_magnetSources;
	protected BtmBlockBase m_blockOwner = null;
	protected eElement m_reactElement = eElement.None;
	
	// ABSTRACT
	protected abstract eElement GetFlyReactElement();
	
	// INIT
	protected override void Init () {
		m_blockOwner = m_owner as BtmBlockBase;
		m_reactElement = GetFlyReactElement();
	}
	
	public int MagnetSourceCount {
		get {
			return m_magnetSources == null ? 0 : m_magnetSources.Count;
		}
	}
	
	// FUNCTIONS
	public override void OnElementContact (ActorBase _sourceOrNil, eElement _element, int _dirx, int _diry) {
		base.OnElementContact(_sourceOrNil, _element, _dirx, _diry);
		
		if (_element == m_reactElement) {
			// The list is created on the first matching contact, so a null list means no contact
			// ever arrived and flying is never cancelled here.
			if (m_magnetSources == null) {
				m_magnetSources = new List<ActorBase>();
			}
			// No duplicates, so a single contact end removes the source. A null source is stored
			// like any other.
			if (!m_magnetSources.Contains(_sourceOrNil)) {
				m_magnetSources.Add(_sourceOrNil);
			}
		}
	}
	
	public override void OnElementContactEnd (ActorBase _sourceOrNil, eElement _element) {
		// While undoing back to the last keyframe, contact ends are ignored, so the source list is
		// kept as it was.
		if (BtmRewind.instance.isUndoingUntilLastKeyframe) {
			return;
		}
		if (_element == m_reactElement) {
			if (m_magnetSources != null) {
				m_magnetSources.Remove(_sourceOrNil);
			}
		}
	}
	
	public override void OnMoveAcrossGridCell () {
		_checkMagnetFlying();
	}
	
	// MONOBEHAVIOUR
	public override void Update () { 
		if ( m_blockOwner!=null && m_blockOwner.State == BtmBlockBase.eBlockState.BS_MagnetStanding ) {
			_checkMagnetFlying ();
		}
	}
	
	// INTERN
	private void _checkMagnetFlying () { 
		// Stop Magnet flying only IF, for the whole Group, there is no blocks with active _reactElement MagnetBeam
		// that pushes us.
		// Tricky case : a magnet block whose group is under a metal block with electrified behaviour
		// need to track that we are relying on an electrified block
		if (m_magnetSources != null && m_magnetSources.Count==0 && m_blockOwner!=null && m_blockOwner.Magnet) {
			// One group member that still has a source keeps the whole group flying.
			if ( m_blockOwner.Group != null ) { 
				for (int i = 0; i < m_blockOwner.Group.Count; i++) {
					BtmBlockBase _gresident = m_blockOwner.Group.GetBlock (i);
					if ( _gresident!=m_blockOwner && _gresident.MaterialBehavior!=null 
						&& _gresident.MaterialBehavior is MagnetCommonMaterialBehavior
						&& ((MagnetCommonMaterialBehavior)_gresident.MaterialBehavior).MagnetSourceCount!=0 ) { 
						return;
					}
				}
			}
			m_blockOwner.GoToState ( BtmBlockBase.eBlockState.BS_Standing );
		}
	}
}
