/*
 * Holds one profile disk's color, buttons and animations. Once the save system is initialized, it
 * writes its profile's completion percentage into its label every frame.
 */
using UnityEngine;

public class MenuScreenTitleDisk : BaseMonoBehaviour
{
    public Color color;
    public int profileIndex;
    public UILabel progressLabel;
    public SimpleScreenButton buttonSelect;
    public SimpleScreenButton buttonDelete;
    public AnimationGroup animShow;
    public AnimationGroup animSelect;
    public AnimationGroup animDeleting;
    public AnimationGroupWithDelay animDelete;

    public string progressLabelFormat = "{0}%";


    protected void Update () {
        if(!BtmGameSave.isInit) { return; }

        var profile = BtmGameSave.profiles[profileIndex];
        // With the default format, a completion of 42 shows "42%". profileIndex picks the profile
        // here, while MenuScreenTitle loads and deletes by array position.
        progressLabel.text = progressLabelFormat.format(profile.completionPercent);
    }
}
