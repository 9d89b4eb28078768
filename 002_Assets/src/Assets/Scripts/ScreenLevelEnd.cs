/*
 * Shows the level results screen. The static init is called before the scene loads and fills a
 * static LevelEndData from the level info and inventory. Start reads that data: it picks the
 * music, hides objects that do not fit the goal, and then plays the panel, page and per-goal
 * reward animations. Before each reward animation it stores the matching feedback in the static
 * feedbackMemoryBlock, which ScreenLevelEndAnimationBridge plays. Buttons and the popup queue come
 * last. Retry, main menu and next all disable the buttons, stop the coroutines and close the
 * popups before a transition coroutine unloads the screen.
 */
using System;
using System.Collections;
using UnityEngine;

public class ScreenLevelEnd : BaseMonoBehaviour
{
  /// <summary>
  /// Holds the results computed by init. The unlock flags stay false unless init's goal case sets
  /// them, and -1 in a picture field means no picture was unlocked.
  /// </summary>
  [Serializable]
  private class LevelEndData
  {
    public LevelGoal levelGoal;
    public LevelContext levelContext;
    public ulong workshopId;
    [DependsOn("isNormalLevel")]
    public bool unlockMemoryBlock1 = false;
    [DependsOn("isNormalLevel")]
    public bool unlockMemoryBlock2 = false;
    [DependsOn("isNormalLevel")]
    public bool unlockMemoryBlock3 = false;
    [DependsOn("isNormalLevel")]
    public bool unlockMemoryBar    = false;
    [DependsOn("isNormalLevel")]
    public bool unlockBarChallenge = false;
    [DependsOn("isBonusLevel")]
    public bool unlockBonusBlock   = false;
    public bool hasNextLevel       = false;
    public int[] achievementsUnlocked;
    public int mayaPictureUnlocked = -1;
    public int robotPictureUnlocked = -1;

    private bool isNormalLevel { get { return levelGoal == LevelGoal.MemoryBlocks; } }

    private bool isBonusLevel { get { return levelGoal == LevelGoal.BonusKey; } }

    private bool isBigMamaLevel { get { return levelGoal == LevelGoal.BigMama; } }
  }

  // Public data.
  public SimpleScreenButton buttonRetry;
  public SimpleScreenButton buttonMainMenu;
  public SimpleScreenButton buttonNext;
  public UILabel levelTitle;
  public GameObject[] normalLevelDisabledObjects;
  public GameObject[] bonusLevelDisabledObjects;
  public GameObject[] noGoalLevelDisabledObjects;

  // Level End animation blocks.
  public AnimationNode animHideAll;
  public AnimationGroupWithDelay animClosePanels;
  public AnimationGroupWithDelay animShowPage;
  public AnimationGroupWithDelay animMemoryBlock1;
  public AnimationGroupWithDelay animMemoryBlock1Missing;
  public AnimationGroupWithDelay animMemoryBlock2;
  public AnimationGroupWithDelay animMemoryBlock2Missing;
  public AnimationGroupWithDelay animMemoryBlock3;
  public AnimationGroupWithDelay animMemoryBlock3Missing;
  public AnimationGroupWithDelay animMemoryBar;
  public AnimationGroupWithDelay animBonusBlock;
  public AnimationGroupWithDelay animBonusBlockMissing;
  public AnimationGroupWithDelay animBigMama1;
  public AnimationGroupWithDelay animBigMama2;
  public AnimationGroupWithDelay animBigMama3;
  public AnimationGroupWithDelay animLevelComplete;
  public AnimationGroupWithDelay animBarChallengeComplete;
  public AnimationGroupWithDelay animShowButtons;
  public AnimationGroupWithDelay animHidePage;
  public AnimationGroupWithDelay animOpenPanels;

  // Level data.
  private static LevelEndData data;

  // Feedbacks
  public FeedbackOneshot[] feedbackMemoryBlockLevels;
  public FeedbackOneshot[] feedbackBigMamaEyesLevels;
  public FeedbackOneshot feedbackBigMamaAllEyes;
  public FeedbackOneshot feedbackMemoryBlockMissing;
  public FeedbackOneshot feedbackBonusBlock;
  public FeedbackOneshot feedbackBonusBlockMissing;
  /// <summary>
  /// Static so the animation bridge can read it. It holds the feedback for the reward animation
  /// currently playing.
  /// </summary>
  public static FeedbackOneshot feedbackMemoryBlock;

