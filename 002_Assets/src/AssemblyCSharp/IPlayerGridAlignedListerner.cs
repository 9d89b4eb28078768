// Told when the player stops aligned on a grid cell.
public interface IPlayerGridAlignedListerner
{
	void OnPlayerGridAlign(Psychobot _player, int _li, int _co);
}
