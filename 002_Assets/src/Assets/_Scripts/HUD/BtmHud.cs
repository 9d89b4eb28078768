/*
 * Owns the HUD root object, which sits under the camera on the HUD layer, and keeps two lists of
 * HUD items: every item that registered itself, and the items flagged as input listeners. On each
 * Update, a fresh input press is forwarded in HUD coordinates to every listener. AdjustBorders
 * tells every item to lay itself out again. Size, screen-overlap tests and depth values all come
 * from the camera.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Root for all HUD item
/// </summary>
public class BtmHud
{
	protected GameObject m_hudRoot;
	protected Transform m_hudRootTR;
	protected BtmCamera m_camera;
	protected BtmLayer m_layer;

	protected List<BtmHudItem>	m_items = new List<BtmHudItem>(100);
	protected List<BtmHudItem>	m_itemsInputListener = new List<BtmHudItem>(100);

	private BtmMain m_main;

	public BtmHud(BtmMain _main, BtmCamera _camera)
	{
	    m_main = _main;
		m_hudRoot = new GameObject("hud");
		m_hudRootTR = m_hudRoot.transform;
		_camera.AddChildHud(m_hudRootTR);
		m_hudRootTR.localPosition = Vector3.zero;
		
		m_hudRoot.layer = BtmGlobalValues.LayerHUD;
		
		m_camera = _camera;
	}
	
	public GameObject	Root				{ get { return m_hudRoot; } }
	public Transform	RootTR				{ get { return m_hudRootTR; } }
	public float		Width				{ get { return m_camera.HudWidth; } }
	public float		Height				{ get { return m_camera.HudHeight; } }
	public BtmMain 		Main				{ get { return m_main; } }
	
	public void ConfigureActorToBeInHud(ActorBase _actor)
	{
		// Moving an actor into the HUD reparents it under the HUD root, detaches it from its level
		// and puts its whole hierarchy on the HUD layer.
		_actor.gameObject.transform.parent = m_hudRootTR;
		
		// remove it from previous level
		_actor.Level = null;
		
		// change its layers
    	_actor.gameObject.setLayerRecursively(m_hudRoot.layer);
	}
	
	public void RegisterItem(BtmHudItem _item)
	{
		m_items.Add(_item);
	}
	

	public void UnregisterItem(BtmHudItem _item)
	{
		// Clearing the flag goes through the item's setter, which also removes the item from the
		// listener list, so an item that has been removed gets no more input.
		_item.InputListener = false;
		m_items.Remove(_item);
	}

	public void RegisterItemInputListerner(BtmHudItem _item)
	{
		m_itemsInputListener.Add(_item);
	}

	public void UnregisterItemInputListerner(BtmHudItem _item)
	{
		m_itemsInputListener.Remove(_item);
	}
		
	public void AdjustBorders(float _widthDisplayed, 
	                        float _heightDisplayed,
	                        float _marginUpDown,
	                        float _marginLeftRight)
	{
		// The four sizes are not passed on; items read the current sizes themselves, as the
		// inventory stack does through Width and Height.
		foreach(BtmHudItem item in m_items)
		{
			item.OnBorderAdjusted();
		}
	}
	
	public void Update()
	{
		// Input is read only when at least one listener exists and only on a frame where
		// InputJustDown is set.
		if (m_itemsInputListener.Count > 0 && 
			Manager.input.InputJustDown)
		{
			float hudx = Manager.input.InputHudPositionX;
			float hudy = Manager.input.InputHudPositionY;
			
			for(int i=0; i < m_itemsInputListener.Count; ++i)
			{
				m_itemsInputListener[i].OnInputDown(hudx, hudy);
			}
		}
	}
	
	protected void _setBorderVisible(bool _bVisible)
	{
	}

    public bool IsScreenPointOverlap(float _screenx, float _screeny, Transform _tr, float _width, float _height)
    {
        return m_camera.IsScreenPointOverlap(_screenx, _screeny, _tr, _width, _height);
    }
	public float GetDepth(int _depthId)
	{
		return m_camera.GetHudDepth(_depthId);
	}
}