  // Unlockable pictures & achievements.
  public PicturePopup mayaPicturePopup;
  public float mayaPicturePopupDelay;
  public PicturePopup robotPicturePopup;

  // SOUNDS / MUSIC
  public AudioNodes BackgroundMusicsItem0;
  public AudioNodes BackgroundMusicsItem1;
  public AudioNodes BackgroundMusicsItem2;
  public AudioNodes BackgroundMusicsItemAll;

  // COMMUNITY.
  public GameObject communityRoot;
  public UILevelVote uiVote;
  public UIButton buttonView;

  // Called once before the scene is loaded to setup the level data.
  public static void init(LevelInfo _levelInfo, BtmAlimentaryStack _inventory)
  {
    // Each call replaces the previous results completely.
    data = new LevelEndData();
    data.levelGoal = _levelInfo.levelGoal;
    data.levelContext = _levelInfo.levelContext;
    data.workshopId = _levelInfo.workshopId;

    // Get rewards.
    switch (data.levelGoal)
    {
      case LevelGoal.None:
        data.hasNextLevel = false;
        // Levels with no goal have no next level and always show the bar challenge.
        data.unlockBarChallenge = true;   //we always unlock the BAR for these levels
        break;

      case LevelGoal.MemoryBlocks:
        data.unlockMemoryBlock1 = _inventory.GetMemoryBlock(0);
        data.unlockMemoryBlock2 = _inventory.GetMemoryBlock(1);
        data.unlockMemoryBlock3 = _inventory.GetMemoryBlock(2);
        data.unlockMemoryBar    = _inventory.HasAllMemoryBlocks();
        data.unlockBarChallenge = data.unlockMemoryBar; // the bar given to complete the BAR Challenge is for memory blocks levels only, other levels (tut/bonus) leftover memory blocks are kept for subsequents levels
        // Next is hidden when the following level is a bonus level.
        data.hasNextLevel       = !_levelInfo.nextIsBonusLevel;
        break;

      case LevelGoal.BonusKey:
        // The chained assignment sets both flags from the single HasBonusKey result.
        data.unlockBonusBlock   = data.unlockBarChallenge = _inventory.HasBonusKey();
        data.hasNextLevel       = false;
        break;

      case LevelGoal.BigMama:
        data.unlockBarChallenge = true;
        data.hasNextLevel       = false;
        break;

      default:
        // Any goal outside these four throws here, and the same happens in both switches of the
        // sequence.
        throw new ArgumentOutOfRangeException();
    }

    // List newly unlocked pictures & achievements.
    data.mayaPictureUnlocked    = _levelInfo.mayaPicturesUnlocked.Count > 0 ? _levelInfo.mayaPicturesUnlocked[0] : -1;
    data.robotPictureUnlocked   = _levelInfo.robotPictureUnlocked;
    // The list is copied into an array, so later changes to the list do not affect the queued
    // popups.
    data.achievementsUnlocked   = _levelInfo.achievementsUnlocked.ToArray();
  }

  public void unload()
  {
    // Destroys the whole root hierarchy, not only this component's object.
    Destroy(transform.root.gameObject);
    Manager.levelEnd = null;
  }

  protected void Awake()
  {
    Manager.levelEnd = this;
    buttonRetry.button.onClick += onButtonRetry;
    buttonMainMenu.button.onClick += onButtonMainMenu;
    buttonNext.button.onClick += onButtonNext;
    BtmMain.onEnterMainMenu += onEnterMainMenu;
  }

  protected void OnDestroy()
  {
    BtmMain.onEnterMainMenu -= onEnterMainMenu;
  }

  private void enableButtons(bool _enabled)
  {
    buttonRetry.enabled = _enabled;
    buttonMainMenu.enabled = _enabled;
    buttonNext.enabled = _enabled;

    // communityRoot is deactivated on every call, whatever the value of _enabled.
    communityRoot.SetActive(false);
  }

  // At start-up, run the sequence corresponding to the current level.
  protected void Start()
  {
    StartCoroutine(playLevelEndSequence());
  }

