/*
 * Plays animation nodes or nested sequences one after another in a coroutine on a caller-supplied
 * MonoBehaviour. Each AnimationSequenceNode starts its node or sub-sequence and returns what the
 * sequence yields before the next step. That is a wait of delay (plus the node length with
 * waitForEnd), the sub-sequence's coroutine, or null to move on in the same frame.
 */
using System.Collections;
using UnityEngine;

[System.Serializable]
public class AnimationSequenceNode
{
	public AnimationNode node;
	public AnimationSequence subSequence;
	public bool waitForEnd;
	public float delay;

	public YieldInstruction play(MonoBehaviour _coroutineHolder)
	{
		// A node with both Animation and clip set takes priority; otherwise subSequence is used.
		if (node)
		{
			node.play();

			float duration = delay;
			if (waitForEnd)
				duration += node.length;

			if (duration > 0)
				return new WaitForSeconds(duration);
			return null;
		}

		// With waitForEnd, a wrapper coroutine yields the whole sub-sequence and then the delay;
		// e.g. delay 1 waits for the sub-sequence plus 1 s.
		if (waitForEnd)
			return _coroutineHolder.StartCoroutine(playSubSequenceCoroutine(_coroutineHolder));

		subSequence.play(_coroutineHolder);
		if (delay > 0)
			return new WaitForSeconds(delay);
		return null;
	}

	private IEnumerator playSubSequenceCoroutine(MonoBehaviour _coroutineHolder)
	{
		yield return subSequence.play(_coroutineHolder);
		yield return new WaitForSeconds(delay);
	}

	public void goToStart()
	{
		if (node)
			node.goToStart();
		else
			subSequence.goToStart();
	}

	public void goToEnd()
	{
		if (node)
			node.goToEnd();
		else
			subSequence.goToEnd();
	}
}

[System.Serializable]
public class AnimationSequence
{
	public AnimationSequenceNode[] nodes;

	public Coroutine play(MonoBehaviour _coroutineHolder)
	{
		return _coroutineHolder.StartCoroutine(playCoroutine(_coroutineHolder));
	}

	private IEnumerator playCoroutine(MonoBehaviour _coroutineHolder)
	{
		foreach (AnimationSequenceNode node in nodes)
		{
			YieldInstruction yieldInstruction = node.play(_coroutineHolder);
			if (yieldInstruction != null)
				yield return yieldInstruction;
		}
	}

	public void goToStart()
	{
		foreach (AnimationSequenceNode node in nodes)
		{
			node.goToStart();
		}
	}

	public void goToEnd()
	{
		foreach (AnimationSequenceNode node in nodes)
		{
			node.goToEnd();
		}
	}
}
