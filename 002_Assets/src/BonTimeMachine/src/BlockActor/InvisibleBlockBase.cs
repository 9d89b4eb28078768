/*
 * Base for actors that are shown only in edit mode. They register with the level screen holding
 * their global cell rather than with the level. That screen is cached so _unregister removes the
 * actor from the same screen it joined, and the cache is cleared on unregister. Depth sorting uses
 * a fixed offset and changes only the visual's z.
 */
using UnityEngine;

/*********************************************************************************/
/// <summary>
/// 
/// class InvisibleBlockBase
/// 
/// 
/// </summary>
public abstract class InvisibleBlockBase : ActorBase
{
	// Screen the actor was last registered in
	private BtmLevelScreen m_lastRegisteredScreen;

	/*********************************************************************************/
	protected InvisibleBlockBase() : base()
	{
	}

	/*********************************************************************************/
	protected void _checkRegister()
	{
	}


	/*********************************************************************************/
	public override void Init()
	{
		_register();
	}
	
	/*********************************************************************************/
	protected override void _register()
	{
		if (m_bAllowRegister)
		{
			if (!m_bRegistered)
			{
				// The screen is looked up only when none is cached; if no screen exists at the
				// cell the actor stays unregistered and a later call tries again.
				if (m_lastRegisteredScreen == null)
				{
					m_lastRegisteredScreen = m_level.GetScreenAtSafe(GlobalCellIDy, GlobalCellIDx);
				}

				// Weird index
				if (m_lastRegisteredScreen != null)
				{
					m_lastRegisteredScreen.RegisterActorAA(this);
					m_bRegistered = true;
				}
			}
		}
		else if (m_level != null)
		{
			m_transform.parent = m_level.Root;
		}
	}

	/*********************************************************************************/
	protected override void _unregister()
	{
		if (m_bAllowRegister && m_bRegistered)
		{
			if (m_lastRegisteredScreen != null)
			{
				m_lastRegisteredScreen.UnregisterActorAA(this);
				m_lastRegisteredScreen = null;
			}

			m_bRegistered = false;
		}
	}


	/*********************************************************************************/
	protected override void _recomputeDepthPositionning()
	{
		if (VisualBase != null)
		{
			if (m_level != null)
			{
				Vector3 tmpPos = m_position;
				// The same fixed offset is passed for both offset parameters of ComputeDepth.
				float randomDepthOffset = -0.6f;

				DepthSorter.ComputeDepth(0, ref tmpPos, randomDepthOffset, randomDepthOffset);
				
				// Only the computed z is kept; the visual's x and y stay those of m_shakePosition.
				m_shakePosition.z = tmpPos.z;
				VisualBase.localPosition = m_shakePosition;
			}
			else
			{
				m_shakePosition.z = m_position.z;
				VisualBase.localPosition = m_shakePosition;
			}
		}
	}

	/*********************************************************************************/
	public override void Start()
	{
		base.Start();

		// Editor debug
		Visible = m_level.IsInEditMode();
	}
	
} // END of InvisibleBlockBase
