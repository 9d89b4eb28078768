// Told when Psychobot takes a shock.
public interface IPsychobotShockListerner
{
	/// <summary>
	/// Receives the Psychobot that took the shock.
	/// </summary>
	void OnShock(Psychobot _psy);
}
