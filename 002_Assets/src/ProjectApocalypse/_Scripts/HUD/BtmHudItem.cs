/*
 * Base class for HUD elements: each one builds a named root on layer 8, under its parent item's
 * root or the HUD root, and registers itself with the HUD when constructed. Show and Hide call
 * their overridable hooks only when the state actually changes. Destroy runs its hook, unregisters
 * the item and destroys the root, and does nothing on any later call.
 */
using UnityEngine;

public class BtmHudItem
{
	protected BtmHud		m_hud;
	protected BtmHudItem	m_parent;
	
	protected GameObject	m_root;
	protected Transform		m_rootTR;

	const int HUDLayerId = 8;
	private bool			m_bInputListener = false;
	
	
	public BtmHudItem(string _name, BtmHud _hud, BtmHudItem _parent)
	{
		m_root 		= new GameObject(_name);
		m_rootTR 	= m_root.transform;

		m_root.layer = HUDLayerId;
		
		m_hud 		= _hud;
		m_parent	= _parent;
		
		if (_parent != null)
		{
			m_rootTR.parent = _parent.RootTR;
		}
		else
		{
			m_rootTR.parent = _hud.RootTR;
		}
		
		m_rootTR.localPosition = Vector3.zero;
		m_hud.RegisterItem(this);
	}
	
	protected bool m_bVisible = true;
	
	// public
	public bool Visible
	{
		get{ return m_bVisible; }
	}
	
	public bool InputListener
	{
		get	{ return m_bInputListener; }
		set
		{
			// Only a real change touches the HUD's list, so setting the same value twice never
			// adds a duplicate listener.
			if (m_bInputListener != value)
			{
				m_bInputListener = value;
				if (m_bInputListener)
				{
					m_hud.RegisterItemInputListerner(this);
				}
				else
				{
					m_hud.UnregisterItemInputListerner(this);
				}
			}
		}
	}
	
	public Transform RootTR { get { return m_rootTR; }}
	
	public virtual void OnBorderAdjusted()
	{
	}

	public void Show()
	{
		if (!m_bVisible)
		{
			m_bVisible = true;
			_onShow();
		}
	}

	public void Hide()
	{
		if (m_bVisible)
		{
			m_bVisible = false;
			_onHide();
		}
	}
	
	public void Destroy()
	{
		if (m_root != null)
		{
			// _onDestroy runs while the root still exists, before the item is unregistered.
			_onDestroy();
			
			m_hud.UnregisterItem(this);
			GameObject.Destroy(m_root);
			m_root = null;
		}
	}
	
	public virtual void OnInputDown(float _hudx, float _hudy)
	{
	}
	
	// protected
	protected virtual void _onShow()
	{
	}
	
	protected virtual void _onHide()
	{
	}
	
	protected virtual void _onDestroy()
	{
	}
}
