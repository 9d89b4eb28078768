using UnityEngine;

/// <summary>
/// One directional piece of a PsychobotShield. dirId 0 to 3 picks top, bottom, right or left, and
/// sets the axis used for distance and alignment checks.
/// </summary>
public class PsychobotShieldItem : BaseMonoBehaviour 
{
	public tk2dSprite visual;
	public PsychobotShieldAnimationPlayer anim;

	// link
	public int dirId {get; set;}
	public PsychobotShield shield {get; set;}

	//////////////////////////////
	// member relative
	private BtmBlockBase block;
	private bool autoEnd;
	private float sqrDeltaPos;
	private bool visible;
	//////////////////////////////

	//---------------------------------------------------------------------------------------------------
	// Manage item visibility
	public void hide(bool _bInstant = false)
	{
		// A non-instant hide of an already hidden item does nothing. An instant hide always runs,
		// which forces deactivation.
		if( !_bInstant && !visible )
			return;

		visible = false;
		if( !_bInstant )
		{
			// The disappear node runs backward. The object is deactivated only when the animation
			// finishes.
			anim.Play(anim.nodeDisappear, true, onHideDone, true, AnimationPlayerBase.AnimSense.Backward); 
		}
		else
		{
			onHideDone();
		}
		// Clearing block means any later detectHide call goes straight to hide, which then returns
		// early because visible is already false.
		block = null;
	}	
	private void onHideDone()
	{
		gameObject.SetActive(false);
	}
	private void onImpulseDone()
	{
		gameObject.SetActive(false);
	}
	/// <summary>
	/// _bForce replays the show sound and animation even while already visible.
	/// </summary>
	public void show(bool _bInstant, bool _bForce = false)
	{
		if( !_bForce && visible )
			return;

		// Force rework
		visible = true;
		gameObject.SetActive(true);

		// sound impulse
		Manager.feedback.play(FeedbackBank.psy.shieldShow, shield.Owner.getScreen(), shield.Owner.position, shield.Owner);

		// In auto-end mode the impulse animation deactivates the item itself, and Update skips
		// detectHide.
		if( autoEnd )
		{
			anim.Play(anim.nodeImpulse, true, onImpulseDone, true, AnimationPlayerBase.AnimSense.Default);
		}
		else
		{
			anim.Play(anim.nodeAppear, false, null, false, AnimationPlayerBase.AnimSense.Default);
			anim.PlayQueued(anim.nodeIdle);
		}
	}


	//---------------------------------------------------------------------------------------------------
	// Manage hide automation
	
	/// <summary>
	/// Monitor
	/// </summary>
	public void Update()
	{
		// detect hide
		if( !autoEnd )
			detectHide();
	}
		
	/// <summary>
	/// A dirId outside 0 to 3 never triggers a hide while a block is set.
	/// </summary>
	private void detectHide()
	{
		bool bHide = false;

		// basic check
		if(block == null)
			bHide = true;
		else
		{
			// Direction specific check
			switch(dirId)
			{
			case 0: // top
			case 1: // bottom
				bHide = itemShouldHide(block.y, shield.Owner.y, false);
				break;
			case 2: // right
			case 3: // left
				bHide = itemShouldHide(block.x, shield.Owner.x, true);
				break;
			}
		}

		// hide item
		if(bHide)
			hide();
	}
	
	/// <summary>
	/// Hides when the block is gone or invisible, or has moved farther from the owner along the
	/// axis than at impulse time. Example: initial gap 2 gives sqrDeltaPos 4; a later gap of 2.5
	/// gives 6.25 &gt; 4, so the item hides.
	/// </summary>
	private bool itemShouldHide(float a, float b, bool horizontal)
	{
		// an sometime not refreshed
		if (block == null)
			return true;

		if(!block.Visible)
			return true;

		// safe check, also avoid destroy -> warning that object is null, but not null in fact
		// Give a delta before desactivating to handle spawn of the block even if player is nermal with it
		float deltaX = a-b;
		deltaX *= deltaX;
		if(deltaX > sqrDeltaPos)
			return true;

		// Otherwise the item stays only while the colliders remain aligned on the checked axis.
		return !block.m_collider.AlignedTo(shield.Owner.m_collider, horizontal);
	}

	/// <summary>
	/// Impulses the block.
	/// </summary>
	/// <param name="_block">_block.</param>
	/// <param name="_bAutoEnd">If set to <c>true</c> one impulse.</param>
	public void impulseBlock(BtmBlockBase _block, bool _bAutoEnd)
	{
		// setup member relative
		autoEnd = _bAutoEnd;
		block = _block;
		// Must run after block is assigned, because it reads block's position.
		computeInitialSqrDeltaDist();
		
		// show
		show(false);
	}
	
	/// <summary>
	/// Records the squared gap on the item's axis. A dirId outside 0 to 3 keeps the previous value.
	/// </summary>
	private void computeInitialSqrDeltaDist()
	{
		switch(dirId)
		{
		case 0: // top
		case 1: // bottom
		{
			float deltaY = block.y - shield.Owner.y;
			sqrDeltaPos = deltaY * deltaY;
		}
			break;
		case 2: // right
		case 3: // left
			float deltaX = block.x - shield.Owner.x;
			sqrDeltaPos = deltaX * deltaX;
			break;
		}
	}
}
