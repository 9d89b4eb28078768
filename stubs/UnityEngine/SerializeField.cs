// Stand-in for Unity's UnityEngine.SerializeField: marks a private field as saved with its object.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}
}
