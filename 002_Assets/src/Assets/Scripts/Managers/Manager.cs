/*
 * Global static slots through which the game reaches its managers and menus; each field is null
 * until other code assigns it. The menu property keeps a stack, so setting it to null returns to
 * the previous menu.
 */
using System;
using System.Collections.Generic;
using Action = System.Action;

using UnityEngine;


public static class Manager
{
	public static AudioManager audio;
	public static CustomManager custom;
	public static FeedbackManager feedback;
	public static ParticleManager particle;
	public static CameraEffectManager camera;
	public static UpdateManager update;
	public static ScreenshotManager screenshot;

	public static BtmGamepadManager gamepad;
	public static BtmInputManager input;
	public static BtmInputProfile action;

	public static CommunityMenu communityMenu;
	public static CommunityMenu communityMenuMainMenu;
	public static CommunityMenu communityMenuIngame;
	public static IngameMenu ingameMenu;
	public static ScreenLevelEnd levelEnd;
	public static MainMenu mainMenu;
	
	private static MenuManager _menu;

	public static QualitySettingsManager quality;
	public static UserSettingsManager settings;
	public static AchievementManager achievement;
	public static LeaderboardManager leaderboard;
	public static IngameLabelManager ingameLabel;

	private static readonly Stack<MenuManager> menuStack = new Stack<MenuManager>();
	public static MenuManager menu
	{
		get { return _menu; }
		// A non-null value is pushed and becomes current; null pops the top and restores the one
		// below. Either way the current menu's enabled flag follows MenuManager.allowInput. The
		// assert compares only with the current menu, and setting null on an empty stack throws
		// InvalidOperationException.
		set
		{
			if (value != null)
			{
				DebugExt.AssertError(_menu != value, "MenuManager '{0}' already registered!", value);
				_menu = value;
				menuStack.Push(value);
				_menu.enabled = MenuManager.allowInput;
			}
			else
			{
				menuStack.Pop();
				if (menuStack.Count > 0)
				{
					_menu = menuStack.Peek();
					_menu.enabled = MenuManager.allowInput;
				}
			}
		}
	}
}
