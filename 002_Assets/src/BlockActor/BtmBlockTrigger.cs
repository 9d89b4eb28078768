/*
 * Invisible grid block that fires a shared static callback when the player aligns on a cell, or a
 * pipe shakes, inside a rectangular range centred on the block, and can also shake the main
 * camera. Start picks the mode. In play it registers with the level, and for the camera
 * lock/unlock event types it also registers as a pipe shake listener. In edit mode it only
 * registers for editor updates, which draw the range. OnPlayerGridAlign and OnPipeShake both pass
 * through inRange, which keeps one last-state flag for both, so a multi-cell range fires only when
 * a cell enters it.
 */
using UnityEngine;

/*********************************************************************************/
/// <summary>
/// 
/// class BtmBlockTrigger
/// 
/// 
/// </summary>
public class BtmBlockTrigger : InvisibleBlockBase, IPlayerGridAlignedListerner
{
	/// <summary>
	/// Receives the trigger's event type and the player that caused it; the player is null when the
	/// trigger came from a pipe shake.
	/// </summary>
	public delegate void TriggerCallback(TriggerEventType _eventType, Psychobot _player);

	[HideInInspector, SerializeField] private TriggerEventType eventType;
	/// <summary>
	/// Shake amplitude in world units; the editor sees it multiplied by ShakeFactor, so the default
	/// 0.1 shows as 10.
	/// </summary>
	[HideInInspector, SerializeField] private Vector3 cameraShake = new Vector3(0.1f, 0.1f, 0);
	/// <summary>
	/// Shake duration in seconds; CameraShakeTimeMs shows it multiplied by 1000, so the default 0.2
	/// appears as 200 and an entered 350 stores 0.35.
	/// </summary>
	[HideInInspector, SerializeField] private float cameraShakeTime = 0.2f;
	/// <summary>
	/// Half-extent in cells, not a full width: inRange accepts an absolute column offset below
	/// rangeWidth, so 1 covers only the block's own column and 3 covers five columns (offsets -2 to
	/// 2).
	/// </summary>
	[HideInInspector, SerializeField] private int rangeWidth = 1;
	[HideInInspector, SerializeField] private int rangeHeight = 1;
	private CameraEffectOneshot customShakeProfile;
	
	/// <summary>
	/// Static, so every trigger instance reports through the same subscriber list; it is invoked
	/// only when non-null.
	/// </summary>
	public static TriggerCallback onPlayerTrigger = null;

    private const float ShakeFactor = 100.0f; // to have cleaner value in F9
    private const float ShakeTimeFactor = 1000f;


	/*********************************************************************************/
	#region Properties

	[BtmEditorData("eventType", "", typeof(TriggerEventTypeFilter))]
	public TriggerEventType EventType { get { return eventType; } set { eventType = value; } }


    /// <summary>
    /// The editor value is the amplitude times 100, truncated to int on read: entering 25 stores
    /// 0.25, and a stored 0.257 reads back as 25.
    /// </summary>
    [BtmEditorData("CameraShakeX", "", typeof(CameraShakeParamFilter))]
    public int CameraShakeX { get { return (int)(cameraShake.x * ShakeFactor); } set { cameraShake.x = value / ShakeFactor; } }

    [BtmEditorData("CameraShakeY", "", typeof(CameraShakeParamFilter))]
    public int CameraShakeY { get { return (int)(cameraShake.y * ShakeFactor); } set { cameraShake.y = value / ShakeFactor; } }

    [BtmEditorData("CameraShakeTimeMs", "shake time in milliseconds", typeof(CameraShakeParamFilter))]
    public int CameraShakeTimeMs { get { return (int)(cameraShakeTime * ShakeTimeFactor); } set { cameraShakeTime = value / ShakeTimeFactor; } }

    /// <summary>
    /// Clamping to at least 1 keeps the block's own cell inside the range.
    /// </summary>
    [BtmEditorData("rangeWidth")]
    public int RangeWidth { get { return rangeWidth; } set { rangeWidth = Mathf.Clamp(value, 1, 99); } }

    [BtmEditorData("rangeHeight")]
    public int RangeHeight { get { return rangeHeight; } set { rangeHeight = Mathf.Clamp(value, 1, 99); } }

	#endregion

	/// <summary>
	/// Hides the Discover* event values from the editor unless the trigger has a level and that
	/// level is a GamePackage level; every other value is always listed.
	/// </summary>
	private class TriggerEventTypeFilter : AttributeFilter
	{
		public override bool DisplayEnum(object obj, int enumValue)
		{
			BtmBlockTrigger trigger = (BtmBlockTrigger) obj;
			TriggerEventType eventType = (TriggerEventType) enumValue;

			switch (eventType)
			{
				case TriggerEventType.DiscoverFence:
				case TriggerEventType.DiscoverObsidian:
				case TriggerEventType.DiscoverPeter:
				case TriggerEventType.DiscoverCloud:
				{
					return trigger.Level != null && trigger.Level.Type == BtmLevel.LevelType.GamePackage;
				}

				default:
				{
					return true;
				}
			}
		}
	}

