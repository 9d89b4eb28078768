/*
 * Confirm-or-cancel page. Awake wires both buttons, and setup stores the callbacks for the next
 * press. Each button may first step the community menu back and then invokes its callback.
 */
using System;

public class MenuPageCommunityDialog : CommunityMenuPage {
    public UIButton buttonOK;
    public UIButton buttonCancel;

    public bool goBackOnOK;
    public bool goBackOnCancel = true;

    private System.Action callbackOK;
    private System.Action callbackCancel;

    protected void Awake() {
        EventDelegate.Add(buttonOK.onClick, onButtonOK);
        EventDelegate.Add(buttonCancel.onClick, onButtonCancel);
    }
    
    public void setup(System.Action _callbackOK, System.Action _callbackCancel = null) {
        callbackOK = _callbackOK;
        callbackCancel = _callbackCancel;
    }

    /// <summary>
    /// setup must have stored a non-null OK callback before OK is pressed. back() runs before the
    /// callback, so the callback acts on the page it returns to.
    /// </summary>
    private void onButtonOK() {
        if (goBackOnOK) Manager.communityMenu.back();
        callbackOK();
    }

    private void onButtonCancel() {
        if (goBackOnCancel) Manager.communityMenu.back();
        if (callbackCancel != null) callbackCancel();
    }
}