  private IEnumerator playLevelEndSequence()
  {
    //Init title
    if (BtmMain.Instance)
    {
      // This BtmMain check, like the ones in the button handlers, lets the screen run when no
      // BtmMain exists.
      levelTitle.text = BtmMain.Instance.GetLevelTitle();
    }

    //Start music before animations
    playBackgroundMusic();
    //Disable buttons
    enableButtons(false);

    // Hide legacy items.
    switch (data.levelGoal)
    {
      case LevelGoal.None:
        foreach (GameObject go in noGoalLevelDisabledObjects)
        {
          go.SetActive(false);
        }
        break;

      case LevelGoal.MemoryBlocks:
      case LevelGoal.BigMama:
        foreach (GameObject go in normalLevelDisabledObjects)
        {
          go.SetActive(false);
        }
        break;

      case LevelGoal.BonusKey:
        foreach (GameObject go in bonusLevelDisabledObjects)
        {
          go.SetActive(false);
        }
        break;

      default:
        throw new ArgumentOutOfRangeException();
    }

    // At first hide content of the screen.
    animHideAll.goToStart();
    animShowPage.goToStart();

    // Close the panels.
    yield return animClosePanels.playAndWait(false);

    // Intro: show the page.
    yield return animShowPage.playAndWait(false); 

    // Then run result animations depending on the level goal.
    switch (data.levelGoal)
    {
      case LevelGoal.None:
        break;

      case LevelGoal.MemoryBlocks:
        // Counts the blocks unlocked so far and indexes feedbackMemoryBlockLevels. For example, if
        // blocks 1 and 3 are unlocked and block 2 is missing, block 1 uses [0], block 2 uses the
        // missing feedback and block 3 uses [1].
        int rewardLevel = 0;

        if (data.unlockMemoryBlock1)
        {
          // The feedback is stored before the animation plays, so the bridge reads the right value
          // while it runs.
          feedbackMemoryBlock = feedbackMemoryBlockLevels[rewardLevel];
          ++rewardLevel;
          yield return animMemoryBlock1.playAndWait(false);
        }
        else
        {
          feedbackMemoryBlock = feedbackMemoryBlockMissing;
          yield return animMemoryBlock1Missing.playAndWait(false);
        }

        if (data.unlockMemoryBlock2)
        {
          feedbackMemoryBlock = feedbackMemoryBlockLevels[rewardLevel];
          ++rewardLevel;
          yield return animMemoryBlock2.playAndWait(false);
        }
        else
        {
          feedbackMemoryBlock = feedbackMemoryBlockMissing;
          yield return animMemoryBlock2Missing.playAndWait(false);
        }

        if (data.unlockMemoryBlock3)
        {
          feedbackMemoryBlock = feedbackMemoryBlockLevels[rewardLevel];
          // There is no increment here, because no later block reads rewardLevel.
          yield return animMemoryBlock3.playAndWait(false);
        }
        else
        {
          feedbackMemoryBlock = feedbackMemoryBlockMissing;
          yield return animMemoryBlock3Missing.playAndWait(false);
        }

        if (data.unlockMemoryBar)
        {
          // Played only when init found that all memory blocks were collected.
          yield return animMemoryBar.playAndWait(false);
        }
        break;

      case LevelGoal.BonusKey:
        if (data.unlockBonusBlock)
        {
          feedbackMemoryBlock = feedbackBonusBlock;
          yield return animBonusBlock.playAndWait(false);
        }
        else
        {
          feedbackMemoryBlock = feedbackBonusBlockMissing;
          yield return animBonusBlockMissing.playAndWait(false);
        }
        break;

      case LevelGoal.BigMama:
        // The three eye stages use indices 0 to 2, so the array needs at least three entries.
        feedbackMemoryBlock = feedbackBigMamaEyesLevels[0];
        yield return animBigMama1.playAndWait(false);

        feedbackMemoryBlock = feedbackBigMamaEyesLevels[1];
        yield return animBigMama2.playAndWait(false);

        feedbackMemoryBlock = feedbackBigMamaEyesLevels[2];
        yield return animBigMama3.playAndWait(false);
        //Synchro issue with feedback play -> no Foley on high-end...
        yield return waitForSeconds(0.1f);

        //Mega special with all eyes opening
        feedbackMemoryBlock = feedbackBigMamaAllEyes;
        // Restarts eye 3, replays eye 2 and waits only on eye 1, all with the all-eyes feedback
        // set.
        animBigMama3.stop(StopMode.Interrupt);
        animBigMama3.play();
        animBigMama2.play();
        yield return animBigMama1.playAndWait(false);
        break;

      default:
        throw new ArgumentOutOfRangeException();
    }

    // Final unlock: Level Complete.
    yield return animLevelComplete.playAndWait(false);

    // Unlock challenges
    if (data.unlockBarChallenge)
    {
      yield return animBarChallengeComplete.playAndWait(false);
    }

    // Finally, show buttons.
    enableButtons(true);
    // Buttons become clickable before their show animation finishes.
    yield return animShowButtons.playAndWait(false);

    // Then unlock pictures & achievements.
    StartCoroutine(picturesUnlockedNotificationCoroutine());
  }

