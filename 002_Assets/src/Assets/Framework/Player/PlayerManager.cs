/*
 * Creates and owns the fixed set of MaxPlayer player-controlled Psychobot actors and forwards
 * level load and unload to them. The first player starts as the current one, and ChangePlayer can
 * switch to another visible player. Queries over the set report portal grabs, rewind-incompatible
 * states and which player stands on a cell. A separate duplicate-free list records stuck players
 * and is cleared on each level load.
 */
using UnityEngine;
using System.Collections.Generic;


public class BtmPlayerManager
{
    //Setup
    public const int MaxPlayer = 1;
    
    //Refs
    protected BtmMain       m_main;

    // List of registered psychobots ("players")
    protected Psychobot     m_mainPlayer;
    /// <summary>
    /// Indexed 0..MaxPlayer-1, and every slot is filled in the constructor.
    /// </summary>
    protected Psychobot[]   m_players;
    
    
    // Constructor
    public BtmPlayerManager(BtmMain _main)
    {
        m_main          = _main;

        m_players       = new Psychobot[MaxPlayer];
        for (int p = 0; p < m_players.Length; p++)
        {
            m_players[p] = _createPlayer();
            // Names count from 1, so slot 0 is named Psychobot - P1.
            m_players[p].name = "Psychobot - P" + (p + 1);
        }

        m_mainPlayer        = m_players[0];
    }

    // Creates a psychobot
    protected  Psychobot _createPlayer()
    {
        // Both starting coordinates are -10.
        float InitOffScreenValue = -10;
        Psychobot playerCreated  = BtmFactory.CreateActor((int)BtmBlockPalette.PaletteSlot.Psychobot, InitOffScreenValue, InitOffScreenValue, null, BtmLayer.eBtmLayerType.BLT_Player, false, false) as Psychobot;

        // lets not celebrate his first entering in the game again, that would be embar. Still let him register his own type.
        playerCreated.Visible = false;
        playerCreated.AllowRegister(true);

        return playerCreated;
    }

    public Psychobot CurrentPlayer
    {
        get { return m_mainPlayer; }
    }

    public Psychobot GetPlayer(int _id)
    {
        // Out-of-range IDs give null instead of throwing.
        if (_id >= 0 && _id < m_players.Length)
            return m_players[_id];
        return null;
    }

    public void OnLevelUnloaded()
    {
        for (int p = 0; p < m_players.Length; p++)
            m_players[p].LevelUnloaded();
    }

    public void OnLevelLoaded()
    {
        // Stuck entries from the previous level are dropped before the players receive the new
        // level.
        ClearPlayerStuck();
        for (int p = 0; p < m_players.Length; p++)
        {
            m_players[p].Level = m_main.Level;
            m_players[p].LevelLoaded();
        }
        // Only the first player is made visible here.
        m_players[0].MakeSureVisible();
    }
    
    //Some modules that need to know current player states in general for player level assigned methods
    public bool AnyPlayerPortalGrabbed
    {
        get
        {
            for (int s = 0; s < m_players.Length; s++)
            {
                Psychobot currPlayer = m_players[s];
                // Hidden players are ignored even if their moves handler is in the portal exit
                // grab state.
                if (currPlayer.Visible && currPlayer.MovesHandlerState == BtmMovesHandler.MovesHandlerState.eMHS_PortalExitGrab)
                    return true;
            }

            return false;
        }
    }

    // STUCK
    private List<Psychobot> m_playersStuck = new List<Psychobot>(6);

    private void ClearPlayerStuck()
    {
        m_playersStuck.Clear();
    }

    public void AddToStuckPlayer(Psychobot _psy)
    {
        // The Contains check keeps each player in the list at most once, so one
        // RemoveToStuckPlayer call clears it.
        if (!m_playersStuck.Contains(_psy))
            m_playersStuck.Add(_psy);
    }

    public void RemoveToStuckPlayer(Psychobot _psy)
    {
        m_playersStuck.Remove(_psy);
    }

    public bool AnyPlayerStuck
    {
        get
        {
            return m_playersStuck.Count > 0;
        }
    }

    public Psychobot GetPlayerAt(int _globalLi, int _globalCo)
    {
        Psychobot curr = null;
        for (int s = 0; s < m_players.Length; s++)
        {
            curr = m_players[s];
            // Only visible players match, and the first in slot order wins.
            if (curr.Visible && curr.GlobalCoID == _globalCo && curr.GlobalLiID == _globalLi)
                return curr;
        }
        return null;
    }

    public bool ChangePlayer(Psychobot _newPlayer)
    {
        // Returns false and keeps the current player when the candidate already is current or is
        // hidden.
        if (_newPlayer == m_mainPlayer) return false;
        if (!_newPlayer.Visible) return false;

        m_mainPlayer = _newPlayer;
        return true;
    }

    public void HidePlayers()
    {
        for (int p = 0; p < m_players.Length; p++)
            m_players[p].Visible = false;
    }

	public bool AnyPlayerInRewindIncompatibleState()
	{
		for (int p = 0; p < m_players.Length; p++)
		{
			var curPlayer = m_players[p];
			// Unregistered players are skipped.
			if (curPlayer.Registered && curPlayer.IsInRewindIncompatibleState())
				return true;
		}
		return false;
	}
}
