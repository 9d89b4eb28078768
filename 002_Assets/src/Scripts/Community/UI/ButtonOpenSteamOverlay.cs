/*
 * Holds only inspector fields: two button references, two overlay dialog settings and a custom URL
 * string.
 */
using ManagedSteam.BTM;
using UnityEngine;

public class ButtonOpenSteamOverlay : BaseMonoBehaviour {
	public UIButton button;
	public SimpleScreenButton simpleButton;
	
	public OverlayDialog page;
	public OverlayDialogToUser userPage;
	public string customUrl;
}
