/// <summary>
/// A mutable integer 2D coordinate with in-place set, component comparison and a shared zero value.
/// </summary>
public struct Point2
{
	public int x;
	public int y;
	private static Point2 _zero = new Point2(0, 0);
	public Point2(int _x, int _y)
	{
		this.x = _x;
		this.y = _y;
	}
	public bool isEqual(int _x, int _y)
	{
		return this.x == _x && this.y == _y;
	}
	public void set(int _x, int _y)
	{
		this.x = _x;
		this.y = _y;
	}
	
	static public Point2 zero{get{return _zero;}}
}
