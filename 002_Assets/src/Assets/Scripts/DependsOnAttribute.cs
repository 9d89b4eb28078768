using System;

// Inspector hint: the field matters only while the named bool member of its object is true;
// the mode says whether the field is then hidden or only shown as disabled.
[AttributeUsage(AttributeTargets.Field)]
public class DependsOnAttribute : Attribute
{
	public enum Mode
	{
		Visibility,	// hidden while the member is false
		State,		// shown, but disabled while the member is false
	}

	public readonly string member;
	public readonly Mode mode;

	public DependsOnAttribute(string _member, Mode _mode = Mode.Visibility)
	{
		member = _member;
		mode = _mode;
	}
}
