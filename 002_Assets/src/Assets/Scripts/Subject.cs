// Keeps observers and tells them when a subject changes.
public interface Subject<T>
{
	/// <summary>
	/// Observers registered here are the ones NotifyObservers calls.
	/// </summary>
	void RegisterObserver(Observer<T> _observer);
	void UnregisterObserver(Observer<T> _observer);
	void NotifyObservers(T _subject);
}
