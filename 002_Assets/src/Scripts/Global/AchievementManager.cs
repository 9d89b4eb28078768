/*
 * Awards achievements when a level ends and routes unlock notices to a popup. On Awake it
 * registers itself as the global achievement manager and subscribes to level completion.
 * onLevelFinished handles only GamePackage levels: it checks collection counts, profile flags,
 * chapter state and per-level constraints, and calls achieve on each earned profile entry. While
 * that check runs, currentLevelInfo is set, so any notice reaching onAchievementUnlocked in that
 * window is stored on the level info as an index instead of opening the popup at once.
 * checkKillBigMamarinaAchievement is a separate entry point for one level-specific achievement.
 */
using System;
using UnityEngine;

public class AchievementManager : BaseMonoBehaviour {
	// Editor
	public AchievementPopup popup;

	private LevelInfo currentLevelInfo;

	#region MonoBehaviour callbacks

	protected void Awake() {
		init();
	}

	#endregion


	#region Init

	private void init() {
		Manager.achievement = this;
		BtmMain.onLevelFinished += onLevelFinished;
	}

	#endregion


	#region Methods

	public void onAchievementUnlocked(AchievementSave _achievement, bool _alreadyCompleted) {
		AchievementProfile profile = BtmGameSave.achievements;
		// Lookup in the profile's array; -1 means the entry is not in the list, and then no popup
		// is shown or queued.
		int index = Array.IndexOf(profile.achievements, _achievement);

		if(!_alreadyCompleted) {
			DebugExt.Log("ACHIEVEMENT UNLOCKED {0}\n\t{1}", _achievement.id, _achievement.name);
		}

		// An already completed entry skips both the log and the popup, so achieving it again stays
		// silent.
		if(!_alreadyCompleted && popup && index != -1) {
			// currentLevelInfo is non-null only inside onLevelFinished.
			if(currentLevelInfo != null) {
				// During level completion; delay popup
				currentLevelInfo.achievementsUnlocked.Add(index);
			} else {
				// Directly show achievement popup
				popup.onAchievementUnlocked(index);
			}
		}
	}

	#endregion


	#region Level success

