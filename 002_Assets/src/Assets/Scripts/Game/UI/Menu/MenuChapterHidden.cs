/*
 * Shows what a hidden chapter needs before it appears. The instance setup asserts the chapter is
 * hidden with an appear condition and forwards that condition to the static setup, which
 * MenuChapterBoxLocked also calls with unlock data. The static setup hides the unlock root for
 * None or IntroViewed. For the other conditions it writes the label and activates exactly one of
 * the three icons.
 */
using System;
using UnityEngine;


public class MenuChapterHidden : MenuChapter {
    public GameObject unlockRoot;
    public UILabel unlockLabel;
    public GameObject memoryBlockIcon;
    public GameObject bonusKeyIcon;
    public GameObject percentIcon;

    /// <summary>
    /// The format uses only placeholder {1}, the second argument, which is the required count, so
    /// the current count passed first does not appear. With _itemCount 20 the label reads x 20.
    /// </summary>
    private const string itemLabelFormat = "x {1}";
    private const string percentLabelFormat = "{1}%";

    public override void setup(ChapterSave _chapter) {
        base.setup(_chapter);
        DebugExt.AssertError(_chapter.state == ChapterState.Hidden, "wrong robot prefab?");
        DebugExt.AssertError(_chapter.gameChapter.appearCondition != ChapterUnlockCondition.None, "no appear condition --> chapter should not be hidden");

        setup(_chapter.gameChapter.appearCondition, _chapter.gameChapter.appearItemCount, unlockRoot, unlockLabel, memoryBlockIcon, bonusKeyIcon, percentIcon);
    }

    /// <summary>
    /// _unlockRoot is only ever deactivated here, so for counted conditions it keeps its existing
    /// active state. A condition outside the five handled ones throws ArgumentOutOfRangeException.
    /// </summary>
    public static void setup(ChapterUnlockCondition _condition, int _itemCount, GameObject _unlockRoot, UILabel _unlockLabel, GameObject _memoryBlockIcon, GameObject _bonusKeyIcon, GameObject _percentIcon) {
        switch (_condition) {
            case ChapterUnlockCondition.None:
            case ChapterUnlockCondition.IntroViewed:
                _unlockRoot.SetActive(false);
                break;
            case ChapterUnlockCondition.MemoryBlockCount:
                _unlockLabel.text = StringExtensions.format(itemLabelFormat, BtmGameProfile.current.memoryBlockCount, _itemCount);
                _memoryBlockIcon.SetActive(true);
                _bonusKeyIcon.SetActive(false);
                _percentIcon.SetActive(false);
                break;
            case ChapterUnlockCondition.BonusKeyCount:
                _unlockLabel.text = StringExtensions.format(itemLabelFormat, BtmGameProfile.current.bonusKeyCount, _itemCount);
                _memoryBlockIcon.SetActive(false);
                _bonusKeyIcon.SetActive(true);
                _percentIcon.SetActive(false);
                break;
            case ChapterUnlockCondition.Completion100Percent:
                // The target passed is always 100, so under {1} the label reads 100%.
                _unlockLabel.text = StringExtensions.format(percentLabelFormat, BtmGameProfile.current.completionPercent, 100);
                _memoryBlockIcon.SetActive(false);
                _bonusKeyIcon.SetActive(false);
                _percentIcon.SetActive(true);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }
}
