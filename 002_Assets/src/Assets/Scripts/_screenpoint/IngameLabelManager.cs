/*
 * Shows pooled text labels over world positions on a GUI camera. Begin returns every label used
 * since the last Begin to the pool and caches the main camera, and then each DrawLabel call places
 * one label. A new label is made from PrefabLabel, under this object, only when the pool is empty.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class IngameLabelManager:BaseMonoBehaviour
{
	public UILabel PrefabLabel;

	public Camera GUICamera;
	private BtmCamera ingameCamera;

	private Stack<UILabel> labelPool=new Stack<UILabel>(10);
	private List<UILabel> usedLabels=new List<UILabel>(10);

	private void Awake()
	{
		Manager.ingameLabel=this;
	}

	public void ClearAll()
	{
		_clearUsedLabel();
	}

	public void Begin()
	{
		_clearUsedLabel();
		ingameCamera=BtmMain.Instance.MainCamera;
	}

	public void DrawLabel(float _x,float _y,string _text,Color _color)
	{
		// Points outside the camera's view get no label.
		if(ingameCamera.Contains(_x,_y))
		{
			UILabel label=_getLabel();
			// Projects through the game camera to screen space, then back into the GUI camera's
			// world at a fixed z of 100.
			Vector3 screenPos=ingameCamera.m_MainCamera.WorldToScreenPoint(new Vector3(_x,_y,0));
			screenPos=GUICamera.ScreenToWorldPoint(screenPos);
			screenPos.z=100;
			label.gameObject.transform.position=screenPos;
			label.color=_color;
			label.text=_text;
		}
	}

	public void End()
	{
	}

	#region label management

	private void _clearUsedLabel()
	{
		if(usedLabels.Count==0)
			return;

		foreach(UILabel label in usedLabels)
		{
			_returnToPool(label);
		}
		usedLabels.Clear();

	}

	private UILabel _getLabel()
	{
		UILabel label=null;
		if(labelPool.Count>0)
		{
			label=labelPool.Pop();
		}
		else
		{
			label=(UILabel)GameObject.Instantiate(PrefabLabel);
			label.transform.parent=gameObject.transform;
		}
		label.gameObject.SetActive(true);
		usedLabels.Add(label);
		return label;
	}

	private void _returnToPool(UILabel _label)
	{
		_label.gameObject.SetActive(false);
		labelPool.Push(_label);
	}

	#endregion label management
}
