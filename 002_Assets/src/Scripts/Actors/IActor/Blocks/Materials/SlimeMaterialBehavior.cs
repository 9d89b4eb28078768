/*
 * A slime block holds one of three materials, each with a matching element: plain (Neutral), fire,
 * or electric. Fire or laser contact makes plain slime fiery, high voltage makes it electric, and
 * air turns fire slime back to plain. Touching actors receive the fire or voltage reaction. When
 * the block stops after being fired from a cannon (CanonRejecting to Standing), it splashes slime
 * onto its neighbours and is destroyed. The static neighbours it stuck are packed with its screen
 * and cell into one float, which rewind compares to re-stick or unstick them.
 */
using UnityEngine;

public class SlimeMaterialBehavior : MaterialBehavior {
	
	// CONSTANTS
	const int ShiftScreenX = 25;
	/// <summary>
	/// Bit layout: screen x in bits 25-31, screen y in bits 18-24, local row in bits 11-17, local
	/// column in bits 4-10, and one direction flag per neighbour in bits 0-3.
	/// </summary>
	const int ShiftScreenY = 18;
	const int ShiftLocalLi = 11;
	const int ShiftLocalCo = 4;
	const int ShiftDir = 0;
	
	/// <summary>
	/// Each position field holds 0-127, and the direction field holds one bit per neighbour index
	/// 0-3.
	/// </summary>
	const int _7bitsMask = 127;
	const int _4bitsMask = 15;

	const int MaskScreenX = _7bitsMask << ShiftScreenX;
	const int MaskScreenY = _7bitsMask << ShiftScreenY;
	const int MaskLocalLi = _7bitsMask << ShiftLocalLi;
	const int MaskLocalCo = _7bitsMask << ShiftLocalCo;
	const int MaskDir = _4bitsMask << ShiftDir;
	
	// SERIALIZED ATTRIBUTES
	// NON-SERIALIZED ATTRIBUTES
	protected float m_splashRewindMask = 0f;
	
	// INIT
	protected override void Init () { 
		
		// A zero mask means no recorded splash, and Load relies on that to decide whether to stick
		// or unstick.
		m_splashRewindMask = 0f;
		
		// Initialise Element
		if (m_owner.Material == eMaterial.SlimeFire) {
			// The starting element is chosen from the material the block already has, so a
			// pre-placed fire or electric slime reacts at once.
			Element = eElement.Fire;
		}
		else if (m_owner.Material == eMaterial.SlimeElec) {
			Element = eElement.HighVoltageBeam;
		}
		else {
			Element = eElement.Neutral;
		}
	}
	
	public override void OnEnterPool () {
	}
	
	// FUNCTIONS
	public override void OnElementContact (ActorBase _sourceOrNil, eElement _element, int _dirx, int _diry) {
		base.OnElementContact (_sourceOrNil, _element, _dirx, _diry);
		// Contact start, continue and end all run the same transition, so even an end message
		// carrying fire can ignite plain slime.
		_handleContact(_element);
	}
	
	public override void OnElementContactContinue (ActorBase _sourceOrNil, eElement _element, int _dirx, int _diry) {
		base.OnElementContactContinue (_sourceOrNil, _element, _dirx, _diry);
		_handleContact(_element);
	}
	
	public override void OnElementContactEnd (ActorBase _sourceOrNil, eElement _element) {
		base.OnElementContactEnd (_sourceOrNil, _element);
		_handleContact(_element);
	}
	
	private void _handleContact (eElement _element) {
		// Electric slime has no transition here; only a mouth-attraction state change turns it
		// back to plain.
		switch (m_owner.Material) {
		case eMaterial.Slime:
			// Check Fire contact and Change slime type Accordingly
			switch (_element) {
				case eElement.Fire:
				case eElement.LaserBeam:
					m_owner.Material = eMaterial.SlimeFire;
					Element = eElement.Fire;
					break;
				case eElement.HighVoltageBeam:
					m_owner.Material = eMaterial.SlimeElec;
					Element = eElement.HighVoltageBeam;
					break;
			}
			break;
		
		case eMaterial.SlimeFire:
			// Check Air contact and Change slime type Accordingly
			switch (_element) {
				case eElement.Air:
					m_owner.Material = eMaterial.Slime;
					Element = eElement.Neutral;
					break;
					
			}
			break;
		}
	}
	
