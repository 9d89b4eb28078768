using UnityEngine;

/// <summary>
/// Represents the data associated to a "chapter play" when it is triggered by the chapter menu
/// </summary>
[System.Serializable]
public class ProgressionBasedChapterMenuItem
{
    /// <summary>
    /// The amount of game completion reached through the chapters play 
    /// before this item is played by the menu
    /// </summary>
    public float usedUpToProgressionPercentage;
    /// <summary>
    /// The menu backgroundMusic that is used before the play
    /// </summary>
    public AudioNodes                       backgroundMusic;
    /// <summary>
    /// The notes sequence played before the level play
    /// </summary>
    public AudioNodes                       notesSequence;
    /// <summary>
    /// The level play start voice play
    /// </summary>
    public AudioNodes                       playLevel;
}

public class GuiFeedbackBank : FeedbackBank
{
    /// <summary>
    /// An array of oneshots played when starting a chapter play
    /// The items to use depend on the player overall game completion at 
    /// the moment of the play
    /// </summary>
    public ProgressionBasedChapterMenuItem[] guiChapterProgressionBased = new ProgressionBasedChapterMenuItem[9];

    public FeedbackOneshot guiSelectBlock;
    public FeedbackOneshot guiGrabMemoryBlock;
    public FeedbackOneshot guiGrabAllMemoryBlock;
    public bool playGrabAndGrabAllAtSameTime;
    public FeedbackOneshot guiCameraMoveSlime;
    public FeedbackOneshot guiCameraMoveMecanic;
    public FeedbackOneshot guiCameraMoveWater;
    public FeedbackOneshot guiCameraMoveGeneric;
    public FeedbackOneshot guiReturnToPsy;
    public FeedbackOneshot guiGrabKeyBlock;
    public FeedbackOneshot guiRewind;
    public FeedbackOneshot guiHilightButton;
    public FeedbackOneshot guiRetry;
    int                     lastItemCacheIndex;
    float                   lastProgressionChache;

    protected override void OnEnable()
    {
        base.OnEnable();
        // A negative index marks the cache as empty, so the first getItem always searches.
        this.lastItemCacheIndex = -1;
        this.lastProgressionChache = -1;
    }
    /// <summary>
    /// Plays the backbround music associated to the progression argument
    /// </summary>
    /// <param name="_progression">A percentage from 0 to 1 of the game completion</param>
    public void helperPlayBackgroundMusicDependingProgression(float _progression)
    {
        ProgressionBasedChapterMenuItem item = this.getItem(_progression);
        if (item != null)
        {
            Manager.audio.MusicPlayer.PlayTrack(item.backgroundMusic, true);
        }
    }

    /// <summary>
    /// Plays the notes sequence depending on the progression percentage argument. 
    /// The menu should always play a background music before
    /// </summary>
    /// <param name="_progression"></param>
    public void helperPlayNoteSequenceMusicDependingProgression(float _progression)
    {
        ProgressionBasedChapterMenuItem item = this.getItem(_progression);
        if (item != null)
        {
            Manager.audio.play(null, item.notesSequence);
        }
    }

    /// <summary>
    /// Plays the level playback start audio based on the progression percentage
    /// </summary>
    /// <param name="_progression"></param>
    public void helperPlayLevelSelectedDependingProgression(float _progression)
    {
        ProgressionBasedChapterMenuItem item = this.getItem(_progression);
        if(item != null)
        {
            Manager.audio.play(null, item.playLevel);
        }
    }

    //Helper function for retrieving the desired item based on the input percentage
    private ProgressionBasedChapterMenuItem getItem(float _progression)
    {
        ProgressionBasedChapterMenuItem res = null;
        // The input is a 0 to 1 fraction, scaled to percent and clamped to 0 to 100.
        float clampedProgression = Mathf.Clamp(_progression * 100.0f,0,100);
        // The search is skipped when the progression equals the previous call's value and an index
        // is cached.
        if (this.lastItemCacheIndex < 0 || clampedProgression != this.lastProgressionChache)
        {
            float bestMatch = float.MaxValue;
            for (int i = 0; i < this.guiChapterProgressionBased.Length; ++i)
            {
                ProgressionBasedChapterMenuItem item = this.guiChapterProgressionBased[i];
                if (item != null)
                {
                    float dif = item.usedUpToProgressionPercentage - clampedProgression;
                    if (dif >= 0 && dif < bestMatch)
                    {
                        bestMatch = dif;
                        // When no entry is at or above the progression, the index from an earlier
                        // search stays in place.
                        this.lastItemCacheIndex = i;
                    }
                }
            }
        }
        res = this.guiChapterProgressionBased[this.lastItemCacheIndex];
        // Storing the value after the lookup lets a repeated call with the same progression reuse
        // the index.
        this.lastProgressionChache = clampedProgression;
        return res;
    }
}
