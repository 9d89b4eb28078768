using System;

// What the editor reads from the attributes that mark editable members.
public interface IAttributeProperty
{
	string Friendly { get; }
	string FriendlyEditor { get; }
	string Desc { get; }
	bool Visible { get; }
	bool Save { get; }
	/// <summary>
	/// Type of the filter that decides whether the marked member is shown.
	/// </summary>
	Type FilterType { get; }
	int DisplayIndex { get; }
	string DisplayRoot { get; }
}
