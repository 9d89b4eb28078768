/*
 * Runs the title screen where one of several profile disks is picked or deleted. A State value
 * gates input and is changed only through changeState, which also switches the per-disk buttons
 * and delete animations. Input is accepted only in Select and Delete, and only while the screen is
 * focused. Loading and deleting run as coroutines that first switch to Selecting or Deleting, so
 * input stays blocked until they return to Select. A mascot sprite fades to the color of the
 * hovered disk.
 */
using System;
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

public class MenuScreenTitle : MenuScreen
{
    enum State
    {
        Intro,
        Select,
        Selecting,
        Delete,
        Deleting,
    }

    public AnimationSequence sequenceIntro;
    public MenuScreenTitleDisk[] profileDisks;
    public SimpleScreenButton buttonDelete;
    public AnimationGroup animDelete;
    public MenuSprite psychobot;
    public float sequenceIntroLockDuration = 1;
    public float selectProfileDelay = 0.5f;
    public float psychobotColorFadeDuration = 0.2f;

    State state = State.Select;
    int prevMouseOverIndex = -1;
    /// <summary>
    /// Captured in Awake so hovering off a disk can fade back to it.
    /// </summary>
    Color psychobotDefaultColor;


    protected void Awake () {
        psychobotDefaultColor = psychobot.color;
    }

    bool allowInput {
        get {
            if(!focused) { return false; }

            switch(state) {
                case State.Intro: return false;
                case State.Select: return true;
                case State.Selecting: return false;
                case State.Delete: return true;
                case State.Deleting: return false;
                default: throw new ArgumentOutOfRangeException();
            }
        }
    }

    protected override void Update () {
        enableButtons(allowInput);

        // While input is blocked, base.Update and the state handling are skipped entirely.
        if(!allowInput) { return; }

        base.Update();
        updateState();
    }

    void updateState () {
        switch(state) {
            case State.Intro: break;
            case State.Select: {
                updateSelect();
                // A click in updateSelect starts a coroutine whose first part runs at once and
                // switches to Selecting, so this check sees the change in the same frame and skips
                // hover tracking.
                if(state != State.Selecting) {
                    updateMouseOver(true);
                }
                // In Select the shared delete button enters delete mode; in Delete the same button
                // leaves it.
                if(buttonDelete.isClicked) {
                    changeState(State.Delete);
                }
            }break;
            case State.Selecting: break;
            case State.Delete: {
                updateDelete();
                if(state != State.Deleting) {
                    updateMouseOver(false);
                }
                if(buttonDelete.isClicked) {
                    changeState(State.Select);
                }
            }break;
            case State.Deleting: break;
        }
    }

    void changeState (State _newState) {
        state = _newState;

        switch(_newState) {
            case State.Intro: {
                foreach(var disk in profileDisks) {
                    disk.buttonDelete.gameObject.SetActive(false);
                }
            }break;
            case State.Select: {
                foreach(var disk in profileDisks) {
                    disk.animDeleting.stop(StopMode.FinishLoop);
                    disk.buttonDelete.gameObject.SetActive(false);
                }
                // Outside delete mode the shared delete button animates on hover; in delete mode
                // it plays animDelete instead and its hover animation is turned off.
                buttonDelete.button.animOnMouseOverMode = AnimatedScreenButton.Mode.OnMouseEnterAndExit;
                animDelete.stop(StopMode.FinishLoop);
            }break;
            case State.Selecting: break;
            case State.Delete: {
                foreach(var disk in profileDisks) {
                    disk.animDeleting.play(false);
                    disk.buttonDelete.gameObject.SetActive(true);
                }
                buttonDelete.button.animOnMouseOverMode = AnimatedScreenButton.Mode.None;
                animDelete.play(false);
            }break;
            case State.Deleting: {
                foreach(var disk in profileDisks) {
                    // Disk delete buttons stay active here, but enableButtons keeps them disabled
                    // because the state is not Delete.
                    disk.animDeleting.stop(StopMode.FinishLoop);
                }
                animDelete.stop(StopMode.FinishLoop);
            }break;
            default: throw new ArgumentOutOfRangeException("_newState");
        }
    }

    void updateSelect () {
        for(int i = 0; i < profileDisks.Length; ++i) {
            var disk = profileDisks[i];
            var button = disk.buttonSelect.button;
            if(button.isClicked) {
                onLoadProfile(i);
                return;
            }
        }
    }

    void updateDelete () {
        // Escape also leaves delete mode.
        if(Input.GetKeyUp(KeyCode.Escape)) {
            changeState(State.Select);
            return;
        }

        for(int i = 0; i < profileDisks.Length; ++i) {
            var disk = profileDisks[i];
            var button = disk.buttonDelete.button;

            if(button.isClicked) {
                onDeleteProfile(i);
                return;
            }
        }
    }

