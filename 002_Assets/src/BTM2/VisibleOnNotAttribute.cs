using System;

// Inspector hint: the field is shown only while the named bool member of its object is false.
[AttributeUsage(AttributeTargets.Field)]
public class VisibleOnNotAttribute : Attribute
{
	public readonly string member;

	public VisibleOnNotAttribute(string _member)
	{
		member = _member;
	}
}
