// Stand-in for Unity's UnityEngine.ExecuteInEditMode: runs a behaviour in the editor too.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute
	{
	}
}
