/*
 * Edits the loaded level's metadata. On show, setup copies title, description, screen size, skin,
 * goal and music track from BtmMain.Instance.Level into the widgets. Saving writes them back and
 * reloads the level in edit mode. The music buttons cycle through the gallery track list and
 * preview tracks on the shared music player. Publish opens a confirmation dialog whose OK saves,
 * then loads the level for publishing validation.
 */
using System;
using System.Collections.Generic;

public class MenuPageCommunityEditLevel : CommunityMenuPage {
    public UIInput inputTitle;
    public UIInput inputDescription;
    public UIPopupList popupGoal;
    public UIPopupList popupScreenSize;
    public UIPopupList popupSkin;

    public UIButton buttonPreviousMusic;
    public UIButton buttonNextMusic;
    public UIButton buttonMusicTrack;
    public UILabel buttonMusicTrackLabel;

    public UIButton buttonSave;
    public UIButton buttonPublish;

    public MenuPageCommunityDialog dialogPublish;

    /// <summary>
    /// Index into both musicValues and MetaGame.table.musicTracksForGallery. Both are filled from
    /// the same table in the same order, so one index serves both.
    /// </summary>
    private int musicId = 0;
    private List<string> musicValues = new List<string>(50);

    /// <summary>
    /// Track currently being previewed, or null when none is. _updateTrackPlayback compares it by
    /// reference to decide between switching and stopping.
    /// </summary>
    private AudioNodes backgroundMusicPreview = null;

    public override void show() {
        base.show();
        
        setup();
    }

    public override void hide() {
        base.hide();

        // Checking for null first avoids reading Context with no level loaded. In any context
        // other than EditorCreate, the music keeps playing.
        if (BtmMain.Instance.Level == null || BtmMain.Instance.Level.Context == LevelContext.EditorCreate) Manager.audio.MusicPlayer.StopTrack();
    }

    protected void Awake() {
        EventDelegate.Add(buttonSave.onClick, onButtonSave);
        EventDelegate.Add(buttonPublish.onClick, onButtonPublish);

        EventDelegate.Add(buttonPreviousMusic.onClick, onButtonPreviousTrack);
        EventDelegate.Add(buttonNextMusic.onClick, onButtonNextTrack);
        EventDelegate.Add(buttonMusicTrack.onClick, onButtonPlayStopTrack);
    }
    
    /// <summary>
    /// Requires a loaded level. The skin index mapping is the inverse of doSave: VoidMecanic uses
    /// its SubSkinID as the index, slime is 3 and water is 4. Any other skin throws.
    /// </summary>
    private void setup() {
        BtmLevel level = BtmMain.Instance.Level;
        inputTitle.value = level.title;
        inputDescription.value = level.description;
        popupScreenSize.valueIndex( (int) level.screenSize );

        switch (level.GroundSkin) {
            case BtmBlockPalette.PaletteSlot.VoidMecanic:
                popupSkin.valueIndex(level.SubSkinID);
                break;
            case BtmBlockPalette.PaletteSlot.VoidSlime:
                popupSkin.valueIndex(3);
                break;
            case BtmBlockPalette.PaletteSlot.VoidWater:
                popupSkin.valueIndex(4);
                break;
            default:
                throw new System.Exception("unknown skin: '{0}'".format(level.GroundSkin));
        }

        // A goal outside the four listed cases leaves index 0, which is None.
        int goalValue = 0;
        switch ( level.goal ) {
            case LevelGoal.None:            goalValue = 0; break;
            case LevelGoal.MemoryBlocks:    goalValue = 1; break;
            case LevelGoal.BonusKey:        goalValue = 2; break;
            case LevelGoal.BigMama:         goalValue = 3; break;
        }
        popupGoal.valueIndex( goalValue );

        // The list is rebuilt on each show from the table, and the level's stored track ID is then
        // brought into range.
        musicValues.Clear();
        foreach (var track in MetaGame.table.musicTracksForGallery) musicValues.Add(track.name);
        musicId = level.CustomBackgroundMusicID;
        _updateMusicTrack();
    }

    /// <summary>
    /// Any negative musicId becomes the last index, and any value at or past Count becomes 0. With
    /// 10 tracks, -1 becomes 9 and 10 becomes 0. With an empty list the label lookup throws.
    /// </summary>
    private void _updateMusicTrack(bool _bCheckMusicID = true) {
        if (_bCheckMusicID) {
            if (musicId < 0) musicId = musicValues.Count - 1;
            else if (musicId >= musicValues.Count) musicId= 0;
        }
        buttonMusicTrackLabel.text = musicValues[musicId];
    }
    
