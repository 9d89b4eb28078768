// Stand-in for the ManagedSteam wrapper's overlay page names: the Steam platform is not here, so nothing opens them.
namespace ManagedSteam.BTM
{
	// A page of the Steam overlay.
	public enum OverlayDialog
	{
		Friends,
		Community,
		Players,
		Settings,
		OfficialGameGroup,
		Stats,
		Achievements,
	}

	// A page of the Steam overlay about one user.
	public enum OverlayDialogToUser
	{
		SteamId,
		Chat,
		JoinTrade,
		Stats,
		Achievements,
	}
}
