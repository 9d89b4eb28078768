/*
 * Publishes itself as the static instance on Awake and loads the save using its chapter and
 * achievement tables; if several exist, the last to wake is the instance.
 */
using UnityEngine;

public class MetaGameDebugData : BaseMonoBehaviour {
    public static MetaGameDebugData instance;
    public BtmLevelChapters chapters;
    public AchievementTable achievements;
    public BtmBlockPalette blockPalette;

    protected void Awake() {
        instance = this;
        BtmGameSave.load(chapters, achievements);
    }
}
