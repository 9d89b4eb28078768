using System;

// Inspector hint: the field is shown only while the named bool member of its object has the given value.
[AttributeUsage(AttributeTargets.Field)]
public class VisibleOnAttribute : Attribute
{
	public readonly string member;
	public readonly bool value;

	public VisibleOnAttribute(string _member, bool _value = true)
	{
		member = _member;
		value = _value;
	}
}