  // This is needed because we show this screen under the in-level menu and we must not fade it out.
  private bool ingameMenuVisible
  {
    get
    {
      // Without BtmMain this reports false, so popups never wait on a menu.
      return BtmMain.Instance ? BtmMain.Instance.ingameMenuScene.loaded : false;
    }
  }

  /// <summary>
  /// Popups follow a fixed order: robot picture, then Maya picture, then each achievement. Each
  /// waits for the previous popup to close.
  /// </summary>
  private IEnumerator picturesUnlockedNotificationCoroutine()
  {
    // Robot picture.
    if (data.robotPictureUnlocked != -1)
    {
      Debug.Log("unlocked robot picture " + data.robotPictureUnlocked);
      robotPicturePopup.onUnlockPicture(data.robotPictureUnlocked);
      yield return StartCoroutine(waitForPopup(robotPicturePopup));
    }

    // Maya picture.
    if (data.mayaPictureUnlocked != -1)
    {
      Debug.Log("unlocked Maya picture " + data.mayaPictureUnlocked);             
      mayaPicturePopup.onUnlockPicture(data.mayaPictureUnlocked);
      yield return StartCoroutine(waitForPopup(mayaPicturePopup));
    }

    // Achievements.
    AchievementPopup achievementPopup = Manager.achievement.popup;
    // Without an achievement popup, the unlocked achievements are skipped silently.
    if (achievementPopup)
    {
      foreach (int achievementIndex in data.achievementsUnlocked)
      {
        achievementPopup.onAchievementUnlocked(achievementIndex);
        yield return StartCoroutine(waitForPopup(achievementPopup));
      }
    }
  }

  private IEnumerator waitForPopup(NotificationPopup _popup)
  {
    // Popup must be on configured and not be hidden by ingame menu.
    while (_popup.visible || ingameMenuVisible)
    {
      yield return null;
    }

    // Wait for delay to show the next.
    yield return waitForSeconds(mayaPicturePopupDelay);
  }

  private void forceClosePopups()
  {
    // This stops every coroutine on this behaviour, including an unfinished level-end sequence.
    // The callers start their transition coroutine only after this call.
    StopAllCoroutines();
    mayaPicturePopup.hide();
    robotPicturePopup.hide();

    AchievementPopup achievementPopup = Manager.achievement.popup;
    if (achievementPopup)
    {
      achievementPopup.hide();
    }
  }

  private void playBackgroundMusic()
  {
    // The bonus block selects the full track. Otherwise the track follows the block count: 0 gives
    // Item0, 1 gives Item1, 2 gives Item2, 3 gives All. For example, blocks 1 and 3 give a count
    // of 2, so Item2 plays.
    AudioNodes music = BackgroundMusicsItem0;

    if (data.unlockBonusBlock)
      music = BackgroundMusicsItemAll;
    else
    {
      int nbBlocks = 0;

      if (data.unlockMemoryBlock1)
        ++nbBlocks;

      if (data.unlockMemoryBlock2)
        ++nbBlocks;

      if (data.unlockMemoryBlock3)
        ++nbBlocks;

      switch (nbBlocks)
      {
        case 1:
          music = BackgroundMusicsItem1;
          break;

        case 2:
          music = BackgroundMusicsItem2;
          break;

        case 3:
          music = BackgroundMusicsItemAll;
          break;
      }
    }

    Manager.audio.MusicPlayer.PlayTrack(music, true);
  }

