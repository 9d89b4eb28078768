/*
 * Makes a switch the player toggles through input focus. Init marks the switch as needing manual
 * activation. The toggle is deferred from OnInputFocusBegin to TacUpdate, which first marks a
 * rewind keyframe. Focus is released once input goes up. Every state change, and every Load,
 * re-applies the activation state and moves the icon to the on or off offset.
 */
using UnityEngine;

public class BtmBlockManualSwitch : BtmBlockSwitch {
    bool m_bToggleThisFrame = false;
    public Vector2 iconOffsetOn;
    public Vector2 iconOffsetOff;
#region Basic
    public override void Start ()
    {
		base.Start();
		_updateSwitchIconOffset();
    }
	
	protected override void TacUpdate()
	{
		base.TacUpdate ();
		if( m_bToggleThisFrame )
		{
			m_bToggleThisFrame = false;
			BtmRewind.instance.MarkLastFrameAsKeyFrame();
			// Flips the current switch state through the manual-activation path, which also moves
			// the icon.
			toggle();
		}
	}
	
    public override void Init()
    {
        base.Init();		
        _setRequireManualActivation(true);
    }
#endregion
#region Manual Interaction
    public override bool NeedInputFocus()
    {
        return true;
    }

    public override void OnInputFocusBegin()
    {
		m_bToggleThisFrame = true;
    }

    public override void OnInputFocusEnd()
    {        
    }

    public override void OnInputFocusUpdate()
    {
        if (Manager.input.InputUp == true && m_level.IsInputFocus(this))
        {
            m_level.ReleaseInputFocus(this, true);
        }
    }
    private void toggle()
    {
        _handleManualActivation(!IsSwitchActive());
    }

    private void _handleManualActivation(bool _bActivated)
    {
        _setManualActivation(_bActivated);
		_updateSwitchIconOffset();
    }
	
	private void _updateSwitchIconOffset()
	{
		if( this.IsSwitchActive() )		
		{
			m_switchIcon.OffsetizeIcon( iconOffsetOn.x, iconOffsetOn.y );
		}
		else
		{
			m_switchIcon.OffsetizeIcon( iconOffsetOff.x, iconOffsetOff.y );
		}
	}

    public override void Load(object _frame)
    {
        base.Load(_frame);
        // Re-applies the loaded state to itself, so the manual activation and icon offset match
        // the restored frame.
        _handleManualActivation(IsSwitchActive());
    }
#endregion
}