    void updateMouseOver (bool _watchButtonSelect) {
        int mouseOverIndex = -1;

        for(int i = 0; i < profileDisks.Length; ++i) {
            var disk = profileDisks[i];
            var button = _watchButtonSelect ? disk.buttonSelect.button : disk.buttonDelete.button;

            // The first hovered disk in array order wins.
            if(button.isMouseOver) {
                mouseOverIndex = i;
                break;
            }
        }

        // The fade starts only when the hovered disk changes, and it starts from the current color
        // so an interrupted fade continues smoothly; an index of -1 fades back to the default
        // color.
        if(mouseOverIndex != prevMouseOverIndex) {
            var color = mouseOverIndex != -1 ? profileDisks[mouseOverIndex].color : psychobotDefaultColor;
            psychobot.fade(psychobotColorFadeDuration, psychobot.color, color);
        }

        prevMouseOverIndex = mouseOverIndex;
    }

    void enableButtons (bool _enabled) {
        for(int i = 0; i < profileDisks.Length; ++i) {
            var disk = profileDisks[i];
            // Select buttons work only in Select and disk delete buttons only in Delete; the
            // shared delete button follows allowInput alone.
            disk.buttonSelect.button.enabled = _enabled && state == State.Select;
            disk.buttonDelete.button.enabled = _enabled && state == State.Delete;
        }

        buttonDelete.button.enabled = _enabled;
    }

    void onLoadProfile (int _iProfile) {
        StartCoroutine(onLoadProfileCoroutine(_iProfile));
    }

    IEnumerator onLoadProfileCoroutine (int _iProfile) {
        changeState(State.Selecting);

        profileDisks[_iProfile].animSelect.play(false);

        // The chosen disk stays while all the others hide.
        hideProfiles(_iProfile);

        // The array position is the profile index passed to the save system.
        BtmGameSave.loadProfile(_iProfile);

        yield return waitForSeconds(selectProfileDelay);

        // Switching back to Select after leaving the screen leaves it ready for backToTitle.
        Manager.mainMenu.goToScreen(MainMenuScreen.Main);

        changeState(State.Select);
    }

    void onDeleteProfile (int _iProfile) {
        StartCoroutine(onDeleteProfileCoroutine(_iProfile));
    }

    IEnumerator onDeleteProfileCoroutine (int _iProfile) {
        changeState(State.Deleting);

        var disk = profileDisks[_iProfile];
        // The profile is cleared only after the disk's delete animation has finished.
        yield return disk.animDelete.playAndWait();

        BtmGameSave.clearProfile(_iProfile);

        // Returns to Select rather than Delete, so each deletion needs delete mode entered again.
        changeState(State.Select);
    }

    public void playIntro (bool _instant = false) {
        if(_instant) {
            // Instant mode skips the sequence and unlocks input at once.
            sequenceIntro.goToEnd();
            changeState(State.Select);
        }
        else {
            StartCoroutine(playIntroCoroutine());
        }
    }

    IEnumerator playIntroCoroutine () {
        changeState(State.Intro);

        sequenceIntro.goToStart();
        sequenceIntro.play(this);
        // Input is blocked only for sequenceIntroLockDuration, 1 second by default; the sequence
        // itself is not waited for and may still be playing.
        yield return waitForSeconds(sequenceIntroLockDuration);

        changeState(State.Select);
    }

    public void backToTitle () {
        // Only the disks other than the last profile were hidden, so those are the ones shown
        // again.
        showProfiles(BtmGameSave.lastProfile);
        changeState(State.Select);
    }

    public void teleportProfile () {
        if(BtmGameSave.lastProfile == -1) {
            // Profile 0 is loaded when lastProfile is -1, before lastProfile is used to index
            // profileDisks.
            BtmGameSave.loadProfile(0);
        }

        // just make the psychobot look be at its final target color
        // as profile might have changed during menu level and this
        // color has prolly changed
        psychobot.color = profileDisks[BtmGameSave.lastProfile].color;

        // The other disks hide instantly so the screen appears already settled on the current
        // profile.
        hideProfiles(BtmGameSave.lastProfile, true);
        
        changeState(State.Select);
    }

    void showProfiles (int _selectedProfile) {
        for(int i = 0; i < profileDisks.Length; ++i) {
            // Passing -1 matches no disk, so every disk is affected; the same holds in
            // hideProfiles.
            if(i == _selectedProfile) { continue; }
            profileDisks[i].animShow.play(false);
        }
    }

    void hideProfiles (int _selectedProfile, bool _instant = false) {
        for(int i = 0; i < profileDisks.Length; ++i) {
            if(i == _selectedProfile) { continue; }
            profileDisks[i].animShow.play(true, _instant);
        }
    }
}
