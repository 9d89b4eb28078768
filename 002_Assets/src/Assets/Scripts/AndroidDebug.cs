/*
 * An in-game debug window that opens and closes on Space or a two-finger touch, and pauses game
 * and menu input while it is open. OnGUI draws nothing until the window is visible. Once visible,
 * it fills the main camera's pixel rect with Unity IMGUI controls. These are level controls when
 * BtmMain has a level and menu controls otherwise. Most toggles act directly on objects of the
 * current screen, and a few write public static flags. The popup buttons fire achievement, picture
 * or faceblock notifications and then hide the window.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AndroidDebug : BaseMonoBehaviour
{
	/// <summary>
	/// Gates OnGUI and decides whether the next toggle input shows or hides the window.
	/// </summary>
	private bool visible;
	/// <summary>
	/// Static switches that the window flips; they hold their values across instances and scenes.
	/// </summary>
	public static bool animateUV = true;
	public static bool displayBeam = true;
	public static bool allowPlaneXYLateUpdate = true;
	public static bool allowGarbageCollect = true;
	public static bool allowLevelLateUpdate = true;
	public TestVignetting vignette;
	public Camera clearCamera;
	public Shader backgroundShader;
	public Shader backgroundShaderOpaque;
	public Shader backgroundShaderSimple;
	public enum ShaderBackgroundMode
	{
		Original,
		OpaqueSmart,
		OpaqueAll,
		SimpleAll
	}
	/// <summary>
	/// Starts at Original, the enum's default, so the first button press moves it to OpaqueSmart.
	/// </summary>
	private AndroidDebug.ShaderBackgroundMode backgroundShaderMode;
	/// <summary>
	/// Number of ShaderBackgroundMode members (4), used to wrap the mode cycle.
	/// </summary>
	private static readonly int ShaderModeCount;
	/// <summary>
	/// Touch count seen on the previous frame, kept for edge detection in touchCountDown.
	/// </summary>
	private int touchCount;
	private bool disableOtherBackground;
	private bool displayBaseBackgroundOnly;
	/// <summary>
	/// Width in world units that separates fullscreen background sprites (wider) from small ones
	/// (this width or narrower).
	/// </summary>
	public float backgroundBoundThreshold = 8f;
	public BtmBlockPalette.PaletteSlot fillBlock;
	/// <summary>
	/// Actors created by the fill toggle; a non-empty list is what makes that toggle read as on.
	/// </summary>
	private List<ActorBase> fillEmptyCellActorList = new List<ActorBase>();
	private Vector2 scroll = Vector2.zero;
	public int meshSubdivision = 30;
	private bool displayMenuVignetting = true;
	public string menuVignetteName = "scene root/main menu/layers/foreground/vignettage sombre (anchor)/vignettage sombre (sprite)";
	private GameObject menuVignetting;
	private int achievementId;
	/// <summary>
	/// -1 means no faceblock palette slot has been found yet.
	/// </summary>
	private int faceblockId = -1;
	/// <summary>
	/// A single dummy block, reused for every faceblock popup.
	/// </summary>
	private ActorBase faceblockDummy;
	static AndroidDebug()
	{
		ShaderModeCount = Enum.GetNames(typeof(AndroidDebug.ShaderBackgroundMode)).Length;
	}
	private void showWindow()
	{
		// Pauses the input manager and blocks menu input; hideWindow undoes both, so the two must
		// stay paired.
		visible = true;
		Manager.input.paused = true;
		MenuManager.allowInput = false;
	}
	private void hideWindow()
	{
		visible = false;
		Manager.input.paused = false;
		MenuManager.allowInput = true;
	}
	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.Space) || touchCountDown(2))
		{
			if (!visible)
			{
				showWindow();
			}
			else
			{
				hideWindow();
			}
		}
		// Stored after the check so that touchCountDown compares against the previous frame's
		// count.
		touchCount = Input.touchCount;
	}
	private bool touchCountDown(int _touchCount)
	{
		// True only on the frame the count changes to exactly _touchCount: 1→2 gives true, 2→2
		// gives false, 3→2 gives true.
		return touchCount != Input.touchCount && Input.touchCount == _touchCount;
	}
	private void OnGUI()
	{
		if (!visible)
		{
			return;
		}
		GUILayout.BeginArea(Camera.main.pixelRect, "Android Debug", GUI.skin.window);
		if (GUILayout.Button("Close", new GUILayoutOption[0]))
		{
			hideWindow();
		}
		this.scroll = GUILayout.BeginScrollView(this.scroll, new GUILayoutOption[0]);
		this.drawGUI();
		GUILayout.EndScrollView();
		GUILayout.EndArea();
	}
	private void drawGUI()
	{
		// A non-null Level selects the level controls; otherwise only the menu controls are drawn.
		BtmMain instance = BtmMain.Instance;
		if (instance.Level != null)
		{
			this.drawLevelGUI();
		}
		else
		{
			this.drawMenuGUI();
		}
	}
	private void drawLevelGUI()
	{
		BtmMain instance = BtmMain.Instance;
		BtmLevel level = instance.Level;
		BtmLevelScreen currentScreen = level.CurrentScreen;
		// With no current screen, no level control can be drawn.
		if (currentScreen == null)
		{
			return;
		}
		BtmLayer layer = currentScreen.GetLayer(BtmLayer.eBtmLayerType.BLT_Background1);
		this.guiSpace();
		this.clearCamera.enabled = GUILayout.Toggle(this.clearCamera.enabled, "Clear Buffer", new GUILayoutOption[0]);
		this.guiSpace();
		level.deactivateOtherScreen = GUILayout.Toggle(level.deactivateOtherScreen, "Disable Other Screen", new GUILayoutOption[0]);
		this.guiSpace();
		layer.Root.gameObject.SetActive(GUILayout.Toggle(layer.Root.gameObject.activeSelf, "Show Background", new GUILayoutOption[0]));
		this.guiSpace();
		bool flag = GUILayout.Toggle(this.displayBaseBackgroundOnly, "Show Background Fullscreen Sprite Only", new GUILayoutOption[0]);
		// Renderers are touched only when the toggle changes, not on every GUI pass.
		if (flag != this.displayBaseBackgroundOnly)
		{
			this.displayBaseBackgroundOnly = flag;
			MeshRenderer[] componentsInChildren = layer.Root.gameObject.getComponentsInChildren<MeshRenderer>(true);
			MeshRenderer[] array = componentsInChildren;
			for (int i = 0; i < array.Length; i++)
			{
				MeshRenderer meshRenderer = array[i];
				if (this.displayBaseBackgroundOnly)
				{
					// With the default threshold of 8, a sprite 20 units wide stays visible and
					// one 3 units wide is hidden.
					meshRenderer.enabled = (meshRenderer.bounds.size.x > this.backgroundBoundThreshold);
				}
				else
				{
					meshRenderer.enabled = true;
				}
			}
		}
		this.guiSpace();
		bool flag2 = GUILayout.Toggle(this.disableOtherBackground, "Disable Other Background", new GUILayoutOption[0]);
		if (flag2 != this.disableOtherBackground)
		{
			this.disableOtherBackground = flag2;
			level.debugToggleBackgtoundActivation(this.disableOtherBackground);
		}
		Animation[] componentsInChildren2 = layer.Root.gameObject.getComponentsInChildren<Animation>(true);
		if (componentsInChildren2.Length > 0)
		{
			this.guiSpace();
			// The first Animation's enabled state stands for all of them; a change is copied to
			// every Animation in the layer.
			bool flag3 = GUILayout.Toggle(componentsInChildren2[0].enabled, "Background animation", new GUILayoutOption[0]);
			if (componentsInChildren2[0].enabled != flag3)
			{
				Animation[] array = componentsInChildren2;
				for (int j = 0; j < array.Length; j++)
				{
					Animation animation = array[j];
					animation.enabled = flag3;
				}
			}
		}
		this.guiSpace();
		if (GUILayout.Button("Shader background Mode : " + this.backgroundShaderMode, new GUILayoutOption[0]))
		{
			this.nextBackgroundShaderMode(layer);
		}
		this.guiSpace();
		BtmLayer layer2 = currentScreen.GetLayer(BtmLayer.eBtmLayerType.BLT_Physics);
		// The actor at cell 0,0 of the physics layer is the one shown or hidden by "Show Void
		// Mesh".
		ActorBase actorAt = layer2.GetActorAt(0, 0, null);
		actorAt.gameObject.SetActive(GUILayout.Toggle(actorAt.gameObject.activeSelf, "Show Void Mesh", new GUILayoutOption[0]));
		this.guiSpace();
		BtmLayer layer3 = currentScreen.GetLayer(BtmLayer.eBtmLayerType.BLT_Physics);
		layer3.Root.gameObject.SetActive(GUILayout.Toggle(layer3.Root.gameObject.activeSelf, "Show Playground", new GUILayoutOption[0]));
		this.guiSpace();
		currentScreen.Root.gameObject.SetActive(GUILayout.Toggle(currentScreen.Root.gameObject.activeSelf, "Show Screen", new GUILayoutOption[0]));
		this.guiSpace();
		if (GUILayout.Button("Vignette Mode: " + this.vignette.mode, new GUILayoutOption[0]))
		{
			this.vignette.NextMode();
		}
		this.guiSpace();
		Animation componentInChildren = instance.MainPlayer.GetComponentInChildren<Animation>();
		componentInChildren.enabled= GUILayout.Toggle(componentInChildren.enabled, "Animate Player", new GUILayoutOption[0]);
		this.guiSpace();
		AndroidDebug.animateUV = GUILayout.Toggle(AndroidDebug.animateUV, "Animate UVs", new GUILayoutOption[0]);
		this.guiSpace();
		AndroidDebug.displayBeam = GUILayout.Toggle(AndroidDebug.displayBeam, "Display Beams", new GUILayoutOption[0]);
		this.planeXYUpdateGui();
		this.garbageCollectGui();
		this.guiSpace();
		AndroidDebug.allowLevelLateUpdate = GUILayout.Toggle(AndroidDebug.allowLevelLateUpdate, "Late Level Update", new GUILayoutOption[0]);
		this.guiSpace();
		// The toggle state is derived from the list. If the fill creates no actors, the toggle
		// reads as off again on the next pass.
		bool flag4 = this.fillEmptyCellActorList.Count > 0;
		bool flag5 = GUILayout.Toggle(flag4, "Fill Empty Cell With Blocks", new GUILayoutOption[0]);
		if (flag5 != flag4)
		{
			if (flag5)
			{
				this.fillEmptyCellActorList = layer2.createDebugActorsInEmptyCell(this.fillBlock);
			}
			else
			{
				// Turning the toggle off destroys every created actor and empties the list, which
				// brings the derived state back to off.
				foreach (ActorBase current in this.fillEmptyCellActorList)
				{
					current.GppDestroy();
				}
				this.fillEmptyCellActorList.Clear();
			}
		}
		this.popupGui();

	}
	private void drawMenuGUI()
	{
		this.planeXYUpdateGui();
		this.garbageCollectGui();
		this.unlockAllGui();
		this.menuVignettingGui();
		this.popupGui();
	}
	private void garbageCollectGui()
	{
		this.guiSpace();
		AndroidDebug.allowGarbageCollect = GUILayout.Toggle(AndroidDebug.allowGarbageCollect, "Garbage Collect Every n Frames", new GUILayoutOption[0]);
	}
	private void unlockAllGui()
	{
		if(BtmGameProfile.current == null)
		{
			return;
		}
		this.guiSpace();
		if(GUILayout.Button("Unlock All", new GUILayoutOption[0]))
		{
			BtmGameProfile.current.unlockAll_cheat();
		}
	}

	private void menuVignettingGui()
	{
		if(!this.menuVignetting)
		{
			this.menuVignetting = GameObject.Find(this.menuVignetteName);
			if(!this.menuVignetting)
			{
				return;
			}
		}
		this.guiSpace();
		this.displayMenuVignetting = GUILayout.Toggle(this.displayMenuVignetting, "Display Vignetting", new GUILayoutOption[0]);
		this.menuVignetting.renderer.enabled= this.displayMenuVignetting;
	}

	private void popupGui()
	{
		this.guiSpace();
		if (GUILayout.Button("Show achievement popup", new GUILayoutOption[0]))
		{
			AchievementTable achievements = BtmMain.Instance.GameplayTable.achievements;
			Manager.achievement.popup.onAchievementUnlocked(this.achievementId);
			// Cycles through the table. With 5 achievements, id 4 wraps to 0.
			this.achievementId = (this.achievementId + 1) % achievements.achievements.Length;
			this.hideWindow();
		}
		if (Manager.levelEnd && Manager.levelEnd.mayaPicturePopup)
		{
			this.guiSpace();
			if(GUILayout.Button("Show maya popup", new GUILayoutOption[0]))
			{
				Manager.levelEnd.mayaPicturePopup.onUnlockPicture(0);
				this.hideWindow();
			}
			this.guiSpace();
			if (GUILayout.Button("Show robot popup", new GUILayoutOption[0]))
			{
				Manager.levelEnd.robotPicturePopup.onUnlockPicture(0);
				this.hideWindow();
			}
		}
		// Searched lazily, and searched again on each GUI pass while no slot has been found.
		if(faceblockId <0)
		{
			faceblockId = findNexFaceblockId();
		}
		if (faceblockId >=0 && BtmMain.Instance && BtmMain.onCollectBlock != null)
		{
			this.guiSpace();
			if(GUILayout.Button("Show faceblock popup", new GUILayoutOption[0]))
			{
				// Notifications are forced only for the span of the Invoke call and reset right
				// after it.
				FaceblockPopup.forceFaceblockNotifications = true;
				if(!faceblockDummy)
				{
					faceblockDummy = new BtmBlockBase();
				}
				// The slot number is cast to a palette slot; that slot's prefab supplies the
				// dummy's material.
				ActorBase prefab = BtmGameplayTable.Current.m_defaultBlockPalette[(BtmBlockPalette.PaletteSlot)this.faceblockId].prefab;
				faceblockDummy.ID = this.faceblockId;
				faceblockDummy.Material = prefab.Material;
				BtmMain.onCollectBlock.Invoke(faceblockDummy);
				FaceblockPopup.forceFaceblockNotifications = false;
				// Advances so that the next press shows the next faceblock-eligible slot.
				this.faceblockId = findNexFaceblockId();
				hideWindow();
			}
		}
	}
	private int findNexFaceblockId()
	{
		// Starting from -1 gives slot 0. The search wraps around modulo NumSlots.
		int faceblockId = (this.faceblockId + 1)% BtmBlockPalette.NumSlots;
		int i = 0;
		while(!BtmGameplayTable.Current.m_defaultBlockPalette[(BtmBlockPalette.PaletteSlot)faceblockId].showInFaceblock)
		{
			faceblockId = (faceblockId + 1)%BtmBlockPalette.NumSlots;
			++i;
			// Returns -1 after more than 100 further steps with no slot marked showInFaceblock.
			if(i>100)
			{
				return -1;
			}
		}
		
		return faceblockId;
	}
	
	private void nextBackgroundShaderMode(BtmLayer backgroundLayer)
	{
		// Wraps over the four modes: SimpleAll (3) + 1 gives 0, Original.
		this.backgroundShaderMode = (AndroidDebug.ShaderBackgroundMode)(((int)this.backgroundShaderMode + 1) % AndroidDebug.ShaderModeCount);
		Shader shader = null;
		Shader shader2 = null;
		// shader is for renderers wider than backgroundBoundThreshold and shader2 for the others.
		// OpaqueSmart makes only the wide sprites opaque.
		switch (this.backgroundShaderMode)
		{
		case AndroidDebug.ShaderBackgroundMode.Original:
			shader = this.backgroundShader;
			shader2 = this.backgroundShader;
			break;
		case AndroidDebug.ShaderBackgroundMode.SimpleAll:
			shader = this.backgroundShaderSimple;
			shader2 = this.backgroundShaderSimple;
			break;
		case AndroidDebug.ShaderBackgroundMode.OpaqueSmart:
			shader = this.backgroundShaderOpaque;
			shader2 = this.backgroundShader;
			break;
		case AndroidDebug.ShaderBackgroundMode.OpaqueAll:
			shader = this.backgroundShaderOpaque;
			shader2 = this.backgroundShaderOpaque;
			break;
		}
		MeshRenderer[] componentsInChildren = backgroundLayer.Root.gameObject.getComponentsInChildren<MeshRenderer>(true);
		MeshRenderer[] array = componentsInChildren;
		for (int i = 0; i < array.Length; i++)
		{
			MeshRenderer meshRenderer = array[i];
			// Assigning through .material changes the shader of each renderer's own material.
			meshRenderer.material.shader=((meshRenderer.bounds.size.x <= this.backgroundBoundThreshold) ? shader2 : shader);
		}
	}
	private void planeXYUpdateGui()
	{
		this.guiSpace();
		AndroidDebug.allowPlaneXYLateUpdate = GUILayout.Toggle(AndroidDebug.allowPlaneXYLateUpdate, "PlaneXY LateUpdate", new GUILayoutOption[0]);
	}
	private void guiSpace()
	{
	}
}
