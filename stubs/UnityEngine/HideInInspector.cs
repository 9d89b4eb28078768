// Stand-in for Unity's UnityEngine.HideInInspector: hides a field from the editor.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute
	{
	}
}
