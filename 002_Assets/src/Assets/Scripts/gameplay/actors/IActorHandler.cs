// Calls an actor gets while another actor handles it (carried, hidden, moved, thrown).
public interface IActorHandler
{
	void OnHandlingBegin();
	/// <summary>
	/// _dirx and _diry give the direction the handling ended in.
	/// </summary>
	void OnHandlingEnd(int _dirx, int _diry);
	void OnForceCanonAttracted();
	void OnHandlingHide();
	void OnHandlingShow();
	void OnHandlingMove(float _x, float _y);
	void OnHandlingDepth(float _z);
	void OnHandlingRotate(float _rz);
	void OnHandlingImpulse(eDirection _direction, float _speed);
}
