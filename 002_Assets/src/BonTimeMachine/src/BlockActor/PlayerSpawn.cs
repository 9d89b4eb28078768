/*
 * Spawn point for one player, kept in the level's spawn list instead of a screen. Init adds it to
 * the list and resolves id clashes. Start settles its ePlayerID, forcing One when it is the only
 * spawn or when no spawn holds One, and otherwise asking the level for an automatic id if none is
 * set. In edit mode Start hides the matching player. In play it places, shows and orients that
 * player, and for player One it also makes it the current player and re-registers it.
 * Instantiating a spawn in the editor removes the other spawns.
 */
using UnityEngine;

/*********************************************************************************/
/// <summary>
/// 
/// class PlayerSpawn
/// 
/// Invisible actor attached to the grid to permit physical / visual / editor debug
/// Keep track of where to spawn the player in the level 
/// 
/// </summary>
public class PlayerSpawn : InvisibleBlockBase
{
    /// <summary>
    /// Values are cast to int as PlayerManager indexes, so One maps to 0 and Six to 5; Undetermined
    /// marks a spawn with no player yet.
    /// </summary>
    public enum ePlayerID
    {
        One = 0,
        Two,
        Three,
        Four,
        Five,
        Six,

        Undetermined,
    }
	

	/*********************************************************************************/
	#region Properties

	[BtmEditorData("InventorySize", true, false, null)]
	public int InventorySize
	{
		get
		{
			// The inventory size lives on the level; without a level the getter reports 6 and the
			// setter drops the value. Sets clamp to 0..10, so 15 stores 10.
			return (m_level != null) ? m_level.InventoryMaxSizeInGame : 6;
		}
		set
		{
			if (m_level != null)
			{
				m_level.InventoryMaxSizeInGame = Mathf.Clamp(value, 0, 10);
			}
		}
	}

	[BtmEditorData("FacingRight", "Is the player is facing right when spawned")]
	public bool FacingRight { get { return m_bFacingRight; } set { m_bFacingRight = value; } }

    [BtmEditorLiveTweakData("PlayerID", "The player spawned")]
    public ePlayerID PlayerID
    {
        get
        {
            return m_playerID;
        }
        set
        {
            m_playerID = value;

            // Setting a concrete id asks the level to resolve clashes with other spawns; setting
            // Undetermined skips this.
            if(m_level != null && m_playerID != ePlayerID.Undetermined)
            {
                m_level.PlayerSpawnUndetermineConflictingSpawn(this);
            }
        }
    }

	#endregion

	// Player this node is attached to in game
	protected Psychobot m_player;

	// Player orientation when spawned
	[HideInInspector]
	[SerializeField]
	protected bool m_bFacingRight = true;
	
	[HideInInspector]
	[SerializeField]
	protected ePlayerID m_playerID = ePlayerID.Undetermined;
	

	/*********************************************************************************/
	public PlayerSpawn() : base()
	{
	}

	/*********************************************************************************/
	public override void Start()
	{
		base.Start();

		// Determine player id
		if (PlayerID != ePlayerID.One)
		{
			// Example: a level whose only spawn is set to Three has it changed to One.
			if (m_level.PlayerSpawnCount() == 1)
			{
				PlayerID = ePlayerID.One;
			}
			else if (!m_level.PlayerSpawnContainsPlayerId(ePlayerID.One))
			{
				PlayerID = ePlayerID.One;
			}
		}
		
		// Reached with Undetermined only when other spawns exist and one of them already holds
		// One.
		if (PlayerID == ePlayerID.Undetermined)
		{
			m_level.PlayerSpawnAutoID(this);
		}

		// Editor or game spawn
		if (m_level.IsInEditMode())
		{
			m_player = m_level.Main.PlayerManager.GetPlayer((int) m_playerID);
			if (m_player != null)
			{
				m_player.Visible = false;
			}
		}
		else if (m_level.Mode == BtmLevel.LevelMode.Play && m_playerID != ePlayerID.Undetermined)
		{
			m_player = m_level.Main.PlayerManager.GetPlayer((int) m_playerID);
			if (m_player != null)
			{
				// Initialize 
				m_player.x = x;
				m_player.y = y;
				m_player.Visible = true;
				m_player.MakePoseT();
				m_player.forceFacingRight(FacingRight);

				if (m_playerID == ePlayerID.One)
				{
					m_level.Main.PlayerManager.ChangePlayer(m_player);
					m_player.RepositionnateCamera();

					// Force register in screen
					m_player.Unregister();
					m_player.Register();
				}

				m_player.MakePortalAppeareance();
			}
		}
	}
	
	/*********************************************************************************/
	public override bool CanDoEditorCopyFrom(int _li, int _co)
	{
		// Spawns always refuse the editor's copy-from operation.
		return false;
	}

	/*********************************************************************************/
	public override void Init()
	{
		// Register in the level, not directly the screen
		if (m_level != null)
		{
			m_level.PlayerSpawnAdd(this);
			// Clashes are resolved as soon as the spawn joins the list, before Start runs its own
			// id logic.
			m_level.PlayerSpawnUndetermineConflictingSpawn(this);
		}
	}

	/*********************************************************************************/
	public override void OnEditiorInstanciated()
	{
		base.OnEditiorInstanciated();

		// Destroys others
		if (m_level.PlayerSpawnCount() != 1)
		{
			m_level.PlayerSpawnEditorDestroyAllButThis(this);
		}
	}

	/*********************************************************************************/
	public override void OnEditiorDestroyed()
	{
		base.OnEditiorDestroyed();

		// Register in the level, not directly the screen
		m_level.PlayerSpawnRemove(this);
	}

} // END of PlayerSpawn
