/*
 * Describes each achievement and keeps the table asset that holds every achievement as a named
 * field. AchievementData carries display text, icons and an optional constraint; its
 * VisibleOnAttribute markers name the private hasConstraint and hasInventoryConstraint properties
 * to tie the level and item fields to the constraint kind. On enable, AchievementTable gathers the
 * named fields into the achievements array in a fixed order and then takes joinTheSteamGroup out.
 * The achievement manager uses that array by index.
 */
using System;

[Serializable]
public class AchievementData {
	/// <summary>
	/// Inventory means holding at least itemCount items of itemType at the end of levelConstraint;
	/// None adds no extra condition.
	/// </summary>
	public enum Constraint {
		None,
		Inventory,
		Special,
	}

	public string id;
	public string name;
	public string description;
	public bool hidden;
	public UnityEngine.Texture2D iconLocked;
	public UnityEngine.Texture2D iconUnlocked;
	public Constraint constraint;
	[VisibleOnAttribute("hasConstraint", false)]
	public UnityEngine.TextAsset levelConstraint;
	[VisibleOnAttribute("hasInventoryConstraint", false)]
	public BtmBlockPalette.PaletteSlot itemType;
	[VisibleOnAttribute("hasInventoryConstraint", false)]
	public int itemCount;

	/// <summary>
	/// The attribute strings name these properties, so renaming one means updating those strings.
	/// </summary>
	private bool hasConstraint {
		get { return constraint != Constraint.None; }
	}
	private bool hasInventoryConstraint {
		get { return constraint == Constraint.Inventory; }
	}
}

public class AchievementTable : BaseScriptableObject {
	/// <summary>
	/// Not saved with the asset; OnEnable rebuilds it from the named fields.
	/// </summary>
	[NonSerialized]
	public AchievementData[] achievements;

	public AchievementData collect1MemoryBar;
	public AchievementData collect1Key;
	public AchievementData wakeAnyBigMama;
	public AchievementData collect8Keys;
	public AchievementData unlockAllFaceblocks;
	public AchievementData unlockAllMayaPictures;
	public AchievementData collect120MemoryBlocks;
	public AchievementData collect40MemoryBars;
	public AchievementData completion100Percent;
	public AchievementData repairRobot1;
	public AchievementData repairRobot2;
	public AchievementData repairRobot3;
	public AchievementData repairRobot4;
	public AchievementData repairRobot5;
	public AchievementData repairRobot6;
	public AchievementData repairRobot7;
	public AchievementData repairRobot8;
	public AchievementData useRewind25Times;
	public AchievementData unlockAllMusicTracks;
	public AchievementData watchTheCredits;
	public AchievementData joinTheSteamGroup;
	public AchievementData constraintInventoryLevel1_2;
	public AchievementData constraintInventoryLevel1_4;
	public AchievementData constraintInventoryLevel3_3;
	public AchievementData constraintInventoryLevel4_1;
	public AchievementData constraintDontKillLastSlimeLevel5_4;
	public AchievementData constraintDontUseRewindLevel6_4;
	public AchievementData constraintDontKillSlimesLevel6_5;
	public AchievementData constraintKillBigMamarinaLevelB_2;
	public AchievementData constraintInventoryLevel4_2;

	#region ScriptableObject callbacks

	private void initList() {
		// Order defines the indices that the manager queues for the popup and pairs with profile
		// entries at the same position.
		achievements = new AchievementData[] {
			collect1MemoryBar,
			collect1Key,
			wakeAnyBigMama,
			collect8Keys,
			unlockAllFaceblocks,
			unlockAllMayaPictures,
			collect120MemoryBlocks,
			collect40MemoryBars,
			completion100Percent,
			repairRobot1,
			repairRobot2,
			repairRobot3,
			repairRobot4,
			repairRobot5,
			repairRobot6,
			repairRobot7,
			repairRobot8,
			useRewind25Times,
			unlockAllMusicTracks,
			watchTheCredits,
			joinTheSteamGroup,
			constraintInventoryLevel1_2,
			constraintInventoryLevel1_4,
			constraintInventoryLevel3_3,
			constraintInventoryLevel4_1,
			constraintDontKillLastSlimeLevel5_4,
			constraintDontUseRewindLevel6_4,
			constraintDontKillSlimesLevel6_5,
			constraintKillBigMamarinaLevelB_2,
			constraintInventoryLevel4_2,
		};
	}

	protected override void OnEnable() {
		base.OnEnable();
		initList();
		// Entries after joinTheSteamGroup shift down one index; for example
		// constraintInventoryLevel1_2 moves from 21 to 20.
		ArrayExtensions.remove(ref this.achievements, joinTheSteamGroup);
	}

	#endregion
}
