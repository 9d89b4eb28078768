/*
 * Plays one-shot and looping feedback (sound, particles, custom effects, camera shots) and ties
 * each looping instance to a level screen, so that it runs fully only while that screen is
 * visible. Loops are kept in per-screen lists in screenLoopsMap, or in noScreenLoop when no screen
 * is given. Screen-change callbacks from BtmLevel resume the loops of the incoming screen, then
 * pause or hand over the loops of the outgoing one. Loops attached to a transform are checked
 * every LateUpdate and moved to another screen's list when the transform crosses into it.
 * Manager.feedback is only assigned in OnEnable, so the nested LoopInstance calls that go through
 * it need this component enabled first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// FeedbackManager handles blocks looping sounds and particles.
/// </summary>
public class FeedbackManager : MonoBehaviour
{
	/// <summary>
	/// Base type holding the attenuation source that a loop hands to the audio manager when it
	/// starts its sound.
	/// </summary>
	public class FeedbackInstance
	{
		private IAudioAttenuationSource audioAttenuationSource;
		public IAudioAttenuationSource AudioAttenuationSource
		{
			get { return audioAttenuationSource; }
			set { audioAttenuationSource = value; }
		}
	}

	/// <summary>
	/// One running loop: it keeps the handles of its audio and particle parts, the asset they came
	/// from, and the screen it follows when attached to a transform.
	/// </summary>
	public class LoopInstance : FeedbackInstance
	{
		/// <summary>
		/// Asked by disableScreenLoops when the view leaves a screen; returning true moves the loop
		/// to the new screen's list instead of pausing it.
		/// </summary>
		public delegate bool ScreenTransferable(BtmLevelScreen _screenFrom, BtmLevelScreen _screenTo);
		public ScreenTransferable ScreenTransferableDelegate {get; set;}

		internal FeedbackLoop					asset;
		internal AudioManager.AudioNodesHandler	audio;
		internal ParticleManager.LoopInstance	particle;
		private Vector3 m_position;
		public Vector3 position
		{
			get { return m_position; }
			set
			{
				// Assigning an unchanged value writes nothing; a new value is forwarded to
				// whichever of the audio and particle handles currently exist.
				if (value != m_position)
				{
					m_position = value;
					if (audio != null) 		{ audio.position = value; }
					if (particle != null)	{ particle.position = value; }
				}
			}
		}

		private Quaternion m_rotation;
		public Quaternion rotation
		{
			get { return m_rotation; }
			set
			{
				if (value != m_rotation)
				{
					m_rotation = value;
					if (audio != null) { audio.rotation = value; }
					if (particle != null) { particle.rotation = value; }
				}
			}
		}

		/// <summary>
		/// Layer handed to the particle manager whenever this loop creates its particle system.
		/// </summary>
		private int Layer { get; set; }
		
		/// <summary>
		/// Starts the asset's sound and either creates the particle system or resumes one that
		/// offscreenPlay or stop(true) left paused. _onlyLoop is forwarded to the audio manager; it
		/// is true when a screen's loops are re-enabled, and SkipOneshotAndStartLoop for a new
		/// loop.
		/// </summary>
		internal void play(bool _onlyLoop)
		{
			if(asset.audio)
			{
				// An existing audio handle here means play ran twice without a stop in between.
				DebugExt.AssertError(audio == null, "playing twice?");
				audio = Manager.audio.play(this, asset.audio, _onlyLoop, AudioAttenuationSource);
			}

			if (asset.particle)
			{
				if (particle == null)
				{
					particle = Manager.particle.play(this.asset.particle, m_position, m_rotation, Layer);
				}
				else
				{
					Manager.particle.unpause(ref particle);
				}
			}
		}

		/// <summary>
		/// Used while the loop's screen is not visible: it creates the particle system at the
		/// stored pose and pauses it at once, so that play can later resume it. No sound is
		/// started, and nothing happens if a particle handle already exists.
		/// </summary>
		internal void offscreenPlay()
		{
			if (asset.particle)
			{
				if (particle == null)
				{
					particle = Manager.particle.play(this.asset.particle, m_position, m_rotation, Layer);
					Manager.particle.pause(ref particle);
				}
			}
		}

		/// <summary>
		/// With _onlyLoop true, particles are only paused and their handle is kept for play to
		/// resume; with false they are stopped. Audio receives the same flag.
		/// </summary>
		internal void stop(bool _onlyLoop)
		{
			if(audio != null)
			{
				Manager.audio.stop(ref audio, _onlyLoop);
			}

			if(particle != null)
			{
				if (_onlyLoop)
				{
					Manager.particle.pause(ref particle);
				}
				else
				{
					Manager.particle.stop(ref particle);
				}
			}
		}




		/// <summary>
		/// Parent and local scale of the particle transform before AttachTo, put back by Unattach.
		/// </summary>
		private Transform rootInit;
		private Vector3   scaleInit;

		Transform attachedTrOrNil;
		/// <summary>
		/// Registers the loop for the per-frame screen checks, then reparents the particle
		/// transform under root at localOffset with zero local rotation, x and y scale set to 1,
		/// and the original z scale kept. It also records the screen under the root's position as
		/// the starting screen. Without a particle nothing is reparented; without a loaded level,
		/// screenAttached is left as it was.
		/// </summary>
		internal void AttachTo(Transform root, Vector3 localOffset)
		{
			Manager.feedback.addAttachedLoop(this);

			attachedTrOrNil = root;
			if (particle != null)
			{
				rootInit = particle.ParticleSystem.transform.parent;
				scaleInit= particle.ParticleSystem.transform.localScale;
				particle.ParticleSystem.transform.parent = root;
				particle.ParticleSystem.transform.localPosition = localOffset;
				particle.ParticleSystem.transform.localScale = new Vector3(1f, 1f, scaleInit.z);
				particle.ParticleSystem.transform.localEulerAngles = Vector3.zero;
			}

			if(BtmMain.Instance.Level != null)
			{
				screenAttached = BtmMain.Instance.Level.GetScreenAtSafe(attachedTrOrNil.position.x, attachedTrOrNil.position.y);
			}
		}


		/// <summary>
		/// Restores only the particle's previous parent and local scale; its local position and
		/// rotation stay as AttachTo set them.
		/// </summary>
		internal void Unattach()
		{
			Manager.feedback.removeAttachedLoop(this);

			if (particle != null)
			{
				particle.ParticleSystem.transform.parent = rootInit;
				particle.ParticleSystem.transform.localScale = scaleInit;
			}

			attachedTrOrNil = null;
		}
		BtmLevelScreen screenAttached;
		BtmLevelScreen nextScreenAttached;
		/// <summary>
		/// Caches the screen under the attached transform in nextScreenAttached and reports whether
		/// it differs from screenAttached. It is false when the loop is detached, has no starting
		/// screen, or no level is loaded. A null lookup also counts as a change, but
		/// screenTransferring then ignores it.
		/// </summary>
		internal bool checkScreenTransferring()
		{
			if(attachedTrOrNil != null && screenAttached != null && BtmMain.Instance.Level != null)
			{
				nextScreenAttached = BtmMain.Instance.Level.GetScreenAtSafe(attachedTrOrNil.position.x, attachedTrOrNil.position.y);
				if(nextScreenAttached != screenAttached)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Consumes the value cached by checkScreenTransferring, so it must follow a true result
		/// from that call. It moves the loop between the two screens' lists, makes the new screen
		/// current and clears the cache.
		/// </summary>
		internal void screenTransferring()
		{
			if (nextScreenAttached != null && screenAttached != null && nextScreenAttached != screenAttached)
			{
				Manager.feedback.transfertFeedbackLoop(this, screenAttached, nextScreenAttached);
				screenAttached = nextScreenAttached;
				nextScreenAttached = null;
			}
		}
	}
		

	public BlockFeedbackBank blockFeedbackBank;
	public Material HighlightGroupMaterial;
	public Material DefaultPremulConstantColorMaterial;
	/// <summary>
	/// Passed as _onlyLoop to the first play of every new loop whose screen is visible.
	/// </summary>
	public bool		SkipOneshotAndStartLoop;

	//============================================================
	//Screen visibility related
	//============================================================
	private BtmLevelScreen activeScreen1;
	/// <summary>
	/// Together with activeScreen1, these are the screens treated as visible: both the old and the
	/// new screen during a transition, and only the new one afterwards, when this field is null.
	/// </summary>
	private BtmLevelScreen activeScreen2;

	/// <summary>
	/// Loops that follow a transform; AttachTo fills the list, while Unattach and level unload
	/// empty it.
	/// </summary>
	List<LoopInstance> attachedLoop = new List<LoopInstance>(20);

	public FeedbackOneshot		missingFeedbackOneshot;
	/// <summary>
	/// Particle instance from the most recent one-shot play; null when that call played no particle
	/// or was rejected.
	/// </summary>
	ParticleManager.OneshotInstance	lastParticleOneshot;

	public GuiFeedbackBank			guiFeedbackBank;
	public PsychobotFeedbackBank	psyFeedbackBank;

	void OnEnable()
	{
		Manager.feedback = this;
		registerCallbacks();
	}

	/// <summary>
	/// Manager.feedback keeps pointing at this component after it is disabled; only the callbacks
	/// are removed.
	/// </summary>
	void OnDisable()
	{
		unregisterCallbacks();
	}

	/// <summary>
	/// Duplicates are ignored, so attaching a loop twice does not check it twice per frame.
	/// </summary>
	internal void addAttachedLoop(LoopInstance loopInstance)
	{
		if (!attachedLoop.Contains(loopInstance))
		{
			attachedLoop.Add(loopInstance);
		}
	}

	internal void removeAttachedLoop(LoopInstance loopInstance)
	{
		attachedLoop.Remove(loopInstance);
	}


	/// <summary>
	/// Runs after the frame's Update calls, so attached transforms are at their new positions.
	/// Transfers do not change attachedLoop, so indexing while iterating stays valid.
	/// </summary>
	void LateUpdate()
	{
		if (attachedLoop.Count > 0)
		{
			for (int attachedIndex = 0; attachedIndex < attachedLoop.Count; ++attachedIndex)
			{
				LoopInstance loop = attachedLoop[attachedIndex];
				if(loop.checkScreenTransferring() == true)
				{
					loop.screenTransferring();
				}

			}
		}
	}

	/// <summary>
	/// Loops per screen. Lists are created lazily by getLoops and by transfers, and dropped only by
	/// stopAllImmediate.
	/// </summary>
	Dictionary<BtmLevelScreen, List<LoopInstance>> screenLoopsMap = new Dictionary<BtmLevelScreen, List<LoopInstance>>();
	List<LoopInstance> noScreenLoop = new List<LoopInstance>(10);

	void registerCallbacks()
	{
		BtmMain.onLevelLoaded += onLevelLoaded;
		BtmMain.onLevelUnloaded += onLevelUnloaded;
		BtmLevel.onScreenChangingRegister(onScreenChanging);
		BtmLevel.onScreenChangedRegister(onScreenChanged);
	}
	
	void unregisterCallbacks()
	{
		BtmMain.onLevelLoaded -= onLevelLoaded;
		BtmMain.onLevelUnloaded -= onLevelUnloaded;
		BtmLevel.onScreenChangingUnregister(onScreenChanging);
		BtmLevel.onScreenChangedUnregister(onScreenChanged);
	}
	
	void onLevelLoaded()
	{

	}
	
	/// <summary>
	/// Also forgets every attachment, so no loop keeps being checked across levels.
	/// </summary>
	void onLevelUnloaded()
	{
		stopAllImmediate();//This means particle wont persist onto map exit
		attachedLoop.Clear();
	}

	/// <summary>
	/// During a screen transition, a point inside either the old or the new screen counts as
	/// visible.
	/// </summary>
	public bool IsInsideVisibleScreen(float _x, float _y)
	{
		if(activeScreen1 != null && activeScreen1.Contains(_x, _y))
		{
			return true;
		}
		if(activeScreen2 != null && activeScreen2.Contains(_x, _y))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Both screens count as active during the transition, so the loops of the new screen resume
	/// with play(true) before the view arrives.
	/// </summary>
	void onScreenChanging(BtmLevelScreen _oldScreen, BtmLevelScreen _newScreen)
	{
		activeScreen1 = _oldScreen;
		activeScreen2 = _newScreen;
		enableScreenLoops(_newScreen);
	}
	
	/// <summary>
	/// Nothing is paused when there was no previous screen, such as for the first screen shown.
	/// </summary>
	void onScreenChanged(BtmLevelScreen _oldScreen, BtmLevelScreen _newScreen)
	{
		activeScreen1 = _newScreen;
		activeScreen2 = null;
		if(_oldScreen != null)
		{
			disableScreenLoops(_oldScreen, _newScreen);
		}
	}
	/// <summary>
	/// A null screen compares equal to an empty slot, so it is active whenever either slot is null,
	/// for example after onScreenChanged clears activeScreen2.
	/// </summary>
	bool isActive(BtmLevelScreen _screen)
	{
		return _screen == activeScreen1 || _screen == activeScreen2;
	}

	void enableScreenLoops(BtmLevelScreen _screen)
	{
		List<LoopInstance> loopInScreen;
		if (screenLoopsMap.TryGetValue(_screen, out loopInScreen))
		{
			foreach (LoopInstance loop in loopInScreen)
			{
				loop.play(true);
			}
		}
	}

	/// <summary>
	/// Moves a loop from one screen list to another and restarts it. stop(true) pauses its
	/// particles and loop sound, then play(true) runs if the target screen is visible, or
	/// offscreenPlay otherwise. offscreenPlay leaves an existing paused particle untouched.
	/// </summary>
	public void transfertFeedbackLoop(LoopInstance _loop, BtmLevelScreen _from, BtmLevelScreen _to)
	{
		if(_from == _to)
		{
			return;
		}
		List<LoopInstance> loopInScreenFrom;
		// The loop must actually be in _from's list; otherwise nothing is moved or restarted.
		if(screenLoopsMap.TryGetValue(_from, out loopInScreenFrom) && loopInScreenFrom.Remove(_loop))
		{
			List<LoopInstance> loopInScreenTo;
			screenLoopsMap.TryGetValue(_to, out loopInScreenTo);
			
			if (loopInScreenTo == null)
			{
				loopInScreenTo = new List<LoopInstance>(10);
				screenLoopsMap.Add(_to, loopInScreenTo);
			}
			loopInScreenTo.Add(_loop);

			//Stop old sound and play it again on the new screen
			_loop.stop(true);
			if (isActive(_to))
			{
				_loop.play(true);
			}
			else
			{
				_loop.offscreenPlay();
			}
		}
	}

	/// <summary>
	/// Loops whose delegate accepts the move are collected and moved after the foreach, because
	/// removing from loopInScreen while enumerating it would throw. They keep playing untouched,
	/// and all other loops get stop(true). Example: leaving A with L1 (delegate true) and L2 (no
	/// delegate) for B: L2 is paused and stays in A, while L1 moves to B still running.
	/// </summary>
	void disableScreenLoops(BtmLevelScreen _screen, BtmLevelScreen _transfertScreen)
	{
		List<LoopInstance> toTransfers = null;
		List<LoopInstance> loopInScreen;
		bool hasTransfert = _transfertScreen != null && _transfertScreen != _screen;

		if (screenLoopsMap.TryGetValue(_screen, out loopInScreen))
		{
			foreach (LoopInstance loop in loopInScreen)
			{
				if (hasTransfert && loop.ScreenTransferableDelegate != null && loop.ScreenTransferableDelegate.Invoke(_screen, _transfertScreen))
				{
					if(toTransfers == null)
					{
						toTransfers = new List<LoopInstance>(10);
					}
					toTransfers.Add(loop);
				}
				else
				{
					loop.stop(true);
				}
			}
			if(toTransfers != null && toTransfers.Count > 0)
			{
				List<LoopInstance> loopInScreenTo;
				screenLoopsMap.TryGetValue(_transfertScreen, out loopInScreenTo);

				if (loopInScreenTo == null)
				{
					loopInScreenTo = new List<LoopInstance>(10);
					screenLoopsMap.Add(_transfertScreen, loopInScreenTo);
				}
				foreach (LoopInstance loop in toTransfers)
				{
					loopInScreen.Remove(loop);
					loopInScreenTo.Add(loop);
				}
			}
		}
	}
	
	/// <summary>
	/// A null screen maps to noScreenLoop; any other screen gets an empty list created on first
	/// use.
	/// </summary>
	List<LoopInstance> getLoops(BtmLevelScreen _screen)
	{
		if(_screen == null)
		{
			return noScreenLoop;
		}
	
		List<LoopInstance> loops;
		if(!screenLoopsMap.TryGetValue(_screen, out loops))
		{
			loops = new List<LoopInstance>();
			screenLoopsMap[_screen] = loops;
		}
		return loops;
	}

	/// <summary>
	/// Plays the one-shot at the reached actor only if it is a block that is not Standing, or an
	/// actor that is neither a block nor a Psychobot. origin is passed as the attenuation source.
	/// </summary>
	public void helperPlayPassThrough(ActorBase reachedActor, ActorBase origin, FeedbackOneshot feedback)
	{
		ActorBase        actor       = null;
		if (reachedActor is BtmBlockBase)
		{
			BtmBlockBase block_       = (BtmBlockBase)reachedActor;
			if (!block_.Standing) { actor = block_; }
		}
		else if(!(reachedActor is Psychobot))
		{
			actor = reachedActor;
		}

		if (actor)
		{
			Manager.feedback.play(feedback, actor.getScreen(),actor.position, origin);
		}
	}

	public void						play(FeedbackOneshot _oneshot, BtmLevelScreen _screen = null, Vector3 _position = default(Vector3), IAudioAttenuationSource _attenuationSource = null)
	{
		play(_oneshot, _screen, _position, Quaternion.identity, _attenuationSource);
	}
	/// <summary>
	/// When a screen is given, the call is dropped if that screen is not active or its level is
	/// Finished or Unactive; a null screen skips these checks. Each part present in the asset then
	/// plays independently, and the audio has no owning instance.
	/// </summary>
	public void						play(FeedbackOneshot _oneshot, BtmLevelScreen _screen, Vector3 _position, Quaternion _rotation, IAudioAttenuationSource _attenuationSource = null, int layer = 0)
	{
		// Cleared first, so a rejected call makes GetParticleInLastStartedOneshotFeedback return
		// null.
		lastParticleOneshot = null;

		if(_screen != null)
		{
			if (!isActive(_screen))
			{
				return;
			}
			if (_screen.Level.State == BtmLevel.LevelState.Finished)
			{
				return;
			}
			if (_screen.Level.State == BtmLevel.LevelState.Unactive)
			{
				return;
			}
		}
		
		if(_oneshot.audio)
		{
			Manager.audio.play(null, _oneshot.audio, false, _attenuationSource);
        }
		
		if(_oneshot.particle)
		{
			lastParticleOneshot = Manager.particle.play(_oneshot.particle, _position, _rotation, layer);
		}
		
		if(_oneshot.custom)
		{
			Manager.custom.play(_oneshot.custom);
		}

		if(_oneshot.camera)
		{
			Manager.camera.play(_oneshot.camera, _position);
		}
	}

	public ParticleManager.OneshotInstance GetParticleInLastStartedOneshotFeedback()
	{
		return lastParticleOneshot;
	}

	public LoopInstance				play(FeedbackLoop _loop, BtmLevelScreen _screen = null, Vector3 _position = default(Vector3), IAudioAttenuationSource _attenuationSource = null)
	{
		return play(_loop, _screen, _position, Quaternion.identity, _attenuationSource);
	}

	/// <summary>
	/// The instance is listed under its screen before it starts, so it is tracked even when only
	/// prepared offscreen. Position and rotation are set while no particle exists yet, so they are
	/// only stored and then used when the particle is created. Callers need the returned handle to
	/// stop the loop.
	/// </summary>
	public LoopInstance				play(FeedbackLoop _loop, BtmLevelScreen _screen, Vector3 _position, Quaternion _rotation, IAudioAttenuationSource _attenuationSource)
	{
		LoopInstance	loop	= new LoopInstance();
		loop.AudioAttenuationSource = _attenuationSource;
		loop.asset				= _loop;
		List<LoopInstance>	loops	= getLoops(_screen);
		loops.Add(loop);
		loop.position = _position;
		loop.rotation = _rotation;

		if (isActive(_screen))
		{
			loop.play(SkipOneshotAndStartLoop);
		}
		else
		{
			loop.offscreenPlay();
		}

		return loop;
	}


	public void						stopIfNotNil(ref LoopInstance _loop)
	{
		if (_loop != null)
		{
			stop(ref _loop);
		}
	}

	/// <summary>
	/// Stops the loop fully, not only its looping part, and removes it from whichever list holds
	/// it. The caller's reference ends up null in every case; a loop found in no list only adds a
	/// warning.
	/// </summary>
	public void						stop(ref LoopInstance _loop)
	{
		_loop.stop(false);
		
		foreach(KeyValuePair<BtmLevelScreen, List<LoopInstance>> kvp in screenLoopsMap)
		{
			if(kvp.Value.Remove(_loop))
			{
				_loop = null;
				break;
			}
		}
		
		if(_loop != null && noScreenLoop.Remove(_loop))
		{
			_loop = null;
		}

		if(_loop != null)
		{
			DebugExt.LogWarning("loop '{0}' was not playing", _loop.asset);
			_loop = null;
		}
	}
	
	/// <summary>
	/// Stops every running instance of the given asset in all lists. i is decremented after
	/// RemoveAt so that the element shifted into slot i is checked too.
	/// </summary>
	public void						stopAll(FeedbackLoop _loop)
	{
		foreach(KeyValuePair<BtmLevelScreen, List<LoopInstance>> kvp in screenLoopsMap)
		{
			List<LoopInstance> loops = kvp.Value;

			for(int i = 0; i < loops.Count; ++i)
			{
				LoopInstance loop = loops[i];
				if(loop.asset == _loop)
				{
                    loop.stop(false);
					loops.RemoveAt(i);  //could be optimized
					--i;
				}
			}
		}

		for(int i = 0; i < noScreenLoop.Count; ++i)
		{
			LoopInstance loop = noScreenLoop[i];
			if(loop.asset == _loop)
			{
				loop.stop(false);
				noScreenLoop.RemoveAt(i);
				--i;
			}
		}
	}

	/// <summary>
	/// Delegates to the audio and particle managers, then forgets the per-screen lists.
	/// </summary>
	public void								stopAllImmediate()
	{
		Manager.audio.stopAllImmediate();
		Manager.particle.stopAllImmediate();

		screenLoopsMap.Clear();
	}
}
