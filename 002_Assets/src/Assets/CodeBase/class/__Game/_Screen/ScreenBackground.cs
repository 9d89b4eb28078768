/*
 * Fits a background prefab instance to a level screen and supplies its ambient colour. The spawner
 * assigns Spawner, then calls init, which centres the object on the screen with a small offset.
 * init then scales the object by the ratio between the bounds of the size it was authored for and
 * the bounds of the level's actual size. Bounds come from a per-size table plus a fixed margin.
 * The ambient colour is either a locally stored override or the spawner's palette colour, and
 * changing it asks the current screen to refresh.
 */
using System;
using UnityEngine;

public class ScreenBackground : BaseMonoBehaviour
{
  public enum Bound
  {
    Inner,
    Outer,
    OuterOuter,
  }

  private static Color DefaultColor = Color.white;

  /// <summary>
  /// Indexed by casting LevelScreenSize to int, so the enum order must match the table order.
  /// </summary>
  private static readonly Vector2[] innerSizes = BtmLevel.screenSizes;
  /// <summary>
  /// Added once per side for Outer and twice per side for OuterOuter, so an inner size (w, h) gives
  /// (w+6, h+6) and (w+12, h+12).
  /// </summary>
  private static readonly Vector2   margin     = new Vector2(3.00f, 3.00f);

	
  [HideInInspector][SerializeField]
  private bool m_bOverrideColor;

  [SerializeField][HideInInspector]
  private Color m_ambiantColor = Color.white;

  /// <summary>
  /// The size and bound the prefab was authored at. setScale divides by these bounds, so the scale
  /// is 1 when the level size equals referenceSize.
  /// </summary>
  public LevelScreenSize referenceSize = LevelScreenSize.Medium;
  public Bound referenceBound = Bound.Outer;

  protected ScreenBackgroundSpawner m_spawner;


  [BtmEditorData("OverrideAmbiantColor", null, null, true, true, null, -1)]
  public bool OverrideAmbiantColor
  {
    get
    {
      return m_bOverrideColor;
    }

    set
    {
      m_bOverrideColor = value;

      // Refreshes whichever screen is current, not only the attached one, and is skipped before a
      // spawner is assigned.
      if (null != m_spawner)
        m_spawner.Level.CurrentScreen.RefreshAmbiantColor();
    }
  }


  [BtmEditorData("AmbiantColor", null, null, true, true, null, -1)]
  public Color AmbiantColor
  {
    get
    {
      if (m_bOverrideColor) return m_ambiantColor;
      if (null != m_spawner) return m_spawner.ScreenAmbiantColor;
      return DefaultColor;
    }

    set
    {
      // Writes are dropped while the override is off, since the getter would ignore the stored
      // value.
      if ( m_bOverrideColor )
      {
        m_ambiantColor = value;

        if (null != m_spawner && m_spawner.Level.CurrentScreen == m_spawner.AttachedScreen)
          m_spawner.Level.CurrentScreen.RefreshAmbiantColor();
      }
    }
  }


  public ScreenBackgroundSpawner Spawner
  {
    set
    {
      m_spawner = value;
    }
  }


  public void Awake ()
  {
    foreach( Transform child in transform )
    {
      Vector3 childPosition = child.localPosition;

      // Children placed behind z = -1 start deactivated.
      if( childPosition.z < -1.0f)
        child.gameObject.SetActive(false);
    }
  }


  private LevelScreenSize getSize(BtmLevel _level)
  {
    // The size is matched by playable width alone. Any other width logs an error and falls back to
    // Medium.
    switch( _level.PlayableScreenW )
    {
    case 15:
      return LevelScreenSize.Large;
    case 11:
      return LevelScreenSize.Medium;
    case 9:
      return LevelScreenSize.Small;
    default:
      DebugExt.LogError("Unknown screen size {0}x{1}", _level.PlayableScreenW, _level.PlayableScreenH);
      return LevelScreenSize.Medium;
    }
  }


  public Vector2 innerSize
  {
    get { return innerSizes[(int)referenceSize]; }
  }

  public Vector2 outerSize
  {
    get { return innerSize + margin * 2.0f; }
  }

  public Vector2 outerOuterSize
  {
    get { return innerSize + margin * 4.0f; }
  }


  public static Vector2 getInnerSize(LevelScreenSize _size)
  {
    return innerSizes[(int)_size];
  }

  public static Vector2 getOuterSize(LevelScreenSize _size)
  {
    return innerSizes[(int) _size] + (margin * 2.0f);
  }

  public static Vector2 getOuterOuterSize(LevelScreenSize _size)
  {
    return innerSizes[(int) _size] + (margin * 4.0f);
  }


  public static Vector2 getBounds(LevelScreenSize _size, Bound _bound)
  {
    switch (_bound)
    {
      case Bound.Inner:
        return getInnerSize(_size);

      case Bound.Outer:
        return getOuterSize(_size);

      case Bound.OuterOuter:
        return getOuterOuterSize(_size);

      default:
        throw new ArgumentOutOfRangeException("_bound");
    }
  }


  public void init(BtmLevelScreen _screen)
  {
    Vector3 newPosition = Vector3.zero;
    _screen.GetCenterPos(out newPosition.x, out newPosition.y);
    newPosition.x +=  0.15f;
    newPosition.y += -0.15f;
    transform.position = newPosition;

    LevelScreenSize screenSize = getSize(_screen.Level);

    setScale(transform, screenSize);
  }


  private void setScale(Transform _transform, LevelScreenSize _screenSize)
  {
    var origSize = getBounds(referenceSize, referenceBound);
    var finalSize = getBounds(_screenSize, referenceBound);
    var newScale = finalSize.div(origSize);
    _transform.localScale2d(newScale);
  }
}
