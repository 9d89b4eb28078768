/*
 * Records and restores level state for rewind undo and retry. On level load it builds one Archive
 * per archivable actor on each screen's physics and player layers, plus the inventory, player and
 * camera, each sized for maxRecordDuration seconds. TacUpdate captures each target's state on
 * every unpaused call and takes a retry snapshot once. MarkLastFrameAsKeyFrame sets a flag that
 * TacLateUpdate turns into a keyframe by appending each archive's last capture.
 * undoUntilLastKeyframe fades the camera, then a later TacUpdate pauses, restores the newest
 * keyframe, unpauses and steps back one keyframe. preload and postload bracket every restore,
 * notifying listeners and registering restored actors again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;



using Type = System.Type;
using VoidFunc = System.Action;
using BindingFlags = System.Reflection.BindingFlags;
using TargetException = System.Reflection.TargetException;



public class BtmRewind : MonoBehaviour {
	public static bool SaveOnlyKeyFrame = true;

	private const float kFadeInDuration = 0.05f;
	private const float kFadeOutDuration = 0.35f;

	public int maxRecordDuration = 30;
	public int recordFrequency = 2;
	public int gameFramerate = 60;
	public float maxRewindSpeed = 1.0f; // helps undo a lot of frames
	public float rewindAcceleration = 1.0f;

	public static System.Action onRewindLoadBegin;
	public static System.Action onRewindLoadEnd;

	private List<Archive> archives;
	/// <summary>
	/// Frames stored per actor by PinFrame; replaced with an empty dictionary on each level load
	/// and unload.
	/// </summary>
	private Dictionary<ActorBase, object> pinnedFrames;

	private int maxRecordFrameCount;
	private int gameFrameCount;
	private int recordedFrameCount;
	private bool hasRetryFrame;

	private int currentFrame;
	/// <summary>
	/// -1 means no keyframe has been stored.
	/// </summary>
	private int currentKeyFrame = -1;
	private bool paused;
	
	public bool Paused {
		get { return paused; }
	}

	#region Debug

	private int sizeOfFrame;
	public bool debugSizeof;
	public bool debugSwitches;
	public bool debugClearLog;
	public bool debugDisabled;
	public int debugRecordedFrameCount {
		get { return recordedFrameCount; }
	}

	#endregion

	//===============================================================================
	// Methods
	//-------------------------------------------------------------------------------
	private void clearArchives() {
		// Replaces the lists instead of clearing them, so the old archives and their snapshots are
		// dropped.
		this.gameFrameCount = 0;
		this.recordedFrameCount = 0;
		this.currentFrame = 0;
		this.currentKeyFrame = -1;
		this.hasRetryFrame = false;
		this.archives = new List<Archive>();
		this.pinnedFrames = new Dictionary<ActorBase, object>();
	}

	private void initArchives() {
		// calculate max record frame count
		int archivesPerSecond = Mathf.CeilToInt((float) gameFramerate / recordFrequency);
		this.maxRecordFrameCount = maxRecordDuration * archivesPerSecond;

		if(debugClearLog) BtmUtil.ClearLog();
		this.clearArchives();

		BtmLevel level = BtmMain.Instance.Level;

		// create archives for each occupied block
		for(int y = 0; y < 100; y++) {
			for(int x = 0; x < 100; x++) {
				BtmLevelScreen screen = level.GetScreenAt(x, y);
				if(screen != null) {
					this.addArchive(level, screen);
				}
			}
		}

		// insert player archive
		IArchivable player = BtmMain.Instance.MainPlayer;
		// Compared by reference, so a player already archived from a screen layer is not added
		// twice.
		if(!this.archives.Exists(a => a.target == player)) {
			Archive playerArchive = new Archive(this.maxRecordFrameCount);
			playerArchive.target = player;
			this.archives.Insert(0, playerArchive);
		}

		// insert inventory
		Archive stackArchive = new Archive(this.maxRecordFrameCount);
		stackArchive.target = BtmAlimentaryStack.instance;
		// Inserted at 0 after the player, so the order is inventory, player, screen actors, then
		// the camera appended last.
		this.archives.Insert(0, stackArchive);

		// insert camera archive
		Archive cameraArchive = new Archive(this.maxRecordFrameCount);
		cameraArchive.target = BtmMain.Instance.MainCamera;
		this.archives.Add(cameraArchive);

		// debug count archives size
		this.sizeOfFrame = 0;
		int archiveSavedCount = 0;

		Dictionary<Type, int> debugSizeofs = new Dictionary<Type, int>();

		foreach(Archive archive in this.archives) {
			this.sizeOfFrame += archive.target.sizeOf;
			if(archive.target.sizeOf > 0) archiveSavedCount++;
			debugSizeofs[archive.target.archiveType] = archive.target.sizeOf;
		}

		if(debugSizeof) {
			DebugExt.Log("sizeOfFrame : {0} ({1}/{2} archives)", sizeOfFrame, archiveSavedCount, archives.Count);
			foreach(var sizeOf in debugSizeofs) {
				if(sizeOf.Value != 0) {
					DebugExt.Log("sizeof({0}) : {1}", sizeOf.Key, sizeOf.Value);
				}
			}
		}

		// Starts the per-level rewind count that achievement checks read.
		level.rewindUseCount = 0;
	}

	private void addArchive(BtmLevel _level, BtmLevelScreen _screen) {
		for(int x = _level.ScreenVoidWidth; x < _level.ScreenVoidWidth + _level.PlayableScreenW; x++) {
			for(int y = _level.ScreenVoidHeight; y < _level.ScreenVoidHeight + _level.PlayableScreenH; y++) {
				// Walks only the playable area inside the void border; note GetActorAt takes y
				// before x.
				this.addArchive(_screen.GetActorAt(BtmLayer.eBtmLayerType.BLT_Physics, y, x, null));
				this.addArchive(_screen.GetActorAt(BtmLayer.eBtmLayerType.BLT_Player, y, x, null));
			}
		}
	}

	public void PinFrame(ActorBase _actor, object _frame) {
		this.pinnedFrames[_actor] = _frame;
	}
	public object GetPinnedFrame(ActorBase _actor) {
		object result;
		this.pinnedFrames.TryGetValue(_actor, out result);
		return result;
	}

	public void ManuallyAddArchive(ActorBase _actor) { this.addArchive(_actor); }
	private void addArchive(ActorBase _actor) {
		// Unity's bool conversion also skips destroyed actors.
		if(!_actor) return;

		IArchivable archivable = _actor as IArchivable;
		if(archivable == null) return;

		// Archivable actors that opt out get no archive.
		if(!archivable.useArchive) return;

		Archive archive = new Archive(this.maxRecordFrameCount);
		archive.target = archivable;
		this.archives.Add(archive);
	}

	private void saveKeyFrame() {
		for(int i = 0; i < this.archives.Count; i++) {
			Archive a = this.archives[i];
			a.saveKeyFrame();
		}
	}

	private void loadKeyFrame(int _keyframe) {
		this.currentKeyFrame = _keyframe;

		// Every archive restores the same keyframe index, so all lists must have received the same
		// number of keyframes.
		preload();
		for(int i = 0; i < this.archives.Count; i++) {
			Archive a = this.archives[i];
			a.loadKeyFrame(_keyframe);
		}
		postload();
	}
	
	private void saveFrame() {
		for(int i = 0; i < this.archives.Count; i++) {
			Archive a = this.archives[i];
			a.save();
		}
	}

	private void loadFrame(int _frame) {
		this.currentFrame = _frame;

		preload();
		for(int i = 0; i < this.archives.Count; i++) {
			Archive a = this.archives[i];
			a.load(_frame);
		}
		postload();
	}

	private void saveRetry() {
		for(int i = 0; i < this.archives.Count; i++) {
			Archive a = this.archives[i];
			a.saveRetry();
		}
	}

	private void loadRetry() {
		// Resets the frame counters but not currentKeyFrame or hasRetryFrame, so keyframes remain
		// and the first retry snapshot is kept.
		this.gameFrameCount = 0;
		this.recordedFrameCount = 0;
		this.currentFrame = 0;

		preload();
		for(int i = 0; i < this.archives.Count; i++) {
			Archive a = this.archives[i];
			a.loadRetry();
		}
		postload();
	}

	private void preload() {
		// Listeners hear the begin event before any target's PreLoad runs.
		if(onRewindLoadBegin != null) {
			onRewindLoadBegin();
		}
		for(int i = 0; i < this.archives.Count; i++) {
			Archive a = this.archives[i];
			a.target.PreLoad();
		}
	}

	private void postload() {
		foreach(Archive archive in this.archives) {
			ActorBase a = archive.target as ActorBase;
			// Skips targets that are not actors and actors held in the inventory; blocks register
			// only when ShouldRegister is true, while other actors always register.
			if(!a || a.isInInventory) continue;

			BtmBlockBase block = a as BtmBlockBase;
			if(block) {
				if(block.ShouldRegister) {
					block.Register();
				}
			} else {
				a.Register();
			}
		}
		if(onRewindLoadEnd != null) {
			onRewindLoadEnd();
		}
	}

	private void pause() {
		this.pauseTime();
		this.pauseArchives();

		BtmLevel level = BtmMain.Instance.Level;
		// Every rewind pause counts toward the level's rewindUseCount.
		level.rewindUseCount++;
	}

	private void pauseTime() {
		this.paused = true;
		// timeScale is global, so all scaled-time systems stop, not just archived targets.
		Time.timeScale = 0f;
	}

	private void pauseArchives() {
		foreach(Archive archive in this.archives) {
			archive.target.Pause();
		}
	}

	private void unpause() {
		this.unpauseTime();
		this.unpauseArchives();
		this.truncateArchives();
	}

	private void unpauseTime() {
		this.paused = false;
		Time.timeScale = 1f;
	}

	private void unpauseArchives() {
		foreach(Archive archive in this.archives) {
			archive.target.Unpause();
		}
	}
	
	private void truncateArchives() {
		// With no keyframe nothing is cut; otherwise each list is truncated at the current
		// keyframe index.
		if(this.currentKeyFrame > -1) {
			for(int i = 0; i < this.archives.Count; i++) {
				Archive a = this.archives[i];
				a.truncate(currentKeyFrame);
			}
		}
	}

	public void retry() {
		this.loadRetry();

		// Works whether or not rewind is paused; the keyframe lists are truncated in both cases.
		if(this.paused) {
			this.unpauseTime();
			this.unpauseArchives();
		}

		this.truncateArchives();
	}

	//===============================================================================
	// MonoBehaviour
	//-------------------------------------------------------------------------------
	public static BtmRewind instance;
	private void Awake() {
		instance = this;
		// Stays disabled until a playable level loads.
		this.enabled = false; // start disabled until level is loaded
		BtmMain.onLevelLoaded += this.onLevelLoaded;
		BtmMain.onLevelUnloaded += this.onLevelUnloaded;
	}

	private void onLevelLoaded() {
		// Edit-mode levels get no archives, and the component stays disabled.
		if(BtmMain.Instance.Level.IsInEditMode()) return;
		// Resets timeScale in case a previous level left rewind paused.
		this.unpauseTime();
		this.initArchives();
		this.enabled = true;
	}

	private void onLevelUnloaded() {
		this.clearArchives();
		this.enabled = false;
	}

	private bool canStepBack {
		get { return this.currentFrame > 0; }
	}

	private bool canStepForward {
		get { return this.currentFrame < this.recordedFrameCount - 1; }
	}

	public void TacUpdate() {
		if(debugDisabled) return;
		if(this.paused) return; // don't record frames while paused

		// While an undo is pending, this call performs it and records nothing else this frame.
		if(this.updateUndoUntilLastKeyframe()) return;

		// The retry snapshot comes from the first recorded frame after a load, and loadRetry does
		// not clear the flag.
		if(!this.hasRetryFrame) {
			this.saveRetry();
			this.hasRetryFrame = true;
		}

		this.gameFrameCount++;
		this.saveFrame();
		// At the cap the counters stop, but each target's pending capture is still refreshed; with
		// 900, currentFrame stays at 899.
		if(this.recordedFrameCount < this.maxRecordFrameCount) {
			this.currentFrame = this.recordedFrameCount;
			this.recordedFrameCount++;
		}
	}

	public bool hasKeyframe {
		get { return currentKeyFrame != -1; }
	}

	private bool markThisFrameAsKeyFrame = false;

	public void MarkLastFrameAsKeyFrame() {
		// Undo in progress rejects new keyframes.
		if(isUndoingUntilLastKeyframe) {
			Debug.LogWarning("[REWIND] cannot mark the frame as a keyframe while undoing");
			return; // we don't allo to mark keyframes while undoing
		}

		// kinetic realtime, 
		// DO NOT mark keyframe at keyframe end, 
		// DO NOT mark keyframe while all player are GameObject Inactive, 
		if(BtmMain.Instance.Level.BlockManager.PipeMoveHandlingOccuring) {
			return;
		}

		if(BtmMain.Instance.PlayerManager.AnyPlayerInRewindIncompatibleState())
		{
			return;
		}

		// Consumed in TacLateUpdate, so the keyframe uses this frame's latest captures.
		markThisFrameAsKeyFrame = true;
	}

	public bool isUndoingUntilLastKeyframe { get; private set; }
	private bool undoUntilLastKeyframeRequested = false;
	private float rewindSpeed;

	public void TacLateUpdate() {
		if(this.markThisFrameAsKeyFrame) {
			// At the cap the index wraps: -1 plus the increment gives 0, so a keyframe at 900
			// becomes keyframe 0.
			if(this.currentKeyFrame >= this.maxRecordFrameCount) {
				Debug.Log("[REWIND] Cannot save anymore frame restarting!");
				this.currentKeyFrame = -1;
			}
			this.currentKeyFrame++;
			// Appends each archive's pending capture from the latest saveFrame call.
			saveKeyFrame();
			this.markThisFrameAsKeyFrame = false;
		}
	}

	public void undoUntilLastKeyframe() {
		if(isUndoingUntilLastKeyframe) {
			Debug.LogWarning("[REWIND] cannot undo, already undoing --> undo spamming?");
			return; // avoid spamming undo key
		}

		// after loading a save and executing something, 
		// press key "point reinitialed as keyframe"
		if(this.currentKeyFrame < 0) return;


		// condition to undo until last keyframe requested
		if(BtmMain.Instance.CanUndoUntilLastKeyFrame() == false)
			return;

		// The fade coroutine and the undo coroutine both wait kFadeInDuration, so the restore
		// happens at the peak of the fade.
		StartCoroutine(undoUntilLastKeyframeCoroutine());
		StartCoroutine(undoUntilLastKeyframeFeedbackCoroutine());
	}

	private IEnumerator undoUntilLastKeyframeFeedbackCoroutine() {
		BtmMain.Instance.MainCamera.FadeIn(kFadeInDuration, null, BtmGameplayTable.Current.RewindFadeColor);
		Manager.feedback.play(FeedbackBank.gui.guiRewind, null, Vector3.zero, null);
		yield return new WaitForSeconds(kFadeInDuration);
		BtmMain.Instance.MainCamera.FadeOut(kFadeOutDuration, null, BtmGameplayTable.Current.RewindFadeColor);
	}

	private IEnumerator undoUntilLastKeyframeCoroutine() {
		// Set at once, so repeated undo calls and new keyframes are rejected during the fade.
		isUndoingUntilLastKeyframe = true;
		yield return new WaitForSeconds(kFadeInDuration);
		undoUntilLastKeyframeRequested = true;
	}

	private bool updateUndoUntilLastKeyframe() {
		// whenever undoUnlilLastKeyframe is requested, 
		// we need to wait for all end of frame functions to be called
		// we do so by delaying a coroutine... but we need to wait a frame to allow the coroutine to do its thing
		// but we need to exit this function to allow the frame to end so we can then do our magic function
		// wait a frame
		if(undoUntilLastKeyframeRequested == false) return false;

		// Flags are cleared before the restore, so an exception cannot leave an undo pending.
		undoUntilLastKeyframeRequested = false;
		isUndoingUntilLastKeyframe = false;
		
		try {
			if(!this.paused) {
				this.pause();
			}

			// Each undo steps back one keyframe: with keyframes 0 to 3 stored, the first undo
			// loads 3 and leaves 2, and the next loads 2.
			loadKeyFrame(currentKeyFrame);

			// pause has always run by this point, so the level resumes and the lists are cut at
			// the loaded keyframe before the index drops.
			if(this.paused) {
				this.unpause();
			}
			// save current keyframe count
			this.currentKeyFrame--;
		} catch(System.Exception e) {
			Debug.LogError("[REWIND] Error while undoing until last keyframe");
			Debug.LogException(e, this);
		}

		// Returns true even after an error, so no frame is recorded on the undo frame.
		return true;
	}

	private int accelerateAndGetFrameDelta() {
		// Speed grows by rewindAcceleration / 60 per call, is capped at maxRewindSpeed, and the
		// delta is its ceiling but at least 1; with the defaults the first call gives 1/60 and a
		// delta of 1.
		this.rewindSpeed += this.rewindAcceleration * (1f / 60f);
		this.rewindSpeed = Mathf.Min(this.rewindSpeed, this.maxRewindSpeed);
		int result = Mathf.CeilToInt(this.rewindSpeed);
		return Mathf.Max(1, result);
	}
}
