using System;

// An object whose state the rewind saves each frame and loads back.
public interface IArchivable
{
	bool useArchive { get; }
	Type archiveType { get; }
	/// <summary>
	/// Only summed for the debug log; a target counts as saved when this is above 0.
	/// </summary>
	int sizeOf { get; }
	object Save();
	void PreLoad();
	void Load(object _frame);
	void Pause();
	void Unpause();
}
