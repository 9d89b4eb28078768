/*
 * Actor base that registers itself directly with its level. Init calls _register, which adds the
 * actor once, guarded by m_bRegistered; when registration is not allowed it only parents the
 * transform under the level root. Nothing happens without a level.
 */
using UnityEngine;

/*********************************************************************************/
/// <summary>
/// 
/// class ActorBaseRegister
/// 
/// 
/// </summary>
public abstract class ActorBaseRegister : ActorBase
{
	/*********************************************************************************/
	protected ActorBaseRegister() : base()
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
		if (m_level != null)
		{
			if (m_bAllowRegister)
			{
				if (!m_bRegistered)
				{
					m_level.RegisterActor(this);
					m_bRegistered = true;
				}
			}
			else
			{
				m_transform.parent = m_level.Root;
			}
		}
	}

	/*********************************************************************************/
	protected override void _unregister()
	{
		// Only undoes a registration this class made, so a second call does nothing.
		if (m_bAllowRegister && m_bRegistered)
		{
			m_level.UnregisterActor(this);
			m_bRegistered = false;
		}
	}

} // END of ActorBaseRegister
