/*
 * Plays Unity legacy Animation clips through serializable node descriptions and can report,
 * through a single delegate, when a watched node stops playing. AnimationNode carries a clip plus
 * the wrap mode, layer, blend mode, speed and mixing transform that it writes onto the clip's
 * AnimationState when it is played or queued. UberNode groups intro, loop and outro nodes: playing
 * one starts the intro and queues the loop, and a later Stop with a StopMode decides how the loop
 * ends. A done-callback is polled by checkCallback, which is registered with Manager.update while
 * a callback is pending and unregistered once the callback has fired.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

public class AnimationPlayerBase : MonoBehaviour
{
    //-------------------------------------------------------------------------------------------------
    [Serializable]
    public class AnimationNode
    {
        public AnimationClip										clip;
        public float												speed                   = 1;
        public WrapMode												wrapMode;
        public int													layer;
        public PlayMode												playMode;
        public AnimationBlendMode									blendMode;
        public Transform											mixingTransform;

        /// <summary>
        /// Holds the last state configured by setup and the sense it used. setup skips all work
        /// when both match, so edits to the node's fields apply only after ResetState or after a
        /// different state arrives.
        /// </summary>
        private AnimationState										m_state;
        private AnimSense											m_animSense;

        internal void Play(Animation _animation, bool _bForceStopAll = false, AnimSense _animSense = AnimSense.Default)
        {
			_animation.Play(clip.name, _bForceStopAll ? PlayMode.StopAll : playMode);
			setup(_animation, _animation[clip.name], _animSense);
        }

        internal bool IsPlaying(Animation _animation)
        {
            return (clip != null && _animation[clip.name].enabled);
        }

        internal void PlayQueued(Animation _animation, [Optional, DefaultParameterValue(QueueMode.CompleteOthers)]QueueMode _queueMode)
        {
			AnimationState state = _animation.PlayQueued(clip.name, _queueMode, playMode);
			setup(_animation, state);
		}

		public AnimationState state { get { return m_state; } }

		public void ResetState()
		{
			m_state = null;
			m_animSense = AnimSense.Default;
		}

		private void setup(Animation _animation, AnimationState _state, AnimSense _animSense = AnimSense.Default)
		{
			// Nothing to change, do not mess with the animation
			if (_state == m_state && m_animSense == _animSense)
				return;

			m_state = _state;
			m_animSense = _animSense;

			_state.wrapMode			= wrapMode;
			_state.layer			= layer;
			_state.blendMode		= blendMode;
			_state.speed			= speed;

			// Backward negates the configured speed, so 1 becomes -1, and starts at normalizedTime
			// 1 so the clip runs back to its start; Forward starts at 0. Sample applies that pose
			// at once.
			if(_animSense == AnimSense.Backward)
				_state.speed *= -1;
			
			if(_animSense != AnimSense.Default)
			{
				state.normalizedTime = _animSense == AnimSense.Forward ? 0 : 1;
				_animation.Sample();
			}

			if (mixingTransform)
				_state.AddMixingTransform(mixingTransform);
		}

		public override string ToString()
		{
			return clip.name;
		}

		/// <summary>
		/// Lets a node be passed wherever a clip name string is expected, as in the Animation.Stop
		/// calls below.
		/// </summary>
		public static implicit operator string(AnimationNode _node)
		{
			return _node.clip.name;
		}
	}

	[Serializable]
	public class UberNode
	{
		public AnimationNode nodeIn;
		public AnimationNode nodeLoop;
		public AnimationNode nodeOut;
	}

	public new Animation			animation;

	public enum AnimSense
	{
		Default,
		Forward,
		Backward
	}

	// Delegates
	public delegate void OnAnimDone();

	/// <summary>
	/// Only one pending callback and watched node exist at a time; a new addCallback replaces any
	/// earlier pair.
	/// </summary>
	private OnAnimDone				animDoneCallback;
	private AnimationNode			nodeToWatchForCallback;

	private UberNode				lastUberNodePlayed;

	/// <summary>
	/// Unregisters so Manager.update no longer calls checkCallback on a destroyed component.
	/// </summary>
	void OnDestroy()
	{
		unregisterUpdateCallback();
	}
	
	public void Play(AnimationNode _node, bool _bCutIfAlreadyPlaying = false, OnAnimDone _animDoneCallback = null, bool _bForceStopAll = false, AnimSense _animSense = AnimSense.Default)
	{
	    if (_bCutIfAlreadyPlaying == true && IsPlaying(_node))
	    {
	        Stop(_node);
	    }

        _node.Play(animation, _bForceStopAll, _animSense);

	    if(_animDoneCallback != null)
			addCallback(_node, _animDoneCallback);
    }

    private void addCallback(AnimationNode _node, OnAnimDone _callback)
    {
		nodeToWatchForCallback = _node;
		animDoneCallback = _callback;

		registerUpdateCallback();
	}
	
	private void checkCallback()
	{
		if (animDoneCallback != null && !IsPlaying(nodeToWatchForCallback))
		{
			// The field is cleared before the callback is invoked, so the callback may start
			// another Play with its own callback. That new callback then keeps checkCallback
			// registered.
			OnAnimDone callback = animDoneCallback;
			animDoneCallback = null;
			callback();
		}

		if (animDoneCallback == null)
		{
			nodeToWatchForCallback = null;

			unregisterUpdateCallback();
		}
	}

    public bool IsPlaying(AnimationNode _node)
    {
        return _node.IsPlaying(animation);
    }
    
    public void PlayQueued(AnimationNode _node, [Optional, DefaultParameterValue(QueueMode.CompleteOthers)]QueueMode _queueMode)
    {
		_node.PlayQueued(animation, _queueMode);
    }
    
    public void Stop(AnimationNode _node)
    {
		animation.Stop(_node);
	}

	public void StopAll()
	{
		foreach(AnimationState state in animation)
		{
			if(state.enabled)
				animation.Stop(state.name);
		}
	}

	public void DebugDisplayPlayingAnim()
	{
		foreach (AnimationState state in animation)
		{
			Debug.Log((state.enabled ? "+" : "-") + " " + state.name + " is " + state.enabled);
		}
	}

	private void registerUpdateCallback()
	{
		Manager.update.register(checkCallback);
	}

	private void unregisterUpdateCallback()
	{
		Manager.update.unregister(checkCallback);
	}


	// -----
	public void Play(UberNode _node)
	{
		lastUberNodePlayed = _node;

		// Mutates the nodes so the intro plays once and the loop repeats. The loop is queued, by
		// default to start after the intro completes.
		_node.nodeIn.wrapMode = WrapMode.Once;
		_node.nodeLoop.wrapMode = WrapMode.Loop;

		Play(_node.nodeIn);
		PlayQueued(_node.nodeLoop);
	}

	public void StopLastUberNode(StopMode _mode = StopMode.FinishLoopAndPlayOut)
	{
		if (lastUberNodePlayed == null)
			return;

		Stop(lastUberNodePlayed, _mode);
	}

	public void Stop(UberNode _uber, StopMode _mode)
	{
		switch (_mode)
		{
			// Switching the loop's live state to Once lets the current cycle finish instead of
			// repeating.
			case StopMode.FinishLoop:
				_uber.nodeLoop.state.wrapMode = WrapMode.Once;
				break;
			case StopMode.FinishLoopAndPlayOut:
				_uber.nodeLoop.state.wrapMode = WrapMode.Once;
				PlayQueued(_uber.nodeOut);
				break;
			case StopMode.PlayOut:
				Play(_uber.nodeOut);
				break;
			case StopMode.Interrupt:
				animation.Stop(_uber.nodeLoop);
				break;
			default:
				throw new ArgumentOutOfRangeException("_mode");
		}


		lastUberNodePlayed = null;
	}
}
