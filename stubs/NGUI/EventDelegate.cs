// Stand-in for NGUI's EventDelegate: a callback held in a widget's event list.
using System.Collections.Generic;

public class EventDelegate
{
	public delegate void Callback();

	Callback m_callback;

	public EventDelegate(Callback call)
	{
		m_callback = call;
	}

	public void Execute()
	{
		if (m_callback != null)
			m_callback();
	}

	// Adds the callback unless the list holds it already.
	public static EventDelegate Add(List<EventDelegate> list, Callback callback)
	{
		foreach (EventDelegate del in list)
			if (del.m_callback == callback)
				return del;
		EventDelegate added = new EventDelegate(callback);
		list.Add(added);
		return added;
	}

	// Runs every callback of the list; a copy, so a callback may change the list.
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null)
			return;
		foreach (EventDelegate del in list.ToArray())
			del.Execute();
	}
}
