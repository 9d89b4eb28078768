/*
 * Places a screen background for the level screen at the actor's grid cell. Init finds that screen
 * and attaches the spawner to it. OnParamLoaded then instantiates the prefab chosen by the level's
 * ground skin, sub-skin and background ID. Changing the ID destroys the current instance and
 * spawns the new one.
 */
using System.IO;
using UnityEngine;
using BinaryWriter = System.IO.BinaryWriter;

public class ScreenBackgroundSpawner : ActorBase
{
  public int m_IDBackground;

  protected ScreenBackground m_background;
  protected BtmLevelScreen   m_screen;


  [BtmEditorData("IDBackground", null, null, true, true, null, -1)]
  public int IDBackground
  {
    get { return m_IDBackground; }
    set
    {
      if (m_IDBackground != value)
      {
        int backgroundCount = m_level.Main.GameplayTable.m_defaultBackgroundPalette.GetBackgroundList(m_level.GroundSkin, m_level.SubSkinID).Length;
        // Wraps around the palette: with 4 backgrounds, setting -1 gives 3 and setting 4 gives 0.
        if( value < 0 )
          m_IDBackground = backgroundCount - 1;
        else if (value >= backgroundCount)
          m_IDBackground = 0;
        else
          m_IDBackground = value;

        _onBackgroundIDchanged();
      }
    }
  }


  public BtmLevelScreen AttachedScreen { get { return m_screen; } }
  public ScreenBackground ScreenBackground { get { return m_background; } }
  public Color ScreenAmbiantColor { get
    {
      return m_level.Main.GameplayTable.m_defaultBackgroundPalette.GetBackgroundAmbiantColor(m_level.GroundSkin, m_level.SubSkinID);
    }
  }


  public void SpawnBackgroundIfNotCreated()
  {
    if (null == m_background)
      _spawnBackground();
  }


	public override bool CanDoEditorCopyFrom(int _li, int _co)
	{
		return false;
	}


  protected void _onBackgroundIDchanged()
  {
    if( null != m_background )
    {
      DestroyImmediate(m_background.gameObject);
      // Clearing the reference is required, because _spawnBackground returns early while a
      // background is set.
      m_background = null;
    }

    _spawnBackground();
  }


  protected void _spawnBackground()
  {
    // Does nothing without an attached screen, so a spawner outside any screen never creates a
    // background.
    if (null != m_background || null == m_screen) return;

    ScreenBackground background = m_level.Main.GameplayTable.m_defaultBackgroundPalette.GetBackground(m_level.GroundSkin, m_level.SubSkinID, m_IDBackground);

    m_background = Instantiate(background) as ScreenBackground;
    // Gives the instance access to the palette ambient colour and to the level's current screen.
    m_background.Spawner = this;

    m_background.transform.parent = gameObject.transform;

    m_background.init(m_screen);
  }


  public override void Init()
  {
    base.Init();

    m_screen = m_level.GetScreenAtSafe(x, y);
    if (null != m_screen)
      m_screen.AttachBackgroundSpawner(this);
  }


  public override void OnParamLoaded()
  {
    _spawnBackground();
  }


  protected override void _recomputeDepthPositionning()
  { }


  protected override void _register()
  {
    if( m_bAllowRegister )
    {
      if( !m_bRegistered )
      {
        m_level.RegisterActor(this);
        m_bRegistered = true;
      }
    }

    else if( null != m_level )
    {
      // When registration is not allowed, the actor is only parented under the level root.
      m_transform.parent = m_level.Root;
    }
  }


  protected override void _unregister()
  {
    if (m_bAllowRegister && m_bRegistered)
    {
      m_level.UnregisterActor(this);
      m_bRegistered = false;
    }
  }
}
