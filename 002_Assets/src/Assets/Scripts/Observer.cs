// Told by a subject when it changes.
public interface Observer<T>
{
	void Notify(T _subject);
}
