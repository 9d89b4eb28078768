/*
 * Manages community menu pages as a stack, either in the main menu or in game. show hides the top
 * page, then pushes and shows the new one. back pops to the previous page, and hide pops and hides
 * all pages along with the background. On awake every page under pagesRoot starts inactive. A
 * main-menu instance opens the main page and becomes Manager's current community menu; an in-game
 * instance only registers itself and hides its background. On destroy, the current menu falls back
 * to the other instance.
 */
using UnityEngine;
using System.Collections.Generic;

public class CommunityMenu : BaseMonoBehaviour
{
	public Transform pagesRoot;
	public MenuPageCommunityError pageError;
	public MenuPageCommunityMain pageMain;
	public MenuPageCommunityWorkshop pageWorkshop;
	public MenuPageCommunityEditor pageEditor;
	public MenuPageCommunityNewLevel pageCreate;
	public MenuPageCommunityPublish pagePublish;
	public MenuPageCommunityDelete pageDelete;
	public MenuPageCommunityEditLevel pageEditLevel;
	public MenuPageCommunityEditActor pageEditActor;
	public MenuPageCommunityValidation pageValidation;

	public GameObject background;

	public bool isInMainMenu;
	private readonly Stack<CommunityMenuPage> pageStack = new Stack<CommunityMenuPage>();
	public bool hasPage
	{
		get { return pageStack.Count > 0; }
	}

	protected void Awake()
	{
		foreach (Transform child in pagesRoot)
		{
			child.gameObject.SetActive(false);
		}

		if (isInMainMenu)
		{
			Manager.communityMenuMainMenu = this;
			Manager.communityMenu = this;
			show(pageMain);
		}
		else
		{
			Manager.communityMenuIngame = this;
			this.background.SetActive(false);
		}
	}

	protected void OnDestroy()
	{
		if (isInMainMenu)
		{
			Manager.communityMenuMainMenu = null;
			Manager.communityMenu = Manager.communityMenuIngame;
		}
		else
		{
			Manager.communityMenuIngame = null;
			Manager.communityMenu = Manager.communityMenuMainMenu;
		}
	}

	public void show (CommunityMenuPage _page)
	{
		// hide current page
		if (pageStack.Count > 0) pageStack.Peek().hide();

		// show new page
		pageStack.Push(_page);
		_page.show();

		this.background.SetActive(true);
	}

	public virtual void hide ()
	{
		while (pageStack.Count > 0)
		{
			pageStack.Pop().hide();
		}

		this.background.SetActive(false);
	}

	public void back ()
	{
		// With one page or none, nothing is left to return to, so it logs an error and closes the
		// whole menu.
		if (pageStack.Count > 1)
		{
			pageStack.Pop().hide();
			pageStack.Peek().show();
		}
		else
		{
			DebugExt.LogError("CommunityMenu.back: no page to go back to (current page: '{0}')", pageStack.Count > 0 ? pageStack.Peek().name : "none");
			hide();
		}
	}

	public void edit (ActorBase _target)
	{
		show(pageEditActor);
		pageEditActor.setup(_target);
	}

	public void showValidationErrors (string[] _errors)
	{
		pageValidation.setup(_errors);
		this.show(pageValidation);
	}

	public void hideIfIngame()
	{
		if (!isInMainMenu) hide();
	}
}
