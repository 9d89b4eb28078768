/*
 * Runs the pause menu shown over a level. Awake registers the menu in Manager.ingameMenu, wires
 * the three panel buttons and three fullscreen resume areas, resets the animations and fills the
 * level title. show and hide play the appear and disappear animations together with a level fade;
 * hide then asks BtmMain to unload the menu. Retry, main menu and resume each hand control back to
 * BtmMain. The menu also removes itself whenever BtmMain raises onEnterMainMenu, and it
 * unsubscribes in OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IngameMenu : BaseScreenButtonBehavior
{
  public MenuScreenGallery screen;
  public SimpleScreenButton buttonRetry;
  public SimpleScreenButton buttonMainMenu;
  public SimpleScreenButton buttonResume;
  public ScreenButton buttonResumeFullscreen1;
  public ScreenButton buttonResumeFullscreen2;
  public ScreenButton buttonResumeFullscreen3;
  public AnimationGroupWithDelay animOpenPanels;
  public AnimationGroupWithDelay animAppear;
  public AnimationGroupWithDelay animDisappear;
  public UILabel levelTitle;
  public string levelTitleFormat;

  protected void Awake()
  {
    // unload sets this back to null, so the field only points to a live menu.
    Manager.ingameMenu = this;

    buttonRetry.button.onClick += onButtonRetry;
    buttonMainMenu.button.onClick += onButtonMainMenu;
    buttonResume.button.onClick += onButtonResume;

    initButton(buttonResumeFullscreen1);
    initButton(buttonResumeFullscreen2);
    initButton(buttonResumeFullscreen3);

    screen.focusState = MenuScreenState.Focused;
    // The panels start at the end of their animation and animAppear starts at its first frame,
    // ready for show to play it.
    animOpenPanels.goToEnd();
    animAppear.goToStart();

    levelTitle.text = BtmMain.Instance.GetLevelTitle(levelTitleFormat);

    BtmMain.onEnterMainMenu += onEnterMainMenu;
  }

  protected void OnDestroy()
  {
    BtmMain.onEnterMainMenu -= onEnterMainMenu;
  }

  public void unload()
  {
    Destroy(gameObject);
    // Destroy only takes effect at the end of the frame, but the manager reference is cleared at
    // once.
    Manager.ingameMenu = null;
  }

  protected override void Update()
  {
    base.Update();

    if (buttonResumeFullscreen1.isClicked || buttonResumeFullscreen2.isClicked || buttonResumeFullscreen3.isClicked)
    {
      // A click on a fullscreen resume area counts only when the pointer is not over one of the
      // three panel buttons, so clicking a panel button does not also resume.
      if (!buttonRetry.button.isMouseOver && !buttonMainMenu.button.isMouseOver && !buttonResume.button.isMouseOver)
      {
        onButtonResume();
      }
    }
  }

  // Appearance and disappearance animations.
  public Coroutine show(bool _disableButtons)
  {
    return StartCoroutine(showCoroutine(_disableButtons));
  }

  private IEnumerator showCoroutine(bool _disableButtons)
  {
    BtmMain.Instance.LevelFadeIn(false);

    if (_disableButtons)
    {
      // Nothing in this class turns these buttons back on.
      buttonRetry.gameObject.SetActive(false);
      buttonMainMenu.gameObject.SetActive(false);
      buttonResume.gameObject.SetActive(false);
    }

    yield return animAppear.playAndWait(false);
  }

  public Coroutine hide()
  {
    return StartCoroutine(hideCoroutine());
  }

  private IEnumerator hideCoroutine()
  {
    yield return animDisappear.playAndWait(false);
    BtmMain.Instance.LevelFadeOut(false);
    BtmMain.Instance.unloadIngameMenu();
  }

  // Button callbacks.
  private void onButtonRetry()
  {
    StartCoroutine(onButtonRetryCoroutine());
  }

  private IEnumerator onButtonRetryCoroutine()
  {
    // Retry is requested first, so the level reloads while the menu animates out.
    BtmMain.Instance.retry();

    yield return animDisappear.playAndWait(false);
    BtmMain.Instance.LevelFadeOut(false);
    BtmMain.Instance.unloadIngameMenu();
  }

  private void onButtonMainMenu()
  {
    StartCoroutine(onButtonMainMenuCoroutine());
  }

  private IEnumerator onButtonMainMenuCoroutine()
  {
    BtmMain main = BtmMain.Instance;

    // Community levels go back to the Community page; any other level, or no level at all, goes to
    // Play.
    MainMenuScreen page = main.Level != null && main.Level.Type == BtmLevel.LevelType.Community
      ? MainMenuScreen.Community
      : MainMenuScreen.Play;
    // Loading starts before the animations, so it overlaps with them and is awaited only
    // afterwards.
    Coroutine loading = main.preloadMainMenu(page, true);

    yield return waitForSimultaneous(
      animDisappear.playCoroutine(false), 
      animOpenPanels.playCoroutine(true));

    // Wait for the main menu to be loaded.
    yield return loading;
    main.activateMainMenu();
  }

  private void onEnterMainMenu()
  {
    BtmMain.Instance.unloadIngameMenu();
  }

  private void onButtonResume()
  {
    // Resume has the same effect as the pause key: it toggles the menu closed.
    BtmMain.Instance.toggleIngameMenu();
  }
}
