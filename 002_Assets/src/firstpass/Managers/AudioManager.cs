/*
 * Pools AudioSource components into reusable slots and plays sound assets made of Start, Loop and
 * Stop nodes through them. The component registers itself as Manager.audio on enable and builds
 * one slot pool for effects and one for music. play creates a handler per call, and the handler
 * creates one NodeInstance per enabled node. Each frame, Update advances every handler, then lets
 * each slot release itself or chain its next clip. Per-type counters make Loop and Stop instances
 * wait until the previous phase has finished. Loop instances of the same node share a single slot
 * through a reference counter.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    #region Inspector

    /// <summary>
    /// Its GameObject hosts the music AudioSources, so it must be assigned before OnEnable, where
    /// createSlots dereferences it.
    /// </summary>
    public AudioBackgroundMusicPlayer MusicPlayer;
    /// <summary>
    /// Read by NodeInstance.setup, which copies its music fade-in and fade-out times onto the nodes
    /// of every background-music asset.
    /// </summary>
    public BtmDefaultVolumes DefaultVolumes;

    #endregion

    /// <summary>
    /// Rebuilt by createSlots; an entry's index is the id that FindSlotId reports for it.
    /// </summary>
    internal AudioSlot[] slotsSfx;
    internal AudioSlot[] slotsBgm;

    /// <summary>
    /// Multiplies the factor returned by getAttenuationFactor for every node; the default of 1
    /// leaves attenuation unchanged.
    /// </summary>
    public float LevelAttenuationFactor = 1;

    /// <summary>
    /// Size of the effects pool; once every slot is reserved, requestSlot returns null and the
    /// sound does not play.
    /// </summary>
    public int maxSimultaneousSounds = 32;

    public int maxSimultaneousMusics = 4;

    /// <summary>
    /// Clips started through playThisFrame during the current frame, cleared at the end of Update;
    /// chooseClip reads it to avoid starting the same clip twice in one frame.
    /// </summary>
    List<AudioClip> audioLoopPlayingThisFrame = new List<AudioClip>(10);

    /// <summary>
    /// Keyed by AudioNode, listing the NodeInstances of that loop node that share one slot; the
    /// first referencer starts the clip and the slot is released when the count drops back to zero.
    /// </summary>
    public RefCounter<AudioNode, NodeInstance> audioNodeRefcounters = new RefCounter<AudioNode, NodeInstance>();

    List<AudioNodesHandlerInternal> audioNodesHandlers = new List<AudioNodesHandlerInternal>(10);
    /// <summary>
    /// Scratch list so finished handlers can be removed after the update loop rather than while
    /// iterating over audioNodesHandlers.
    /// </summary>
    List<AudioNodesHandlerInternal> audioNodesHandlersDone = new List<AudioNodesHandlerInternal>(10);

    private void OnEnable()
    {
        // Registration happens first because NodeInstance code reaches this manager through
        // Manager.audio.
        Manager.audio = this;

        createSlots();
        updateVolume();
    }

    [ContextMenu("Create slots")]
    private void createSlots()
    {
        // Effects use AudioSources on this GameObject, music uses AudioSources on the music
        // player's GameObject.
        createSlots(gameObject, maxSimultaneousSounds, ref slotsSfx, AudioNodes.Type.Sfx);
        createSlots(MusicPlayer.gameObject, maxSimultaneousMusics, ref slotsBgm, AudioNodes.Type.BackgroundMusic);
    }

    private void createSlots(GameObject root, int maxSlots, ref AudioSlot[] slots, AudioNodes.Type _type)
    {
        // Brings the number of AudioSource components on root to exactly maxSlots and wraps each
        // one in a fresh AudioSlot. For example, with 30 existing sources and a max of 32, two are
        // added; with 40, the last eight are destroyed. Any previous AudioSlot objects are
        // replaced, so their reservations and callbacks are lost.
        AudioSource[] sources = root.GetComponents<AudioSource>();
        int cur = sources.Length;
        if (cur < maxSlots)
        {
            Array.Resize(ref slots, maxSlots);
            // Grown so the components added below can be stored at indexes cur through maxSlots -
            // 1.
            Array.Resize(ref sources, maxSlots);
            for (int i = cur; i < maxSlots; ++i)
            {
                AudioSource source = root.AddComponent<AudioSource>();
                sources[i] = source;
            }
        }
        else if (cur > maxSlots)
        {
            for (int i = maxSlots; i < cur; ++i)
            {
                AudioSource source = sources[i];
                // DestroyImmediate removes the component at once, which also works when this runs
                // from the context menu outside play mode.
                DestroyImmediate(source);
            }

            Array.Resize(ref sources, maxSlots);
        }

        slots = new AudioSlot[maxSlots];

        for (int i = 0; i < maxSlots; ++i)
        {
            AudioSource source = sources[i];
            // Sources start disabled; AudioSlot.isDone requires an enabled source, so an idle slot
            // never reports itself finished, and play enables it.
            source.enabled = false;

            AudioSlot slot = slots[i] = new AudioSlot();
            slot.source = source;
            slot.type = _type;
        }
    }

    public void updateVolume()
    {
        // Mute or master volume is applied globally through the listener; since Update calls this
        // every frame, preference changes take effect within a frame.
        AudioListener.volume = AudioPrefs.mute ? 0 : AudioPrefs.masterVolume;
    }

    /// <summary>
    /// Searches the effects pool first, then the music pool, comparing by reference. When the slot
    /// is in neither pool, id stays -1 and slotType stays Sfx, so callers must check id.
    /// </summary>
    public void FindSlotId(AudioSlot slot, out int id, out AudioNodes.Type slotType)
    {
        id = -1;
        slotType = AudioNodes.Type.Sfx;

        for (int i = 0; i < slotsSfx.Length; i++)
        {
            if (slotsSfx[i] == slot)
            {
                id = i;
                slotType = AudioNodes.Type.Sfx;
                return;
            }
        }
        for (int i = 0; i < slotsBgm.Length; i++)
        {
            if (slotsBgm[i] == slot)
            {
                id = i;
                slotType = AudioNodes.Type.BackgroundMusic;
                return;
            }
        }
    }

    AudioSlot requestSlot(bool bSfx = true)
    {
        // First-fit scan of the requested pool; bSfx true selects effects, false selects music.
        AudioSlot[] slotsBlock = (bSfx ? slotsSfx : slotsBgm);

        foreach (AudioSlot slot in slotsBlock)
        {
            // Releases a reserved slot whose clip has been removed before judging whether it is
            // free.
            slot.autoCorrect();
            if (!slot.isUsed)
            {
                // Reserving at once marks the slot as taken, so a later request skips it even
                // before a clip is playing.
                slot.reserve();
                return slot;
            }
        }

        Debug.LogWarning("too many simultaneous sounds!!");
        return null;
    }

    private void Update()
    {
        // Handlers run before the slots so node starts, stops and releases from this frame are
        // seen by the slot checks below. The per-frame clip list is cleared last so every start
        // during this Update is taken into account.
        updateAudioNodes();

        foreach (AudioSlot slot in slotsSfx)
        {
            slot.update();
        }
        foreach (AudioSlot slot in slotsBgm)
        {
            slot.update();
        }
        updateVolume();

        audioLoopPlayingThisFrame.Clear();
    }

    public void playThisFrame(AudioSlot _slot, AudioClip _audioClip, UnityEngine.Object _owner)
    {
        // The clip is recorded before playback so chooseClip calls later in the same frame see it
        // as taken.
        audioLoopPlayingThisFrame.Add(_audioClip);
        _slot.play(_audioClip, _owner);
    }

    public bool isPlayingThisFrame(AudioClip _audioClip)
    {
        return audioLoopPlayingThisFrame.Contains(_audioClip);
    }

    // only work with audio nodes
    // use [AudioManager]FeedbackInstance.isPlaying to have extended results
    public bool isPlaying(AudioNodesBase _nodes)
    {
        // The first handler playing this asset decides the result, which is true while any of its
        // node instances has not reached Done; later handlers of the same asset are not checked.
        for (int i = 0; i < audioNodesHandlers.Count; ++i)
        {
            AudioNodesHandlerInternal handler = audioNodesHandlers[i];
            if (handler.asset == _nodes)
            {
                return !handler.AllDone();
            }
        }
        return false;
    }

    public void stopAllImmediate()
    {
        foreach (AudioSlot slot in slotsSfx)
        {
            // Released slots are seen by their node instances on the next update, which then
            // switch to Done; the handlers stay in the list until they report completion.
            slot.release();
        }

        // Forgets every loop referencer, so the next loop instance that starts counts as first and
        // plays its own clip.
        audioNodeRefcounters.clear();
    }

    public AudioNodesHandler play(FeedbackManager.FeedbackInstance _fbInstance, AudioNodesBase _nodes, bool _onlyLoop = false, IAudioAttenuationSource _attenuationSource = null)
    {
        // The cast requires the concrete AudioNodes type; any other AudioNodesBase throws
        // InvalidCastException.
        AudioNodes nodes = (AudioNodes)_nodes;
        AudioNodesHandlerInternal handler = new AudioNodesHandlerInternal(_fbInstance, _attenuationSource);
        // setup runs each node instance's first update right away, so Start nodes without a delay
        // can begin playing during this call.
        handler.setup(nodes, _onlyLoop);
        audioNodesHandlers.Add(handler);
        return handler;
    }

    public void stop(ref AudioNodesHandler handler, bool _bOnlyLoop = false)
    {
        if (handler != null)
        {
            // Stops every node instance of the handler, then nulls the caller's variable so the
            // same reference is not stopped a second time.
            AudioNodesHandlerInternal handlerInt = (AudioNodesHandlerInternal)handler;
            handlerInt.stop(_bOnlyLoop);
            handler = null;
        }
    }

    protected void updateAudioNodes()
    {
        for (int i = 0; i < audioNodesHandlers.Count; ++i)
        {
            AudioNodesHandlerInternal handler = audioNodesHandlers[i];
            // handler.update returns true once all of its node instances are Done; such handlers
            // are dropped after the loop.
            if (handler.update())
            {
                audioNodesHandlersDone.Add(handler);
            }
        }

        if (audioNodesHandlersDone.Count > 0)
        {
            for (int i = 0; i < audioNodesHandlersDone.Count; ++i)
            {
                AudioNodesHandlerInternal handler = audioNodesHandlersDone[i];
                audioNodesHandlers.Remove(handler);
            }

            audioNodesHandlersDone.Clear();
        }
    }

    /// <summary>
    /// Sums matching node instances across every handler playing this asset; with notDoneOnly, only
    /// instances in the Playing state count, which leaves out those still waiting as well as
    /// finished ones.
    /// </summary>
    public int countNodeInstances(AudioNodes audioNodes, AudioNode audioNode, bool notDoneOnly = false)
    {
        int n = 0;
        for (int i = 0; i < audioNodesHandlers.Count; ++i)
        {
            AudioNodesHandlerInternal handler = audioNodesHandlers[i];
            if (audioNodes == handler.asset)
            {
                n += handler.countNodeInstances(audioNode, notDoneOnly);
            }
        }
        return n;
    }

    internal void getAudioNodeLoopSharedSlotAndClip(AudioNode audioNode, out AudioSlot sharedSlot, out AudioClip sharedClip)
    {
        sharedSlot = null;
        sharedClip = null;

        // Only handlers with an unfinished loop node are searched, and the first reserved slot
        // found is returned; when none is found, both outputs stay null.
        for (int i = 0; i < audioNodesHandlers.Count; ++i)
        {
            AudioNodesHandlerInternal handler = audioNodesHandlers[i];
            if (handler.needExternalTermination)
            {
                if (handler.getAudioNodeLoopSharedSlotAndClip(audioNode, ref sharedSlot, ref sharedClip))
                    return;
            }
        }
    }

    #region UnityEditor utilities

    /// <summary>
    /// Stops each handler playing this asset; each handler stays in the list until its update
    /// reports that every node is Done.
    /// </summary>
    public void stopAudioNodesEditor(AudioNodes nodes)
    {
        for (int i = 0; i < audioNodesHandlers.Count; ++i)
        {
            AudioNodesHandlerInternal handler = audioNodesHandlers[i];
            if (handler.asset == nodes)
            {
                AudioNodesHandler handlerExt = handler;
                stop(ref handlerExt, false);
            }
        }
    }

    public bool isAudioNodesPlayingEditor(AudioNodes nodes, bool _bOnlyLoop)
    {
        for (int i = 0; i < audioNodesHandlers.Count; ++i)
        {
            AudioNodesHandlerInternal handler = audioNodesHandlers[i];
            if (handler.asset == nodes)
            {
                // With _bOnlyLoop set, the result depends on an unfinished loop node; otherwise,
                // any matching handler still in the list counts as playing.
                return _bOnlyLoop ? handler.anyLoopPlaying() : true;
            }
        }
        return false;
    }

    public void stopAudioNodesEditor()
    {
        // Sends a full, non-loop-only stop to every active handler.
        for (int i = 0; i < audioNodesHandlers.Count; ++i)
        {
            AudioNodesHandler handler = audioNodesHandlers[i];
            stop(ref handler, false);
        }
    }

    #endregion

    #region Internal classes

    /// <summary>
    /// Wraps one pooled AudioSource with a reservation flag and an optional callback that chains
    /// the next clip when a non-looping clip ends.
    /// </summary>
    public class AudioSlot
    {
        internal AudioSource	source;
		internal AudioNodes.Type type;

		public delegate void OnLoopDone();
		/// <summary>
		/// While set, the source's loop flag is held false so the clip ends and update can call
		/// this callback instead of releasing the slot.
		/// </summary>
		private OnLoopDone	onLoopDoneCallback; 
		
		public bool loop
		{
			get
			{
				return source.loop;
			}
			// With a chaining callback registered, this setter writes false whatever value is
			// given, so a looping node with chained clips plays each clip once before the callback
			// picks the next.
			set
			{
				if (onLoopDoneCallback != null)
				{
					source.loop = false;
				}
				else
				{
					source.loop = value;
				}
			}
		}

		public float volumeMultiplier
		{
			get
			{
				// Effects follow the effects volume preference and music follows the music volume
				// preference; any other type throws ArgumentOutOfRangeException.
				switch (type)
				{
					case AudioNodes.Type.Sfx:
						return AudioPrefs.fxVolume;
					case AudioNodes.Type.BackgroundMusic:
						return AudioPrefs.musicVolume;
				}
				throw new ArgumentOutOfRangeException();
			}
		}

        internal bool isUsed { get; private set; }

		/// <summary>
		/// Replaces any earlier callback; release clears it.
		/// </summary>
		public void registerOnLoopDone(OnLoopDone callback)
		{
			onLoopDoneCallback = callback;
			source.loop = false;
		}

        internal void reserve()
        {
            isUsed = true;
        }

        /// <summary>
        /// Sets the clip, enables the source and starts playback.
        /// </summary>
        internal void play(AudioClip _clip, UnityEngine.Object owner)
        {
            source.clip = _clip;
            source.enabled = true;
            source.Play();
        }

        internal void play()
        {
            // Restarts whatever clip the source already holds.
            source.enabled = true;
            source.Play();
        }

        internal void update()
        {
            // A registered callback takes precedence over release, so a slot that chains clips
            // stays reserved when each clip ends.
            if (isDone())
                if (null != onLoopDoneCallback)
					onLoopDoneCallback();
				else
					release();
        }

        internal bool isDone()
        {
            // True only for a reserved, enabled source that is neither looping nor playing; a
            // looping source never reports done and ends only when release is called.
            return (isUsed && source.enabled && (!source.loop && !source.isPlaying));
        }

        internal void release()
        {
            // Returns the slot to the pool and resets it, so the next user starts from volume 0,
            // pitch 1, no loop and no callback.
            source.Stop();
            isUsed = false;
            source.enabled = false;

            // don't forget to free pending stuff (resources and references)

            // clip should never be released !!! so we don't. We just remove the reference
            source.clip = null;

            // and set settings as default
            source.volume = 0.0f;
            source.pitch = 1.0f;
            source.loop = false;

            onLoopDoneCallback = null;
        }

        internal void autoCorrect()
        {
            // A reserved slot whose clip is null is freed here; requestSlot calls this before
            // checking whether a slot is free.
            if (isUsed && null == source.clip) // who the f... set that ?
                release();
        }
    }

    /// <summary>
    /// Maps each key to a list of referencers and reports the list length as the count. Keys and
    /// referencers are stored as object, and duplicate referencers are kept as separate entries.
    /// </summary>
    public class RefCounter<T,R>
    {
        private readonly Dictionary<object, List<object>> refCounts = new Dictionary<object, List<object>>(10);

        public int getRefCount(T type)
        {
            List<object> referencers;
            refCounts.TryGetValue(type, out referencers);
            // An unknown key counts as zero.
            return referencers != null ? referencers.Count : 0;
        }

        /// <summary>
        /// Returns the live list, or null for an unknown key.
        /// </summary>
        public List<object> getReferencers(T type)
        {
            List<object> referencers;
            refCounts.TryGetValue(type, out referencers);
            return referencers;
        }

        public int decreaseRefCount(T type, R referencer)
        {
            List<object> referencers;
            if (refCounts.TryGetValue(type, out referencers))
            {
                // List.Remove drops the first matching entry; an unknown referencer leaves the
                // count unchanged. An emptied list stays in the dictionary and counts as zero. For
                // example, with [a, b], decreasing by a returns 1.
                referencers.Remove(referencer);
            }

            return referencers != null ? referencers.Count : 0;
        }

        /// <summary>
        /// Creates the list on first use and returns the new count, so a result of 1 tells tryStart
        /// that this referencer is the first one and must start the clip.
        /// </summary>
        public int increaseRefCount(T type, R referencer)
        {
            List<object> referencers;
            refCounts.TryGetValue(type, out referencers);
            if (referencers == null)
            {
                referencers = new List<object>(10);
                refCounts.Add(type, referencers);
            }

            referencers.Add(referencer);

            return referencers.Count;
        }

        public void clear()
        {
            refCounts.Clear();
        }
    }

    /// <summary>
    /// Handle returned to callers of play. counters holds, per node type, how many node instances
    /// have not finished; it is sized to the number of AudioNodeType values and indexed by each
    /// value cast to int.
    /// </summary>
    public abstract class AudioNodesHandler
    {
		public FeedbackManager.FeedbackInstance FeedbackInstance;

        public IAudioAttenuationSource AttenuationSource;

        protected int[] counters = new int[Enum.GetValues(typeof(AudioNode.AudioNodeType)).Length];

        public AudioNodesHandler(FeedbackManager.FeedbackInstance _fbInstance, IAudioAttenuationSource _attenuationSource)
        {
            FeedbackInstance = _fbInstance;
            AttenuationSource = _attenuationSource;
        }

        public bool needExternalTermination
        {
            get
            {
                // True while any loop node is unfinished; such a sound does not end by itself and
                // has to be stopped through AudioManager.stop.
                return loopNodeCount > 0;
            }
        }

        public bool needExternalPitchUpdate
        {
            get
            {
                return _needExternalPitchUpdate();
            }
        }

        /// <summary>
        /// Forwards a 0-to-1 position on the pitch curve; the base class ignores it and the
        /// internal handler passes it to every node instance.
        /// </summary>
        public void externalPitchCurveUpdate(float t)
        {
            _externalPitchUpdate(t);
        }

        protected int loopNodeCount { get { return counters[(int)AudioNode.AudioNodeType.Loop]; } }

        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; }

        protected virtual bool _needExternalPitchUpdate()
        {
            return false;
        }

        protected virtual void _externalPitchUpdate(float t)
        {
        }
    }

    /// <summary>
    /// Created once per play call; owns that call's node instances and releases each phase when the
    /// counter of the previous phase reaches zero.
    /// </summary>
    public class AudioNodesHandlerInternal : AudioNodesHandler
    {
        private List<NodeInstance> nodeInstances;

        public AudioNodesHandlerInternal(FeedbackManager.FeedbackInstance _fbInstance, IAudioAttenuationSource _attenuationSource) : base(_fbInstance, _attenuationSource)
        {
        }

        public AudioNodes asset { get; protected set; }

        protected override bool _needExternalPitchUpdate()
        {
            // True when any instance's node uses a pitch curve.
            for (int i = 0; i < nodeInstances.Count; ++i)
            {
                NodeInstance nodeData = nodeInstances[i];
                if (nodeData.asset.usePitchCurve)
                    return true;
            }
            return false;
        }

        protected override void _externalPitchUpdate(float t)
        {
            for (int i = 0; i < nodeInstances.Count; ++i)
            {
                NodeInstance nodeData = nodeInstances[i];
                // Instances whose node has no pitch curve return without changing pitch.
                nodeData.externalPitchCurveUpdate(t);
            }
        }

        public void setup(AudioNodes asset, bool onlyLoop)
        {
            // Set first because NodeInstance.setup reads it and dependingStarts uses it to decide
            // between starting and force-finishing.
            this.onlyLoop = onlyLoop;

            this.asset = asset;
            nodeInstances = new List<NodeInstance>(asset.nodes.Count);
            for (int i = 0; i < asset.nodes.Count; ++i)
            {
                AudioNode node = asset.nodes[i];

                if (false == node.enabled)
                    continue;

                // When only the loop is requested, Start nodes are skipped entirely, so the Loop
                // phase opens at once below.
                if (node.type == AudioNode.AudioNodeType.Start && onlyLoop)
                    continue;

                NodeInstance nodeData = new NodeInstance();
                nodeData.setup(this, node, onlyLoop);
                nodeInstances.Add(nodeData);

                // Counted after NodeInstance.setup, so the immediate update inside setup cannot
                // close a phase early.
                counters[(int)node.type]++;
            }

            // Opens phases that have no predecessors. For example, with 0 Start, 1 Loop and 1 Stop
            // node, the Start count is 0 and Loop is pending, so Loop instances start; the Loop
            // count is 1, so Stop instances keep waiting.
            detectDependingStarts(AudioNode.AudioNodeType.Start);
            detectDependingStarts(AudioNode.AudioNodeType.Loop);
        }

        public bool AllDone()
        {
            for (int i = 0; i < nodeInstances.Count; ++i)
            {
                NodeInstance nodeData = nodeInstances[i];
                if (nodeData.state != NodeInstance.State.Done)
                    return false;
            }

            return true;
        }
        
        public bool update()
        {
            // An instance's update returns true on the frame it becomes Done; its type counter
            // then drops and the next phase may open. For example, with two Start nodes, the first
            // finishing leaves 1, and the second leaves 0, which starts the Loop instances.
            // Instances marked Done by other paths return false here and are not counted down.
            int doneCount = 0;
            for (int i = 0; i < nodeInstances.Count; ++i)
            {
                NodeInstance nodeData = nodeInstances[i];
                if (nodeData.update())
                {
                    counters[(int)nodeData.asset.type]--;
                    detectDependingStarts(nodeData.asset.type);
                }

                if (nodeData.done)
                {
                    ++doneCount;
                }
            }

            // With no node instances, 0 equals 0, so an empty handler is reported finished on its
            // first update.
            return doneCount == nodeInstances.Count;
        }

        protected void detectDependingStarts(AudioNode.AudioNodeType type)
        {
            // The phase chain is Start, then Loop, then Stop. Nothing follows Stop, and a phase
            // with unfinished instances blocks the next one.
            if (type == AudioNode.AudioNodeType.Stop) return;
            if (counters[(int)type] > 0) return;

            if (type == AudioNode.AudioNodeType.Start)
            {
                // When Start ends and there are no loop instances left, the Stop nodes start
                // directly.
                if (counters[(int)AudioNode.AudioNodeType.Loop] > 0)
                {
                    dependingStarts(AudioNode.AudioNodeType.Loop);
                }
                else
                {
                    dependingStarts(AudioNode.AudioNodeType.Stop);
                }
            }
            else if (type == AudioNode.AudioNodeType.Loop)
            {
                dependingStarts(AudioNode.AudioNodeType.Stop);
            }
        }

        protected void dependingStarts(AudioNode.AudioNodeType type)
        {
            bool forceDone = false;
            // In loop-only mode, any phase other than Loop is finished through realStop instead of
            // played, so a loop-only stop ends without playing the Stop nodes.
            if (onlyLoop)
            {
                if (type != AudioNode.AudioNodeType.Loop)
                {
                    forceDone = true;
                }
            }

            for (int i = 0; i < nodeInstances.Count; ++i)
            {
                NodeInstance nodeData = nodeInstances[i];
                if (nodeData.asset.type == type)
                {
                    if (!forceDone)
                    {
                        nodeData.dependencyStart();
                    }
                    else
                    {
                        nodeData.forceDoneState();
                    }
                }
            }
        }

        /// <summary>
        /// Called by NodeInstance.stop for Loop nodes so the Stop nodes start as soon as a stop is
        /// requested, while the loop may still be fading out.
        /// </summary>
        public void triggerDependencyStarts(AudioNode.AudioNodeType type)
        {
            dependingStarts(type);
        }

        public int countNodeInstances(AudioNode audioNode, bool notDoneOnly = false)
        {
            int n = 0;
            for (int i = 0; i < nodeInstances.Count; ++i)
            {
                NodeInstance nodeData = nodeInstances[i];
                if (nodeData.asset == audioNode)
                {
                    // notDoneOnly counts only instances in the Playing state.
                    if (!notDoneOnly || nodeData.state == NodeInstance.State.Playing)
                        n++;
                }
            }

            return n;
        }

        protected bool onlyLoop { get; set; }

        public void stop(bool onlyLoop)
        {
            // Overwrites the mode set in setup, so a loop-only stop changes how the Stop phase is
            // handled afterwards.
            this.onlyLoop = onlyLoop;

            for (int i = 0; i < nodeInstances.Count; ++i)
            {
                NodeInstance nodeData = nodeInstances[i];
                // Stop-type instances ignore this non-forced call and finish on their own; the
                // others enter the two-step stop in NodeInstance.stop.
                nodeData.stop();
            }
        }

        internal bool getAudioNodeLoopSharedSlotAndClip(AudioNode audioNode, ref AudioSlot sharedSlot, ref AudioClip sharedClip)
        {
            for (int i=0; i<nodeInstances.Count; ++i)
            {
                NodeInstance nodeData = nodeInstances[i];
                if (nodeData.asset == audioNode)
                {
                    AudioSlot candidateSlot;
                    AudioClip candidateClip;
                    nodeData.copySlotAndClip(out candidateSlot, out candidateClip);
                    // A candidate counts only while its slot is still reserved, so a loop joining
                    // later never attaches to a released slot.
                    if (null != candidateSlot && candidateSlot.isUsed)
                    {
                        sharedSlot = candidateSlot;
                        sharedClip = candidateClip;
                        return true;
                    }
                }
            }

            return false;
        }

        internal bool anyLoopPlaying()
        {
            for (int nodeInstanceIndex = 0; nodeInstanceIndex < nodeInstances.Count; ++nodeInstanceIndex)
            {
                NodeInstance nodeData = nodeInstances[nodeInstanceIndex];
                // True while any loop instance has not reached Done.
                if (nodeData.asset.type == AudioNode.AudioNodeType.Loop && !nodeData.done)
                    return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Plays one AudioNode for one handler: it waits for its phase and start delay, picks a clip
    /// and slot, then each frame applies fades, the duration limit, attenuation, pitch and volume
    /// until its slot is released.
    /// </summary>
    public class NodeInstance
    {
        public AudioNodesHandlerInternal handler { get; protected set; }
        public AudioNode asset { get; protected set; }
        public State state { get; protected set; }
        public bool done { get { return state == State.Done; } }

        protected AudioSlot	slot;

        /// <summary>
        /// Times are in seconds from Time.time; delayStart and timeDurationContraint are in
        /// milliseconds. timeSetup is reset by dependencyStart so the delay counts from when the
        /// phase opens.
        /// </summary>
        protected float timeSetup;
        protected float timeStart;
        /// <summary>
        /// Set at start and again when a fade-in completes; the duration constraint is measured
        /// from it.
        /// </summary>
        protected float timeFadeInDone;

        protected float timeDurationContraint;
        protected float timeStartFadeOut;
        protected float timeElapsed;
        /// <summary>
        /// Milliseconds, drawn in checkStartDelay and compared in tryStart.
        /// </summary>
        protected float delayStart;

        public enum State
        {
            WaitingForDependingNode,
            Playing,
            Done
        }

        public enum FadeState
        {
            /// <summary>
            /// None means no fade has been entered; this is the value for nodes without useFade.
            /// </summary>
            None,
            In,
            InDone,
            Out,
            OutDone
        }

        protected FadeState fadeState;

        protected bool started;
        /// <summary>
        /// Set by the first stop call; the next stop call performs the real stop.
        /// </summary>
        protected bool stopRequired;

        protected AudioClip clip;

        /// <summary>
        /// Volume before the preference and attenuation multipliers are applied; fades move it
        /// between 0 and asset.volume, and fadeOutStartVolume is its value when fade-out began.
        /// </summary>
        private float nodeVolume;
        private float fadeOutStartVolume;

        private float attenuationFactor = 1.0f;
        /// <summary>
        /// Frame in which attenuationFactor was last written; loop siblings that were already set
        /// this frame skip recomputation.
        /// </summary>
        private int attenuationFrame = -1;

        public void copySlotAndClip(out AudioSlot slot, out AudioClip clip)
        {
            slot = this.slot;
            clip = this.clip;
        }

        /// <summary>
        /// Maps t from 0 to 1 onto the time span of the curve's first and last keys. For example,
        /// with keys at 0 and 2, t = 0.25 evaluates the curve at 0.5. With fewer than two keys, the
        /// pitch is left as is.
        /// </summary>
        public void externalPitchCurveUpdate(float t)
        {
            if (!asset.usePitchCurve)
                return;

            if (null != slot && null != slot.source)
            {
                int nKeys = asset.pitchCurve.keys.Length;
                if (nKeys >= 2)
                {
                    float f0 = asset.pitchCurve.keys[0].time;
                    float f1 = asset.pitchCurve.keys[nKeys - 1].time;
                    float fv = Mathf.Lerp(f0, f1, t);
                    slot.source.pitch = asset.pitchCurve.Evaluate(fv);
                }
            }

        }

        public void setup(AudioNodesHandlerInternal handler, AudioNode asset, bool onlyLoop)
        {
            this.handler = handler;
            this.asset = asset;

            // Also the reference time for the start delay in tryStart.
            timeSetup = Time.time;

            nodeVolume = asset.volume;

            // For music, the fade settings are written onto the AudioNode asset itself, so every
            // instance of that node sees them.
            if (handler.asset.type == AudioNodes.Type.BackgroundMusic)
            {
                asset.useFade = true;
                asset.fadeInMs = Manager.audio.DefaultVolumes.DefaultMusicFadeInMs;
                asset.fadeOutMs = Manager.audio.DefaultVolumes.DefaultMusicFadeOutMs;
            }

            if (asset.useFade)
            {
                if (asset.type != AudioNode.AudioNodeType.Loop)
                {
                    goToFadeState(FadeState.In);
                }
                else
                {
                    // A loop fades in only when no sibling instance is holding the shared loop
                    // yet; an instance joining an already audible loop skips the fade-in. The
                    // instance itself registers later, in tryStart.
                    if (Manager.audio.audioNodeRefcounters.getRefCount(asset) == 0) // no playing sibbling : start fade
                        goToFadeState(FadeState.In);
                }
            }

            // Playing is the default; checkStartDelay may change it to WaitingForDependingNode.
            state = State.Playing;
            checkStartDelay();
            checkDurationConstraint();

            // The immediate update lets an undelayed Start node begin inside play, in the same
            // frame.
            update();
        }

        private void applyVolume()
        {
            // For example, a node volume of 0.8, an effects preference of 0.5 and an attenuation
            // of 0.5 give 0.2; the master volume is applied separately through
            // AudioListener.volume.
            slot.source.volume = nodeVolume * slot.volumeMultiplier * attenuationFactor;
        }

        /// <summary>
        /// Runs only when the node uses a pitch curve that is not driven from outside. Each mode
        /// produces t for externalPitchCurveUpdate: time times speed modulo 1 (speed 0.5 at 3 s
        /// gives 0.5), the attenuation factor itself, or the fade progress.
        /// </summary>
        private void updatePitchCurve()
        {
            if (asset.usePitchCurve)
            if (!asset.externalUpdateHandling)
            {
                switch (asset.pitchInternalHandlingMode)
                {
                    case AudioNode.PitchInternalHandlingMode.BasedOnInternalSpeed:
                        {
                            externalPitchCurveUpdate((Time.time * asset.internalUpdateSpeed)%1);
                        }
                        break;
                    
                    case AudioNode.PitchInternalHandlingMode.BasedOnAttenuation:
                        {
                            externalPitchCurveUpdate(attenuationFactor);
                        }
                        break;
                    
                    case AudioNode.PitchInternalHandlingMode.BasedOnFade:
                        {
                            // Fade-in maps to 0 to 0.5, a completed fade-in holds 0.5, and
                            // fade-out maps to 0.5 to 1; None and OutDone leave 0.
                            float f = 0;
                            switch (fadeState)
                            {
                                case FadeState.In:
                                    {
                                        // 0 - 1
                                        float percentProgress = 0;
                                        // For example, asset volume 0.8 with nodeVolume 0.4 gives
                                        // progress 0.5 and f = 0.25; the check avoids dividing by
                                        // zero.
                                        if (asset.volume != 0) percentProgress = nodeVolume/asset.volume;
                                        f = Mathf.Lerp(0.0f, 0.5f, percentProgress);
                                    }
                                    break;
                                case FadeState.InDone:
                                    f = 0.5f;
                                    break;
                                case FadeState.Out:
                                    {
                                        float percentProgress = 0;
                                        // For example, a fade-out from 0.6 now at 0.15 gives
                                        // progress 0.75 and f = 0.875.
                                        if (fadeOutStartVolume != 0) percentProgress = 1-nodeVolume/fadeOutStartVolume;
                                        f = Mathf.Lerp(0.5f, 1.0f, percentProgress);
                                    }
                                    break;
                            }

                            externalPitchCurveUpdate(f);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Non-loop nodes use their own source's distance on every call. Loop nodes compute once
        /// per frame: with several referencers, the nearest attenuation source among them decides,
        /// and the factor is written to all of them so the shared slot gets a single volume.
        /// </summary>
        public void updateAttenuation(bool bInit = false)
        {
            if (!asset.useAttenuation)
                return;

            if (null == handler.AttenuationSource)
                return;

            if (asset.type != AudioNode.AudioNodeType.Loop)
            {
                // don't manage when use by multiple start nodes
                float minDistance = handler.AttenuationSource.EvalutateDistance(asset);
                ForceAttenuationFactor(getAttenuationFactor(minDistance));

                return;
            }

            if (attenuationFrame >= Time.frameCount)
                return;

            // Stays at float.MaxValue when no sibling has an attenuation source, which yields the
            // far factor.
            float minDist = float.MaxValue;
            int refcount = Manager.audio.audioNodeRefcounters.getRefCount(asset);
            if (refcount > 1)
            {
                List<object> referencers = Manager.audio.audioNodeRefcounters.getReferencers(asset);
                
                for (int refIt=0; refIt<referencers.Count; ++refIt)
                {
                    NodeInstance sibbling = (NodeInstance)referencers[refIt];

                    if (sibbling.handler.AttenuationSource != null)
                    {
                        float distToSibbling = sibbling.handler.AttenuationSource.EvalutateDistance(asset);
                        if (distToSibbling < minDist)
                        {
                            minDist = distToSibbling;
                        }
                    }
                }
            }
            else
            {
                minDist = EvaluateAttenuationDistance();
            }

            float attenuation = getAttenuationFactor(minDist);

            if (refcount > 1)
            {
                List<object> referencers = Manager.audio.audioNodeRefcounters.getReferencers(asset);

                for (int refIt=0; refIt<referencers.Count; ++refIt)
                {
                    NodeInstance sibbling = (NodeInstance)referencers[refIt];
                    sibbling.ForceAttenuationFactor(attenuation);
                }
            }
            else
            {
                ForceAttenuationFactor(attenuation);
            }
        }

        private float getAttenuationFactor(float minDistance)
        {
            float fac = 1;

            // Below nearDistance the near factor applies, above farDistance the far factor
            // applies, and in between the factor is interpolated, optionally smoothed. For
            // example, with near 2, far 10 and factors 1 and 0.2, a distance of 6 gives percent
            // 0.5 and a linear factor of 0.6, before the level factor is applied.
            if (minDistance < asset.nearDistance)
            {
                fac = asset.nearAttenuationFactor;
            }
            else if (minDistance > asset.farDistance)
            {
                fac = asset.farAttenuationFactor;
            }
            else
            {
                float percent = (minDistance - asset.nearDistance) / (asset.farDistance - asset.nearDistance);
                if (asset.attenuationMode == AudioNode.AttenuationMode.SmoothSinus)
                    percent = MathfExt.Smooth(percent);
                fac = Mathf.Lerp(asset.nearAttenuationFactor, asset.farAttenuationFactor, percent);
            }

            return fac * Manager.audio.LevelAttenuationFactor;
        }

        public float EvaluateAttenuationDistance()
        {
            // float.MaxValue maps to farAttenuationFactor in getAttenuationFactor.
            if (!asset.useAttenuation || handler.AttenuationSource == null)
                return float.MaxValue;

            return handler.AttenuationSource.EvalutateDistance(asset);
        }

        public void ForceAttenuationFactor(float _factor)
        {
            attenuationFactor = _factor;
            // Stamping the frame is what lets later loop siblings skip updateAttenuation in the
            // same frame.
            attenuationFrame = Time.frameCount;
        }

        // must return true when node is totally done
        public bool update()
        {
            // Returns true only on the frame its slot is found released, whoever released it; that
            // is the transition the handler counts down. Started instances update fades and
            // limits, then attenuation, pitch and volume, so the volume reflects this frame's
            // values.
            if (state == State.Done)
                return false;

            if (started)
            {
                timeElapsed = Time.time - timeStart;

                checkFadeAndTimeConstraint();

                updateAttenuation();
                updatePitchCurve();
                applyVolume();
            }
            else
            {
                tryStart();
            }


            if (null != slot)
            {
                if (!slot.isUsed)
                {
                    slot = null;
                    state = State.Done;
                    return true;
                }
            }
            return false;
        }

        public void dependencyStart()
        {
            // Only a waiting instance is released; Playing or Done instances ignore the call.
            // Resetting timeSetup makes the start delay count from this moment.
            if (state == State.WaitingForDependingNode)
            {
                state = State.Playing;
                timeSetup = Time.time;
            }
        }

        protected void tryStart()
        {
            if (started)
                return;

            if (state == State.WaitingForDependingNode)
                return;

            // The delay is in milliseconds. For example, with 250 ms and a setup at 10.0 s, the
            // start happens on the first update at or after 10.25 s.
            if (delayStart > 0 && delayStart > (Time.time - timeSetup)*1000)
                return;

            started = true;

            timeStart = Time.time;
            timeFadeInDone = Time.time;

            // chooseClip may already have set slot to a shared loop slot, which chooseSlot then
            // keeps.
            if (null == slot)
                slot = chooseClipAndSlot();

            if (null != slot)
            {
                state = State.Playing;
                if (null != clip)
                {
                    int refCount;
                    // Loop instances register as referencers, and only the first one plays the
                    // clip; later ones join audio that is already running. Non-loop nodes always
                    // play their own clip.
                    if (asset.type == AudioNode.AudioNodeType.Loop)
                        refCount = Manager.audio.audioNodeRefcounters.increaseRefCount(asset, this);
                    else
                        refCount = 1;
                    if (refCount == 1)
                    {
                        playSlotClip();
                    }
                }
            }
            else
            {
                // Without a slot, a loop resets started and retries on its next update; a one-shot
                // node gives up and goes straight to Done.
                if (asset.type == AudioNode.AudioNodeType.Loop)
                {
                    started = false;
                }
                else
                {
                    state = State.Done;
                }
            }
        }

        protected void playSlotClip(bool bForce = false)
        {
            // Pitch is chosen before playback. When bForce is set (clip chaining), the loop flag
            // and volume are kept from the running sound.
            choosePitch();

            if (!bForce)
            {
                chooseLoop();
                checkVolume();
            }

            checkOffset();

            Manager.audio.playThisFrame(slot, clip, handler.asset);
        }

        public void stop(bool bForce = false)
        {
            // A non-forced stop is ignored by Stop-type nodes so they play to their end. The first
            // call only marks stopRequired, and for Loop nodes it also starts the Stop phase;
            // checkFadeAndTimeConstraint then fades out or ends. The second call performs the real
            // stop.
            if (!bForce)
            {
                if (asset.type == AudioNode.AudioNodeType.Stop)
                    return;
            }

            if (!stopRequired)
            {
                if (asset.type == AudioNode.AudioNodeType.Loop)
                {
                    handler.triggerDependencyStarts(AudioNode.AudioNodeType.Stop);
                }
                stopRequired = true;
            }
            else
            {
                realStop();
            }
        }

        private void realStop()
        {
            if (null != slot)
            {
                // A shared loop slot is released only when the last referencer leaves; earlier
                // leavers just unregister.
                if (asset.type == AudioNode.AudioNodeType.Loop)
                {
                    int refCount = Manager.audio.audioNodeRefcounters.decreaseRefCount(asset, this);
                    if (refCount == 0)
                    {
                        slot.release();
                    }
                }
                else
                {
                    slot.release();
                }
            }
            // Set directly, so update returns false from now on and the handler counter is not
            // decreased for this instance.
            state = State.Done;
        }

        protected void goToFadeState(FadeState nextFadeState)
        {
            // Re-entering the same state does nothing, so fade-out timing and its start volume are
            // captured once. Fade-out starts from the current volume, so a stop during fade-in
            // fades out from a partial level.
            if (fadeState != nextFadeState)
            {
                switch (nextFadeState)
                {
                    case FadeState.Out:
                        timeStartFadeOut = Time.time;
                        fadeOutStartVolume = nodeVolume;
                        break;

                    case FadeState.InDone:
                        timeFadeInDone = Time.time;
                        break;
                }
                fadeState = nextFadeState;
            }
        }

        protected void checkFadeAndTimeConstraint()
        {
            if (asset.useFade)
            {
                switch (fadeState)
                {
                    case FadeState.In:
                        {
                            float percent;
                            if (asset.fadeInMs > 0)
                            {
                                // For example, with fadeInMs 500 and 250 ms elapsed, percent is
                                // 0.5 on a linear fade, which gives half of asset.volume; a zero
                                // duration jumps straight to full volume.
                                float ms = (Time.time - timeStart) * 1000;
                                percent = Mathf.Clamp(ms / asset.fadeInMs, 0.0f, 1.0f);
                                if (!asset.linearFade)
                                {
                                    percent = MathfExt.Smooth(percent);
                                }
                            }
                            else
                            {
                                percent = 1.0f;
                            }

                            nodeVolume = Mathf.Lerp(0, asset.volume, percent);
                            if (percent >= 1)
                                goToFadeState(FadeState.InDone);
                        }
                        break;

                    case FadeState.Out:
                        {
                            float percent;
                            if (asset.fadeOutMs > 0)
                            {
                                float ms = (Time.time - timeStartFadeOut) * 1000;
                                percent = Mathf.Clamp(ms / asset.fadeOutMs, 0.0f, 1.0f);
                                if (!asset.linearFade)
                                {
                                    percent = MathfExt.Smooth(percent);
                                }
                            }
                            else
                            {
                                percent = 1.0f;
                            }

                            // Interpolates from the volume at fade-out start down to 0, measured
                            // from timeStartFadeOut.
                            nodeVolume = Mathf.Lerp(fadeOutStartVolume, 0, percent);
                            
                            if (percent >= 1)
                                goToFadeState(FadeState.OutDone);
                        }
                        break;

                    case FadeState.OutDone:
                        {
                            // stopRequired is already set by the time fade-out completes, so this
                            // call performs the real stop.
                            stop();
                        }
                        break;
                }
            }

            if (asset.useDurationConstraint)
            {
                // For example, with a constraint of 2000 ms and a fade-in finished at 5.0 s, the
                // stop is requested from 7.0 s on.
                float ms = (Time.time - timeFadeInDone)*1000.0f;
                if (ms >= timeDurationContraint)
                {
                    if (!stopRequired)
                        stop();
                }
            }

            if (stopRequired)
            {
                if (asset.useFade)
                {
                    // With fades, the stop becomes a fade-out that is entered once.
                    if (fadeState != FadeState.OutDone)
                        goToFadeState(FadeState.Out);
                }
                else
                {
                    // Without fades, the stop is immediate: this second stop call goes to
                    // realStop.
                    state = State.Done;
                    stop();
                }
            }
        }

        protected AudioSlot chooseClipAndSlot()
        {
            // The clip is chosen first because chooseClip may assign the shared loop slot that
            // chooseSlot then keeps.
            clip = chooseClip();
            return chooseSlot();
        }

        protected AudioClip chooseClip(bool _bDoNotConsiderSharedLoop = false)
        {
            AudioClip chosenClip = null;

            if (asset.clips.Length > 0)
            {
                int index = 0;
                // Random modes avoid repeating the last index, Sequential advances with
                // wrap-around (last index 2 of 3 clips gives 0), and any other mode uses index 0.
                // LastClipID is stored on the asset, so all instances of the node share it.
                if (asset.clipSelectionMode == AudioNode.ClipSelectionMode.RandomNoRepeat ||
                    asset.clipSelectionMode == AudioNode.ClipSelectionMode.RandomNoRepeatEachLoop)
                {
                    index = RandomExt.RandomNoImmediateRepeat(asset.LastClipID, 0, asset.clips.Length);
                }
                else if (asset.clipSelectionMode == AudioNode.ClipSelectionMode.Sequential)
                {
                    index = (asset.LastClipID + 1) % asset.clips.Length;
                }
                asset.LastClipID = index;

                chosenClip = asset.clips[index];

                // A loop joins a sibling's running slot and clip unless called while chaining
                // clips; the slot is set here because the pitch is chosen after this.
                if (!_bDoNotConsiderSharedLoop && asset.type == AudioNode.AudioNodeType.Loop)
                {
                    AudioSlot sharedSlot;
                    AudioClip sharedClip;
                    Manager.audio.getAudioNodeLoopSharedSlotAndClip(asset, out sharedSlot, out sharedClip);
                    if (null != sharedSlot)
                    {
                        // choose slot and clip NOW !
                        // the reason we do that is because the pitch will be evaluated after
                        slot = sharedSlot;
                        chosenClip = sharedClip;
                        if (!slot.source.enabled)
                        {
                            Debug.LogWarning("Reacticate the slot !");
                        }
                    }
                }
                else
                {
                    // When the chosen clip already started this frame, the scan keeps the last
                    // other clip that has not; if none is found, the result is null and nothing
                    // plays.
                    if (Manager.audio.isPlayingThisFrame(chosenClip))
                    {
                        AudioClip firstRestore = chosenClip;
                        chosenClip = null;
                        for (int i=0; i<asset.clips.Length; ++i)
                        {
                            AudioClip other = asset.clips[i];
                            if (other != firstRestore && Manager.audio.isPlayingThisFrame(other) == false)
                            {
                                chosenClip = other;
                            }
                        }
                    }
                }
            }
            else
            {
                // A node with no clips yields null, and tryStart then finds no slot.
                chosenClip = null;
            }

            return chosenClip;
        }

        protected AudioSlot chooseSlot()
        {
            // A shared loop slot already in place is kept; a new slot is requested only when there
            // is a clip and no slot.
            AudioSlot chosenSlot = slot;

            if (null != clip)
            {
                if (null == chosenSlot)
                {
                    // The pool is chosen by the type of the handler's asset: effects for Sfx,
                    // music otherwise.
                    chosenSlot = Manager.audio.requestSlot(handler.asset.type == AudioNodes.Type.Sfx);

                    if (null != chosenSlot)
                    {
                        if (asset.type == AudioNode.AudioNodeType.Loop)
                        {
                            // A loop with several clips in Sequential or RandomNoRepeatEachLoop
                            // mode registers the chaining callback, which turns looping off so
                            // each clip ends and the next one is picked.
                            if (asset.clips.Length > 1)
                            {
                                if (asset.clipSelectionMode == AudioNode.ClipSelectionMode.Sequential ||
                                    asset.clipSelectionMode == AudioNode.ClipSelectionMode.RandomNoRepeatEachLoop)
                                {
                                    chosenSlot.registerOnLoopDone(new AudioManager.AudioSlot.OnLoopDone(onLoopDoneCallback));
                                }
                            }
                        }
                    }
                }
            }

            return chosenSlot;
        }

        protected void onLoopDoneCallback()
        {
            // Skips the shared-loop lookup and replays with bForce so the current loop setting and
            // volume carry over.
            clip = chooseClip(true);
            playSlotClip(true);
        }

        protected int findClipIndex(AudioClip clipToFind)
        {
            // Returns -1 when the clip is not in the node's list.
            for (int i = 0; i < asset.clips.Length; ++i)
            {
                AudioClip clip = asset.clips[i];
                if (clip == clipToFind)
                    return i;
            }
            return -1;
        }

        protected void chooseLoop()
        {
            // Goes through AudioSlot.loop, which keeps looping off while a chaining callback is
            // registered.
            slot.loop = (asset.type == AudioNode.AudioNodeType.Loop);
        }

        protected void choosePitch()
        {
            float f=0;
            if (asset.usePitchCurve)
            {
                // With a pitch curve, the curve is sampled at time times speed modulo 1 when
                // externalUpdateHandling is set, or at its start otherwise; without a curve, a
                // random value between pitchMin and pitchMax is used.
                if (asset.externalUpdateHandling)
                {
                    f = asset.pitchCurve.Evaluate((Time.time * asset.internalUpdateSpeed) % 1);
                }
                else
                {
                    f = asset.pitchCurve.Evaluate(0);
                }
            }
            else
            {
                f = Mathf.Lerp(asset.pitchMin, asset.pitchMax, UnityEngine.Random.value);
            }

            // A pitch whose square is below 0.001 is replaced by 1. For example, 0.02 squares to
            // 0.0004 and becomes 1.
            if (f*f < 0.001f)
            {
                f = 1;
            }

            slot.source.pitch = f;
        }

        protected void checkVolume()
        {
            if (asset.useFade)
            {
                // A fading node starts silent, and checkFadeAndTimeConstraint raises the volume
                // from the start time.
                nodeVolume = 0;
            }
            else
            {
                nodeVolume = asset.volume;
            }

            // Applied at once so the first audible frame already has attenuation and volume set.
            updateAttenuation(true);
            applyVolume();
        }

        protected void checkStartDelay()
        {
            if (asset.useDelay)
            {
                // With a delay, only Stop nodes wait for their phase; Start and Loop nodes only
                // wait for the delay. Without a delay, every non-Start node waits for its phase.
                delayStart = UnityEngine.Random.Range(asset.delayStartRange1Ms, asset.delayStartRange2Ms);
                if (asset.type == AudioNode.AudioNodeType.Stop)
                {
                    state = State.WaitingForDependingNode;
                }
            }
            else
            {
                if (asset.type != AudioNode.AudioNodeType.Start)
                {
                    state = State.WaitingForDependingNode;
                }
            }
        }

        protected void checkDurationConstraint()
        {
            if (asset.useDurationConstraint)
            {
                // A random duration in milliseconds between the two range ends, drawn once per
                // instance.
                timeDurationContraint = Mathf.Lerp(asset.durationConstraintRange1Ms, asset.durationConstraintRange2Ms, UnityEngine.Random.value);
            }
        }

        protected void checkOffset()
        {
            if (asset.useOffset)
            {
                // Converts the millisecond range into fractions of the clip length, picks a random
                // point between them and turns it into samples. For example, a 2 s clip at 44100
                // Hz has 88200 samples; a range of 500 to 1000 ms gives 0.25 to 0.5, and a random
                // value of 0.5 gives 0.375, or 33075 samples.
                float sampleLength = clip.length * 1000.0f;
                float rangeP1 = Mathf.Clamp(asset.offsetStartRange1Ms / sampleLength, 0.0f, 1.0f);
                float rangeP2 = Mathf.Clamp(asset.offsetStartRange2Ms / sampleLength, 0.0f, 1.0f);
                int totalSamples = clip.samples;
                int offsetSamples = (int)(totalSamples * Mathf.Lerp(rangeP1, rangeP2, UnityEngine.Random.value));
                slot.source.timeSamples = offsetSamples;
            }
            else
            {
                slot.source.timeSamples = 0;
            }
        }

        public void forceDoneState()
        {
            // Ends the node at once, without a fade or the two-step stop.
            realStop();
        }
    }

    #endregion

}