	public override void OnMoveAcrossGridCell () {
		
	}
	
	public override void OnContact(ActorBase _actor) {
		if (_actor != null) {
			// Plain slime sends no reaction to the actor touching it.
			switch (m_owner.Material) {
			case eMaterial.SlimeElec:
				_actor.OnElementContactReaction(m_owner, eElement.HighVoltageBeam);
				break;
			case eMaterial.SlimeFire:
				_actor.OnElementContactReaction(m_owner, eElement.Fire);
				break;
			}
		}
	}
	
	public override void OnStateChange (BtmBlockBase.eBlockState _previousState, BtmBlockBase.eBlockState _nextState) {
		if (Element == eElement.Fire || Element == eElement.HighVoltageBeam) {
			// Turn to Normal Slime on Attraction (for SlimeElec & Fire)
			if (_nextState == BtmBlockBase.eBlockState.BS_MouthAttracting || _nextState == BtmBlockBase.eBlockState.BS_MouthAttracted ) {
				m_owner.Material = eMaterial.Slime;
				Element = eElement.Neutral;
			}
		}
		// Splashing happens only on the cannon landing; the block is then removed at the end of
		// the frame.
		if (_nextState == BtmBlockBase.eBlockState.BS_Standing && _previousState == BtmBlockBase.eBlockState.BS_CanonRejecting) {
			// Burst Check Around
			_splashAround();
			Manager.feedback.play( FeedbackBank.block.slimeDeath
									, m_owner.getScreen (), m_owner.position + new Vector3 (0, 0, -10)
									, m_owner );
			m_owner.GppDestroyEndFrame();
		}
	}
	
	// INTERN
	protected void _splashAround () {
		int _dirs = 0; // 0000
		_stickSplash(m_owner.GlobalLiID, m_owner.GlobalCoID, ref _dirs, false);
		// Only when at least one static neighbour was stuck is the mask recorded, so a splash
		// touching nothing leaves the mask at zero.
		if (_dirs > 0) {
			// Store local position
			BtmCellID _cellId;
			BtmGridUtil.GlobalCellIDtoLocalCellID(m_owner.Level, m_owner.GlobalCoID, m_owner.GlobalLiID, out _cellId);
			
			BtmLevelScreen _screen = m_owner.Level.GetScreenAtSafe(m_owner.x, m_owner.y);
			// The cell is stored as screen ID plus local cell, so each field fits in 7 bits.
			_packData(_screen.ID.x, _screen.ID.y, _cellId.x, _cellId.y, _dirs, out m_splashRewindMask);
		}
	}
	
	// encodes an int a packable + signifier form into a float so that it can be pushed 
	// through any alter unity archive protocol without destroying the data.
	// Every rewind significant value will then be converted back to to_bytes and it is garanteed that it
	// will make the exact same value as long as those operations are done on the same processor.

	// the goal of this mecanism is to initially define some bitwise shift to gather information about
	// block position & orientation. rather than having to store it all in a classic byte pooling fashing.
	
	void _packData (int screenx, int screeny, int localx, int localy, int dirs, out float _result) {
		// Example: screen (2,1), local column 3, row 5, dirs 0101 gives 67108864 + 262144 + 10240
		// + 48 + 5 = 67381301, handed to reinterpretToFloat for the float helper.
		int _chunck = ( screenx << ShiftScreenX ) | ( screeny << ShiftScreenY ) |
					( localx  << ShiftLocalCo   ) | ( localy  << ShiftLocalLi   ) | dirs;
		_result = MiscUtility.reinterpretToFloat(_chunck);
	}
	