    /// <summary>
    /// A track different from the preview stops the player and starts the new track. The same track
    /// stops playback and clears the preview unless _bAvoidStop is set. Example: with no preview,
    /// the first press plays the track and the second press stops it.
    /// </summary>
    private void _updateTrackPlayback(bool _bAvoidStop = false) {
        AudioNodes track = MetaGame.table.musicTracksForGallery[musicId].track;
        if (backgroundMusicPreview != track) {
            backgroundMusicPreview = track;
            Manager.audio.MusicPlayer.StopTrack();
            Manager.audio.MusicPlayer.PlayTrack(track, false);
        } else if (!_bAvoidStop) {
            Manager.audio.MusicPlayer.StopTrack();
            backgroundMusicPreview = null;
        }
    }

    private void onButtonPlayStopTrack() {
        _updateTrackPlayback();
    }

    /// <summary>
    /// Passing true means stepping to a different track always starts its preview, even if nothing
    /// was playing. Landing on the same track, as in a one-track list, keeps it playing.
    /// </summary>
    private void onButtonNextTrack() {
        ++musicId;
        _updateMusicTrack();
        _updateTrackPlayback(true);
    }

    private void onButtonPreviousTrack() {
        --musicId;
        _updateMusicTrack();
        _updateTrackPlayback(true);
    }

    /// <summary>
    /// The whole community menu closes after the save has reloaded the level.
    /// </summary>
    private void onButtonSave() {
        doSave();
        Manager.communityMenu.hide();
    }

    /// <summary>
    /// Popup indices 0 to 2 become VoidMecanic with that sub skin, 3 becomes VoidSlime and 4
    /// becomes VoidWater, the last two with sub skin 0. Any other index throws before the level is
    /// changed. An unmatched goal index falls back to None.
    /// </summary>
    private void doSave() {
        string title = inputTitle.value;
        string description = inputDescription.value;
        LevelScreenSize screenSize = (LevelScreenSize)popupScreenSize.valueIndex();

        BtmBlockPalette.PaletteSlot groundSkin;
        int subSkinID;

        switch (popupSkin.valueIndex()) {
            case 0:
                groundSkin = BtmBlockPalette.PaletteSlot.VoidMecanic;
                subSkinID = 0;
                break;
            case 1:
                groundSkin = BtmBlockPalette.PaletteSlot.VoidMecanic;
                subSkinID = 1;
                break;
            case 2:
                groundSkin = BtmBlockPalette.PaletteSlot.VoidMecanic;
                subSkinID = 2;
                break;
            case 3:
                groundSkin = BtmBlockPalette.PaletteSlot.VoidSlime;
                subSkinID = 0;
                break;
            case 4:
                groundSkin = BtmBlockPalette.PaletteSlot.VoidWater;
                subSkinID = 0;
                break;
            default:
                throw new System.Exception("unknown skin: '{0}' - '{1}'".format(popupSkin.valueIndex(), popupSkin.value));
        }

        LevelGoal goal = LevelGoal.None;
        switch ( popupGoal.valueIndex() ) {
            case 0: goal = LevelGoal.None; break;
            case 1: goal = LevelGoal.MemoryBlocks; break;
            case 2: goal = LevelGoal.BonusKey; break;
            case 3: goal = LevelGoal.BigMama; break;
        }

        DebugExt.Log("SaveLevel '{0}', size {1}, skin {2}.{3}", title, screenSize, groundSkin, subSkinID);

        // Every field is written before ReloadLevel, so the reload runs on the updated level.
        BtmMain main = BtmMain.Instance;
        BtmLevel level = main.Level;
        level.goal = (LevelGoal) popupGoal.valueIndex();
        level.goal = goal;
        level.title = title;
        level.description = description;
        level.screenSize = screenSize;
        level.GroundSkin = groundSkin;
        level.SubSkinID = subSkinID;
        level.CustomBackgroundMusicID = musicId;
        
        main.ReloadLevel(BtmLevel.LevelMode.Edit, false);
    }

    /// <summary>
    /// Passing null for cancel means cancelling only navigates back, when goBackOnCancel is set.
    /// </summary>
    private void onButtonPublish() {
        Manager.communityMenu.show(dialogPublish);
        dialogPublish.setup(doPublish, null);
    }

    /// <summary>
    /// Saves first, then force-loads the level's communityFile in play mode under the
    /// EditorValidateForPublishing context.
    /// </summary>
    private void doPublish() {
        doSave();
        
        BtmMain main = BtmMain.Instance;
        main.forceLoadLevel(main.Level.communityFile, BtmLevel.LevelMode.Play, LevelContext.EditorValidateForPublishing);
        Manager.communityMenu.hideIfIngame();
    }
}