	private void onLevelFinished(LevelInfo _levelInfo, BtmAlimentaryStack _inventory, BtmLevel _level) {
		// Editor and other level types earn nothing here.
		if(_level.Type != BtmLevel.LevelType.GamePackage) return;

		// Set before any achieve call and reset to null at the end of this method.
		currentLevelInfo = _levelInfo;

		AchievementTable table = BtmMain.Instance.GameplayTable.achievements;
		AchievementProfile profile = BtmGameSave.achievements;
		BtmAlimentaryStack inventory = BtmMain.Instance.MainPlayer.Inventory;

		// 1 Memory Bar
		bool hasAllBlocks = true;
		// Reads the main player's inventory, not the _inventory parameter; the first missing block
		// ends the scan with hasAllBlocks false.
		for(int i = 0; i < MetaGame.memoryBlocksPerLevel; i++) {
			if(!inventory.GetMemoryBlock(i)) {
				hasAllBlocks = false;
				break;
			}
		}
		if(hasAllBlocks) {
			profile.collect1MemoryBar.achieve();
		}

		// 120 Memory Blocks
		int memoryBlockCount = BtmGameProfile.current.memoryBlockCount;
		if(memoryBlockCount >= MetaGame.maxMemoryBlockCount) {
			profile.collect120MemoryBlocks.achieve();
		}

		// 40 Memory Bars
		int memoryBarCount = BtmGameProfile.current.memoryBarCount;
		if(memoryBarCount >= MetaGame.maxMemoryBarCount) {
			profile.collect40MemoryBars.achieve();
		}

		// 1-8 Keys
		int keyCount = BtmGameProfile.current.bonusKeyCount;
		// One key earns the first entry; eight or more earn both entries in the same pass.
		if(keyCount >= 1) {
			profile.collect1Key.achieve();
		}
		if(keyCount >= 8) {
			profile.collect8Keys.achieve();
		}

		// 100% Completion
		float completion = BtmGameProfile.current.completion;
		if(completion >= 1f) {
			profile.completion100Percent.achieve();
		}

		// Wake any Big Mama
		if(_levelInfo.chapterSave.isBigMamaChapter && _levelInfo.chapterSave.bigMamaBeaten) {
			profile.wakeAnyBigMama.achieve();
		}

		// Unlock All Faceblocks;
		if(BtmGameProfile.current.allFaceblocksUnlocked) {
			profile.unlockAllFaceblocks.achieve();
		}

		// Unlock All Maya Pictures
		if(BtmGameProfile.current.allMayaPicturesUnlocked) {
			profile.unlockAllMayaPictures.achieve();
		}

		// Unlock All Music Tracks
		if(BtmGameProfile.current.allMusicTracksUnlocked) {
			profile.unlockAllMusicTracks.achieve();
		}

		// Repair Robots
		if(!_levelInfo.chapterSave.isBigMamaChapter && _levelInfo.chapterSave.state == ChapterState.Repaired) {
			// Maps the chapter index to a robot slot, which indexes repairRobots; only Repaired
			// chapters that are not Big Mama chapters reach here.
			int robotIndex = BtmGameProfile.current.getRobotChapterIndex(_levelInfo.chapterIndex);
			profile.repairRobots[robotIndex].achieve();
		}
		
		// Inventory constraint
		if(hasAllBlocks) {
			// Pairs profile entry i with table entry i, so both arrays must list achievements in
			// the same order.
			for(int i = 0; i < profile.achievements.Length; i++) {
				AchievementData achievement = table.achievements[i];
				if(achievement.constraint != AchievementData.Constraint.Inventory) continue;
				// Skips entries whose constraint level is not the level just finished.
				if(_level.packageFile != achievement.levelConstraint) continue;

				// Counts inventory actors that exist and whose ID equals the palette slot cast to
				// int; for example, itemCount 3 needs at least three matching actors.
				int itemCount = inventory.InventoryActors.count(b => b && b.ID == (int) achievement.itemType);
				if(itemCount >= achievement.itemCount) {
					profile.achievements[i].achieve();
				}
			}

			// Don't kill last slime!
			if(_level.packageFile == table.constraintDontKillLastSlimeLevel5_4.levelConstraint) {
				BtmLayer layer = _level.CurrentScreen.GetLayer(BtmLayer.eBtmLayerType.BLT_Player);
				foreach(ActorBase b in layer.actorGridList) {
					// One living Slime on the current screen's player layer is enough.
					if(b is Slime && b.isAlive) {
						profile.constraintDontKillLastSlimeLevel5_4.achieve();
						break;
					}
				}
			}

			// Don't use rewind!
			if(_level.packageFile == table.constraintDontUseRewindLevel6_4.levelConstraint && _level.rewindUseCount == 0) {
				profile.constraintDontUseRewindLevel6_4.achieve();
			}

			// Don't kill slimes!
			if(_level.packageFile == table.constraintDontKillSlimesLevel6_5.levelConstraint && _level.slimeKillCount == 0) {
				profile.constraintDontKillSlimesLevel6_5.achieve();
			}
		}

		// Use rewind 25 times
		if(_level.rewindUseCount >= 25) {
			profile.useRewind25Times.achieve();
		}

		currentLevelInfo = null;
	}

	/// <summary>
	/// Only GamePackage levels count, and only the one kill-constraint entry is checked.
	/// </summary>
	public void checkKillBigMamarinaAchievement(BtmLevel _level) {
		if(_level.Type != BtmLevel.LevelType.GamePackage) return;

		AchievementTable table = BtmMain.Instance.GameplayTable.achievements;
		AchievementProfile profile = BtmGameSave.achievements;
		
		// Kill a Mamarina
		if(_level.packageFile == table.constraintKillBigMamarinaLevelB_2.levelConstraint) {
			profile.constraintKillBigMamarinaLevelB_2.achieve();
		}
	}

	#endregion
}