	void _unpackData (out int screenx, out int screeny, out int localx, out int localy, out int dirs, float _input) {
		// Each field is masked before it is shifted back down, so neighbouring fields cannot leak
		// into it.
		int _chunck = MiscUtility.reinterpretToInt(_input);
		
		screenx = ( _chunck & MaskScreenX ) >> ShiftScreenX;
		screeny = ( _chunck & MaskScreenY ) >> ShiftScreenY;
		localx  = ( _chunck & MaskLocalCo ) >> ShiftLocalCo;
		localy  = ( _chunck & MaskLocalLi ) >> ShiftLocalLi;
		dirs	= ( _chunck & MaskDir     ) >> ShiftDir;
	}
	
	/// <summary>
	/// In stick mode, each neighbour not already sticking on the side facing the slime is stuck,
	/// and bit i is recorded only for static ones. In unstick mode, only neighbours whose bit is
	/// set and that are still static are released.
	/// </summary>
	protected void _stickSplash ( int globalLi, int globalCo, ref int stickDirsToReverse, bool _bUnstick ) {
		if (!_bUnstick) {
			stickDirsToReverse = 0;
		}
		
		BtmBlockBase _block;
		float _x, _y;
		BtmGridUtil.SnapToGrid( globalLi, globalCo, out _x, out _y ); // Check for offset case !
		
		BtmLevel _level = BtmMain.Instance.Level; 
		for (int i = 0; i < 4; ++i)
		{
			// Here the row offset comes from Neighbour column 1 and the column offset from column
			// 0; the bit index i is the same index used by IsStickingInDir's opposite.
			_block = (BtmBlockBase)_level.GetActorAt( BtmLayer.eBtmLayerType.BLT_Physics 
													, globalLi + ActorBase.Neighbour[i,1], globalCo + ActorBase.Neighbour[i,0]);
			if (_block != null) {
				if (_bUnstick)  {
					if ((stickDirsToReverse & (1 << i)) > 0 && _block.IsConsideredAsStatic()) {
						_block.StickSplashFrom(_x, _y, false);
					}
				} 
				else if (!_block.IsStickingInDir( ActorBase.OppositeDirId (i) )) {
					_block.StickSplashFrom(_x, _y, true);
					if (_block.IsConsideredAsStatic()) {
						// i is 0-3, so the mask is simply 1 << i.
						stickDirsToReverse = stickDirsToReverse | (1 << (i & 31));
					}
				}
			}
		}
	}
	
	public override void Save (BtmBlockBase.FrameArchive frame) {
		frame.materialBehaviorHelper = m_splashRewindMask;
	}
	
	public override void Load (BtmBlockBase.FrameArchive frame) {
		// Masks are compared as ints so that equal bit patterns count as equal.
		int current = MiscUtility.reinterpretToInt(m_splashRewindMask);
		int wanted = MiscUtility.reinterpretToInt(frame.materialBehaviorHelper);
		if (current != wanted) {
			// Rewinding to a frame with no splash unpacks the current mask to find which
			// neighbours to release.
			if (wanted == 0 && current > 0) {
				int screeny, screenx, localy, localx, dirs;
				_unpackData(out screenx, out screeny, out localx, out localy, out dirs, m_splashRewindMask);
				BtmLevelScreen _screen = BtmMain.Instance.Level.GetScreenAt(screeny, screenx);
				BtmGridUtil.LocalCellIDtoGlobalCellID(_screen, localy, localx, out localy, out localx);
				_stickSplash(localy, localx, ref dirs, true);
			} else if (wanted > 0 && current == 0) {				
				int screeny, screenx, localy, localx, dirs;
				_unpackData(out screenx, out screeny, out localx, out localy, out dirs, frame.materialBehaviorHelper);
				BtmLevelScreen _screen = BtmMain.Instance.Level.GetScreenAt(screeny, screenx);
				localx += _screen.OffsetCo;
				localy += _screen.OffsetLi;
				_stickSplash(localy, localx, ref dirs, false);
			}
			// The target mask is always adopted, even when neither transition applied.
			m_splashRewindMask = frame.materialBehaviorHelper;
		}
	}
}
