/*
 * Attribute holding an integer enumID set by its constructor; subclasses may change it.
 */
using System;

public class AutogenEnum : Attribute
{
	public AutogenEnum(int _enumID) { enumID = _enumID; }

	public int								enumID { get; protected set; }
}
