/*
 * Makes a collectible memory block that registers with the level and fades its sprite if the save
 * marks its type as unlocked. Outside edit mode it plays a looping chime and enables a blink
 * component until it is collected; Uncollect restarts both. For audio distance it reports itself
 * as near while the grab handler highlights it. After a highlight, it reports zero distance while
 * grabbing is disabled and the player is on the same row.
 */
using UnityEngine;

public class BtmBlockMemory : BtmBlockBase 
{
    #region Fields
	
	public float unlockedAlpha = 0.5f;
	
	#region Editor Visible Fields
	[System.Serializable]
	public enum eMemoryType
	{
		B,T,M
	}

	public ChimeFeedback ChimeBlink;

	[HideInInspector]
    [SerializeField]
	private eMemoryType m_memoryType;
	
	private bool bHilightedLastTime = false;
	
    [BtmEditorLiveTweakData("MemoryType", null)]
    public eMemoryType MemoryType
    {
        get
        {
            return m_memoryType;
        }
        set
        {
			if( m_memoryType != value )
			{
            	m_memoryType = value;
			}
        }
    }
	
	#endregion Editor Visible Fields
	
	/// <summary>
	/// Handle of the looping chime; a non-null handle keeps _startChime from playing it a second
	/// time.
	/// </summary>
	private FeedbackManager.LoopInstance m_chimeHandle;	
	#endregion

    #region Methods
    public override void Start()
    {
        base.Start();
        if (m_level != null)
        {
            m_level.AddMemoryBlock(this);
			checkUnlocked();
        }
		_startChime();
    }

    public override void OnEditiorInstanciated()
    {
        base.OnEditiorInstanciated();
        m_level.EditorDestroyKeyBlock();
    }
	
	public override void Collect ()
	{
		// The chime and stick are cleared before the base class handles collection.
		_stopChime();
		_removeStick();
		base.Collect();
	}
	
	public override void Uncollect ( bool _restorePos = false, float _x = -1, float _y = -1 )
	{
		base.Uncollect(_restorePos, _x, _y );
		_startChime();
	}
	
	private void _startChime()
	{
		if( m_level == null || m_level.IsInEditMode() )
		{
			return;
		}
		if( m_chimeHandle == null )
		{
            m_chimeHandle = Manager.feedback.play(FeedbackBank.block.goldenChimes, getScreen(), position + new Vector3(0f, 0f, -0.01f), this);
		}
		ChimeBlink.enabled = true;
	}

	private void _stopChime()
	{
		if( m_chimeHandle != null )
		{
			Manager.feedback.stop( ref m_chimeHandle );
		}
		ChimeBlink.enabled = false;
	}
	
	private void checkUnlocked()
	{
		LevelSave ls = BtmMain.Instance.getLevelSave();
		if(ls == null) return;
		// The save's unlock array is indexed by the enum's position: B = 0, T = 1, M = 2.
		bool unlocked = ls.memoryBlockUnlocks[(int)MemoryType];
		if(!unlocked) return;
		// Only the first tk2dSprite found on this object or its children is faded, and only its
		// alpha changes.
		tk2dSprite sprite = GetComponentInChildren(typeof(tk2dSprite)) as tk2dSprite;
		if(sprite)
		{
			sprite.color = sprite.color.a(unlockedAlpha);
		}
	}

	public override float	EvalutateDistance( AudioNode _node )
	{
		if( m_level == null || !m_level.CurrentScreen.Contains( x, y ) )
		{
			return float.MaxValue;
		}
		
		float superDistance = base.EvalutateDistance(_node);
		Psychobot pbot = m_level.Main.MainPlayer;
		if( pbot.MoveHandler.GrabHandler.IsHilightedActor( this ) )
		{
			bHilightedLastTime = true;
			// While highlighted, the smaller of the base distance and the grab handler's
			// apparition factor is used.
			return Mathf.Min( superDistance, pbot.MoveHandler.GrabHandler.ApparitionFactor() );
		}
		if( bHilightedLastTime && !pbot.MoveHandler.GrabHandler.Enabled && pbot.GlobalLiID == GlobalLiID )
		{
			bHilightedLastTime = true;
			return 0f;
		}
		bHilightedLastTime = false;
		return superDistance;
	}
	#endregion
}