  // Button callbacks.
  private void onButtonRetry()
  {
    // Closes the ingame menu first when this screen is shown under it.
    if(ingameMenuVisible)
    {
      BtmMain.Instance.toggleIngameMenu();
    }

    // Disable buttons.
    enableButtons(false);

    // Immediately close popups.
    forceClosePopups();

    if (BtmMain.Instance)
    {
      StartCoroutine(onButtonRetryCoroutine());
    }
    else
    {
      Debug.Log("onButtonRetry");
      // Without BtmMain, only the panels open.
      animOpenPanels.play();
    }
  }

  private IEnumerator onButtonRetryCoroutine()
  {
    // The level reload starts before the exit animations. After they finish, the screen fades out,
    // shows the title and unloads itself, all inside the start sequence.
    BtmMain.Instance.onStartStartSequence();

    BtmMain.Instance.ReloadLevel(BtmLevel.LevelMode.Play,false);

    yield return waitForSimultaneous(
      animHidePage.playCoroutine(false),
      animOpenPanels.playCoroutine(false));

    BtmMain.Instance.LevelFadeOut(false);
    BtmMain.Instance.LevelStartSequenceShowTitle();

    BtmMain.Instance.unloadLevelEndMenu();

    BtmMain.Instance.onEndStartSequence();
  }

  private void onButtonMainMenu()
  {
    // Any level context other than None returns to the Community page.
    if (data.levelContext != LevelContext.None)
    {
      goToMainMenuScreen(MainMenuScreen.Community);
    }
    else
    {
      goToMainMenuScreen(MainMenuScreen.Play);
    }
  }

  private void goToMainMenuScreen(MainMenuScreen _screen)
  {
    if (ingameMenuVisible)
    {
      BtmMain.Instance.toggleIngameMenu();
    }

    // Disable buttons.
    enableButtons(false);

    // Immediately close popups.
    forceClosePopups();

    if (BtmMain.Instance)
    {
      StartCoroutine(onButtonMainMenuCoroutine(_screen));
    }
    else
    {
      Debug.Log("onButtonMainMenu");
    }
  }

  private IEnumerator onButtonMainMenuCoroutine(MainMenuScreen _screen)
  {
    // Loading runs while the page hides and is awaited only afterwards.
    Coroutine loading = BtmMain.Instance.preloadMainMenu(_screen, true);
    yield return animHidePage.playAndWait(false);
    yield return loading;

    BtmMain.Instance.activateMainMenu();
  }

  private void onEnterMainMenu()
  {
    // Whenever the main menu is entered, this screen unloads itself.
    BtmMain.Instance.unloadLevelEndMenu();
  }

  private void onButtonNext()
  {
    // Show ingame menu when pressing next while it's already loaded.
    if (ingameMenuVisible)
    {
      // While the ingame menu is loaded, Next only toggles it and does nothing else.
      BtmMain.Instance.toggleIngameMenu();
      return;
    }

    switch (data.levelContext)
    {
      case LevelContext.EditorCreate:
        // In the editor, Next replays the same level through the retry path.
        onButtonRetry();
        break;

      case LevelContext.CommunityPlay:
        onButtonMainMenu();
        break;

      case LevelContext.EditorValidateForPublishing:
        // this case should not occur because the stats was requested with showEditorLevelPassed flag set to false
        Debug.Log("wait for the publish completion (or cancel the publish");
        onButtonMainMenu();
        break;

      default:
        // A normal level with no next level goes back to the main menu instead.
        if (!data.hasNextLevel)
        {
          onButtonMainMenu();
        }
        else
        {
          // Disable buttons.
          enableButtons(false);

          // Immediately close popups.
          forceClosePopups();

          if (BtmMain.Instance)
          {
            StartCoroutine(onButtonNextCoroutine());
          }
          else
          {
            Debug.Log("onButtonNext");
            animOpenPanels.play();
          }
        }
        break;
    }
  }  

  private IEnumerator onButtonNextCoroutine()
  {
    BtmMain.Instance.onStartStartSequence();

    // Same order as the retry coroutine, but it loads the next chapter level instead of reloading.
    BtmMain.Instance.LoadNextChapterLevel();

    yield return waitForSimultaneous(
      animHidePage.playCoroutine(false),
      animOpenPanels.playCoroutine(false));

    BtmMain.Instance.LevelFadeOut(false);
    BtmMain.Instance.LevelStartSequenceShowTitle();

    BtmMain.Instance.unloadLevelEndMenu();

    BtmMain.Instance.onEndStartSequence();
  }
}
