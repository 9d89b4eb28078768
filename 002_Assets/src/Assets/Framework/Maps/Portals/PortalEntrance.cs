using UnityEngine;

// The vortex the psychobot comes out of when a level starts (BtmMovesHandler puts it over him):
// the exit vortex played backward, after which it destroys itself.
public class PortalEntrance : MonoBehaviour
{
	public ExitPortalAnimationPlayer AnimationPlayer;

	public void MakeEntranceAndAutoDestroy(Psychobot _player)
	{
		if (AnimationPlayer == null)
		{
			Destroy(gameObject);
			return;
		}

		AnimationPlayer.Play(AnimationPlayer.nodeExit, true, _onEntranceDone, true, AnimationPlayerBase.AnimSense.Backward);
	}

	private void _onEntranceDone()
	{
		Destroy(gameObject);
	}
}
