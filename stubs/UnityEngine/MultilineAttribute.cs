// Stand-in for Unity's UnityEngine.MultilineAttribute: edits a string field on several lines.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public sealed class MultilineAttribute : Attribute
	{
	}
}
