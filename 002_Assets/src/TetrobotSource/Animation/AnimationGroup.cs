/*
 * Wraps legacy Animation clips so they can be played, reversed, snapped and timed as units.
 * AnimationNode drives one clip on one Animation component. AnimationGroup plays its nodes
 * together and reports the longest non-looping length. AnimationGroupWithDelay turns that length
 * plus a delay into waits for coroutines. A node's own reverse flag flips every requested
 * direction, and its length follows the speed of the direction last played.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class AnimationNode
{
	public Animation animation;
	public AnimationClip clip;
	public int layer;
	public bool reverse;
	private bool isPlayingReverse;
	public float speed = 1;
	public float reverseSpeed = 1;

	public float length
	{
		// Seconds at the last played direction's speed; e.g. a 2 s clip at speed 2 lasts 1 s.
		// Before any play, the forward speed is used.
		get { return clip.length / (isPlayingReverse ? reverseSpeed : speed); }
	}

	public void play(bool _reverse = false, bool _instant = false)
	{
		AnimationState state = animation[clip.name];
		state.wrapMode = clip.wrapMode;
		state.layer = layer;

		// XOR: a node flagged reverse plays backward on a forward request and forward on a reverse
		// request.
		_reverse ^= reverse;
		isPlayingReverse = _reverse;
		state.speed = _reverse ? -reverseSpeed : speed;

		// a reversed animation that has not started yet must begin from its end
		if (_reverse && state.normalizedTime < float.Epsilon)
			state.normalizedTime = 1;

		animation.Play(clip.name);

		// Instant play jumps to the end point of the chosen direction, 0 when reversed and 1
		// otherwise, and samples so the pose applies at once.
		if (_instant)
		{
			state.normalizedTime = _reverse ? 0 : 1;
			animation.Sample();
		}
	}

	public void stop(StopMode _mode)
	{
		switch (_mode)
		{
		// FinishLoop only switches the clip to play once, letting it run out instead of looping
		// again; Interrupt stops it on the spot.
		case StopMode.FinishLoop:
			AnimationState state = animation[clip.name];
			state.wrapMode = WrapMode.Once;
			break;
		case StopMode.Interrupt:
			animation.Stop(clip.name);
			break;
		default:
			throw new ArgumentOutOfRangeException("_mode");
		}
	}

	public void goToStart()
	{
		// Instant reversed play; for a node flagged reverse the flag flips it, so it lands at
		// normalizedTime 1.
		play(true, true);
	}

	public void goToEnd()
	{
		play(false, true);
	}

	public override string ToString()
	{
		return "{0} - {1}".format(animation ? animation.name : "null", clip ? clip.name : "null");
	}

	/// <summary>
	/// True only when both the Animation and the clip are set; AnimationSequenceNode uses this to
	/// choose between node and sub-sequence.
	/// </summary>
	public static implicit operator bool(AnimationNode _this)
	{
		return _this.animation && _this.clip;
	}
}

[System.Serializable]
public class AnimationGroup
{
	[SerializeField]
	private AnimationNode[] items;

	public AnimationNode[] nodes
	{
		get { return items; }
	}

	// looping clips don't count in the group length
	public float length
	{
		get
		{
			float result = 0;
			foreach (AnimationNode node in nodes)
			{
				if (node.clip.wrapMode == WrapMode.Loop)
					continue;
				// e.g. nodes of 1 s, 3 s and a looping 5 s clip give 3 s; an empty group gives 0.
				result = Mathf.Max(result, node.length);
			}
			return result;
		}
	}

	public void play(bool _reverse = false, bool _instant = false)
	{
		foreach (AnimationNode node in nodes)
		{
			node.play(_reverse, _instant);
		}
	}

	public void stop(StopMode _mode)
	{
		foreach (AnimationNode node in nodes)
		{
			node.stop(_mode);
		}
	}

	public void goToStart()
	{
		foreach (AnimationNode node in nodes)
		{
			node.goToStart();
		}
	}

	public void goToEnd()
	{
		foreach (AnimationNode node in nodes)
		{
			node.goToEnd();
		}
	}

	public bool isPlaying
	{
		// Checks whether each node's Animation component is playing anything, not only that node's
		// clip.
		get { return nodes.Any(node => node.animation.isPlaying); }
	}
}

[System.Serializable]
public class AnimationGroupWithDelay : AnimationGroup
{
	public bool waitForEnd;
	public float delay;

	public WaitForSeconds playAndWait(bool _reverse = false)
	{
		play(_reverse);
		return wait();
	}

	public IEnumerator playCoroutine(bool _reverse = false)
	{
		play(_reverse);
		yield return wait();
	}

	private WaitForSeconds wait()
	{
		// e.g. delay 0.5 with waitForEnd and a 2 s group length waits 2.5 s.
		float duration = delay;
		if (waitForEnd)
			duration += length;
		return new WaitForSeconds(duration);
	}

	// plays the nodes reversed so that they all end at the same time
	public IEnumerator playReversedCoroutine()
	{
		if (nodes.Length == 0)
			yield break;

		// A sorted clone keeps the serialized node order intact; the negated compare puts the
		// longest node first.
		AnimationNode[] nodesByLength = (AnimationNode[])nodes.Clone();
		Array.Sort(nodesByLength, (_a, _b) => -_a.length.CompareTo(_b.length));

		AnimationNode n0 = nodesByLength[0];
		n0.play(true);

		// Each next node starts after the length gap to the previous one, so all end together;
		// e.g. lengths 3, 2 and 0.5 start at 0, 1 and 2.5 s and all end at 3 s.
		for (int i = 1; i < nodesByLength.Length; ++i)
		{
			AnimationNode n1 = nodesByLength[i];
			yield return new WaitForSeconds(n0.length - n1.length);
			n1.play(true);
			n0 = n1;
		}

		// This final wait counts from the start of the shortest node, not from the first.
		yield return wait();
	}
}
