using UnityEngine;

// The level's exit. When the psychobot steps on it, the exit grabs him and the level is finished once
// the exit animation is over. A BtmBlockCollector that reveals the exit spawns one when it is full.
public class PortalExit : ActorBaseRegister, IPlayerGridAlignedListerner
{
	public ExitPortalAnimationPlayer AnimationPlayer;

	private bool m_bListening;	// registered to the level for the player's moves
	private bool m_bUsed;

	public override void Start()
	{
		base.Start();

		if (m_level == null)
		{
			return;
		}

		m_level.RegisterExit(this);
		if (!m_level.IsInEditMode())
		{
			m_level.Register(this);
			m_bListening = true;
			if (AnimationPlayer != null)
			{
				AnimationPlayer.Play(AnimationPlayer.nodeIdle);
			}
		}
	}

	protected override void OnDestroy()
	{
		if (m_level != null)
		{
			m_level.UnregisterExit(this);
			if (m_bListening)
			{
				m_level.UnRegister(this);
				m_bListening = false;
			}
		}

		base.OnDestroy();
	}

	public void OnPlayerGridAlign(Psychobot _player, int _li, int _co)
	{
		if (m_bUsed || !Visible || _li != GlobalLiID || _co != GlobalCoID)
		{
			return;
		}

		m_bUsed = true;
		_player.ExitPortalGrab(this);
		Manager.feedback.play(FeedbackBank.block.endingVortexGrab, getScreen(), position, this);

		if (AnimationPlayer != null)
		{
			AnimationPlayer.Play(AnimationPlayer.nodeExit, true, _onExitDone, true);
		}
		else
		{
			_onExitDone();
		}
	}

	private void _onExitDone()
	{
		BtmMain.Instance.LevelFinished();
	}

	protected override void _recomputeDepthPositionning()
	{
		if (VisualBase != null)
		{
			Vector3 depthPosition = m_position;
			if (m_level != null)
			{
				DepthSorter.ComputeDepth(0, ref depthPosition, -0.6f, -0.6f);
			}
			m_shakePosition.z = depthPosition.z;
			VisualBase.localPosition = m_shakePosition;
		}
	}
}