	/// <summary>
	/// Shows the three camera shake parameters only while the event type is CameraShake.
	/// </summary>
	private class CameraShakeParamFilter : AttributeFilter
	{
		public override bool Display(object obj)
		{
			var trigger = (BtmBlockTrigger) obj;
			return trigger.EventType == TriggerEventType.CameraShake;
		}
	}

	/*********************************************************************************/
	public BtmBlockTrigger() : base()
	{
	}
		
	/*********************************************************************************/
	public override void Start()
	{
		base.Start();
		if (m_level != null)
		{
			// In play the trigger registers with the level for gameplay; in edit mode only editor
			// updates are registered, so the range gets drawn but no gameplay reaction is wired
			// up.
			if (!m_level.IsInEditMode())
			{
				m_level.Register(this);
				_registerPipeShake();
			}
			else
			{
				m_level.RegisterEditorUpdate(this);
			}
		}
	}
	
	/*********************************************************************************/
	private void _registerPipeShake()
	{
		// Only the camera lock/unlock event types listen for pipe shakes; every other type ignores
		// them.
		switch (eventType)
		{
			case TriggerEventType.LockCameraMove:
			case TriggerEventType.UnlockCameraMove:
				m_level.RegisterPipeShakeListener(this);
				break;
		}
	}
	
	/*********************************************************************************/
	public override void EditorUpdate()
	{
		// Single-cell triggers draw nothing extra. The quad side is 1 + (range - 1) * 2 cells,
		// matching inRange: rangeWidth 3 gives a quad 5 cells wide centred on m_position.
		if (RangeHeight > 1 || RangeWidth > 1)
		{
			BtmEditorDebugDrawer.SetColor(Color.red, 0.5f);
			BtmEditorDebugDrawer.DrawQuad(m_position, new Vector3(1 + ((RangeWidth - 1) * 2), 1 + ((RangeHeight - 1) * 2), 1), gameObject.layer);
		}
	}

	/*********************************************************************************/
	public void OnPlayerGridAlign(Psychobot _player, int _li, int _co)
	{
		if (!this.inRange(_li, _co))
			return;
		
		// The callback runs before the trigger's own reaction, so subscribers are notified before
		// any camera shake is started.
		if (onPlayerTrigger != null)
			onPlayerTrigger(this.eventType, _player);

		_reactDependingEvent();
	}

	/*********************************************************************************/
	private void _reactDependingEvent()
	{
		switch (eventType)
		{
			case TriggerEventType.CameraShake:
				// One profile object is created lazily per trigger and reused; its values are
				// copied in on every fire, so edits to the shake settings apply on the next
				// trigger.
				if (customShakeProfile == null)
				{
					customShakeProfile = ScriptableObject.CreateInstance<CameraEffectOneshot>();
				}
				customShakeProfile.shakeValue = cameraShake;
				customShakeProfile.timeShake = cameraShakeTime;
				BtmMain.Instance.MainCamera.Shake(customShakeProfile, this.x, this.y);
				break;
		}
	}

	/*********************************************************************************/
	internal void OnPipeShake(BtmBlockPipe _pipe)
	{
		// Uses the pipe's global cell as the test cell and passes a null player; a pipe never
		// leads to the camera shake reaction.
		if (!this.inRange(_pipe.GlobalLiID, _pipe.GlobalCoID))
			return;
		
		if (onPlayerTrigger != null)
			onPlayerTrigger(this.eventType, null);
	}

	/*********************************************************************************/
	/// <summary>
	/// Determines whether the given cell lies within the trigger range
	/// </summary>
	/// <returns><c>true</c> if the cell is in range and the trigger was not already in range; otherwise, <c>false</c>.</returns>
	/// <param name="_li">Line of the cell.</param>
	/// <param name="_co">Column of the cell.</param>
	/*********************************************************************************/
	private bool inRange(int _li, int _co)
	{
		// Offsets are folded to absolute values, so the range is symmetric around the block.
		// Example: a block at column 10 with rangeWidth 2 accepts columns 9 to 11.
		int yOffset = _li - this.GlobalLiID;
		int xOffset = _co - this.GlobalCoID;

		if (xOffset<0) xOffset = -xOffset;
		if (yOffset<0) yOffset = -yOffset;

		bool inRangeNow = (xOffset < this.RangeWidth) && (yOffset < this.RangeHeight);
		bool res = inRangeNow;

		// For multi-cell ranges the result is true only on a call that finds the cell inside after
		// a call that did not; a single-cell range reports every in-range call.
		if (this.RangeHeight>1 || this.RangeWidth>1) {
			// Avoid double dispatch of the trigger
			if (inRangeLastTime) res = false;
		}

		// Stored on every call, in or out of range, and shared by player and pipe calls, so a pipe
		// outside the range also resets the entry state.
		inRangeLastTime = inRangeNow;
		return res;
		
	}
	private bool inRangeLastTime = false;

} // END of BtmBlockTrigger
