/*
 * Registers itself as the global leaderboard manager on Awake and subscribes to level completion
 * with a handler whose body is empty.
 */
using UnityEngine;

public class LeaderboardManager : BaseMonoBehaviour {
	#region MonoBehaviour callbacks

	protected void Awake() {
		init();
	}

	#endregion


	#region Init

	void init() {
		Manager.leaderboard = this;
		BtmMain.onLevelFinished += onLevelFinished;
	}

	#endregion


	#region Level success

	void onLevelFinished(LevelInfo _levelInfo, BtmAlimentaryStack _inventory, BtmLevel _level) {
	}

	#endregion
}
