/*
 * Empty common base type for audio assets; tracklist items refer to their tracks through it.
 */
using UnityEngine;

public class AudioNodesBase : BaseScriptableObjectDependency
{
	
}
