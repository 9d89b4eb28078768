/*
 * Static shortcuts to the three banks assigned on the current FeedbackManager, read through
 * Manager.feedback on each access.
 */
using UnityEngine;

public class FeedbackBank : BaseScriptableObject
{
	public static BlockFeedbackBank	block
	{
		get { return Manager.feedback.blockFeedbackBank; }
	}

	public static GuiFeedbackBank	gui
	{
		get { return Manager.feedback.guiFeedbackBank; }
	}

	public static PsychobotFeedbackBank	psy
	{
		get { return Manager.feedback.psyFeedbackBank; }
	}
}
