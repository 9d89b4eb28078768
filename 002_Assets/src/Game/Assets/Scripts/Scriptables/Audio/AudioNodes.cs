/*
 * Audio asset holding a list of AudioNodes, tagged as sound effect or background music, with
 * queries that scan the nodes. A null list answers false.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AudioNodes : AudioNodesBase
{
	public enum	Type
	{
		Sfx,
		BackgroundMusic
	}
	public Type type;
	public List<AudioNode> nodes;

	public bool hasLoop
	{
		get 
		{
			if(nodes == null)
			{
				return false;
			}
			for(int nodeIndex = 0; nodeIndex < nodes.Count; ++nodeIndex)
			{
				AudioNode node = nodes[nodeIndex];
				if(node.type == AudioNode.AudioNodeType.Loop)
				{
					return true;
				}
			}

			return false;
		}
	}

	/// <summary>
	/// True when any node uses its pitch curve with externalUpdateHandling equal to the argument.
	/// </summary>
	public bool usePitchCurve(bool _withExternalUpdate)
	{
		if(nodes == null)
		{
			return false;
		}
		for(int nodeIndex = 0; nodeIndex < nodes.Count; ++nodeIndex)
		{
			AudioNode node = nodes[nodeIndex];
			if(node.usePitchCurve == true && _withExternalUpdate == node.externalUpdateHandling)
			{
				return true;
			}
		}

		return false;
	}
}
