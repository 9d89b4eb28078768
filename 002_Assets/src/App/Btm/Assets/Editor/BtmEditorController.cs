/*
 * Owns the editor cursor, built from the editor and its player inventory, and turns editor events
 * into cursor mode changes, cursor show or hide, and the static BtmMain edit-mode and play-mode
 * callbacks. Leaving pick or tweak always returns the cursor to Add mode.
 */
using System;
using UnityEngine;

public class BtmEditorController
{
    public BtmEditorController(BtmEditor _editor)
    {
		m_editorModel = _editor;

		m_cursor = new BtmEditorCursor(this, m_editorModel, m_editorModel.EditingInventory);
    }

	public BtmEditorCursor Cursor
	{
		get { return m_cursor; }
	}

    public void OnLevelLoaded()
    {
		if(m_editorModel.Active == false)
		{
			// An editor that starts inactive hides the cursor and fires the play-mode callback
			// before the cursor loads.
			OnExitEditMode(m_editorModel.EditingLevel.Mode);
		}

        m_cursor.OnLevelLoaded();
    }

	public void Destroy()
	{
		m_cursor.Destroy();
		m_cursor = null;
	}
    public void Update()
    {
		m_cursor.Update();
    }

	public void OnEnterPicking()
	{
		m_cursor.Mode = BtmEditorCursor.eCursorMode.Pick;
	}

	public void OnExitPicking()
	{
		m_cursor.Mode = BtmEditorCursor.eCursorMode.Add;
	}

	public void OnEnterTweaking()
	{
		m_cursor.Mode = BtmEditorCursor.eCursorMode.Tweak;
	}
	
	public void OnExitTweaking()
	{
		m_cursor.Mode = BtmEditorCursor.eCursorMode.Add;
	}

	public void OnEnterAddMode()
	{
		m_cursor.Mode = BtmEditorCursor.eCursorMode.Add;
	}

	public void OnEnterEditMode()
	{
		_show();

        if (BtmMain.onEnterEditMode != null)
        {
            BtmMain.onEnterEditMode();
        }

        // Coming back to edit from validation for publishing sets the context back to plain
        // creation.
        if (m_editorModel.EditingLevel.Context == LevelContext.EditorValidateForPublishing)
        {
            m_editorModel.EditingLevel.Context = LevelContext.EditorCreate;
        }
	}
	
	public void OnExitEditMode(BtmLevel.LevelMode _startMode)
	{
		_hide(); 
        if (BtmMain.onEnterPlayMode != null)
        {
            BtmMain.onEnterPlayMode();
        }
	}

    protected void _show()
    {
        m_cursor.Show();
    }

    public void _hide()
    {
        m_cursor.Hide();
    }

	/// <summary>
	/// Returns false when the layer is hidden or the given actor has no ID on that layer. Otherwise
	/// it saves the current block for the current layer and, when an actor is given, records that
	/// actor's ID for the new layer, without changing the editing layer itself.
	/// </summary>
	public bool SelectLayer(BtmLayer.eBtmLayerType _layer, ActorBase _actorOrNil)
	{
		bool bActorMatchLayer = true;
		if(!BtmFactory.IsVisibleLayer(m_editorModel.EditingLevel, _layer))
		{
			return false;
		}

		int currentLayerType = ((int)m_editorModel.EditingLayer);
		m_EditingActor[currentLayerType] = m_editorModel.BlockID;

		int newLayerType = (int)_layer;
		if(_actorOrNil != null)
		{
			int actorEditingLayerID = BtmFactory.GetActorIdLayer(m_editorModel.EditingLevel, _layer, _actorOrNil);
			if(actorEditingLayerID >= 0)
			{
				m_EditingActor[newLayerType] = actorEditingLayerID;
			}
			else
			{
				bActorMatchLayer = false;
			}
		}
		
		return bActorMatchLayer;
	}

	protected static BtmLayer.eBtmLayerType m_EditingLayer = BtmLayer.eBtmLayerType.BLT_Physics;
    /// <summary>
    /// Static, so the remembered block per layer is shared across controllers; it is indexed by the
    /// layer enum cast to int and sized by its name count.
    /// </summary>
    protected static int[] m_EditingActor = new int[System.Enum.GetNames(typeof(BtmLayer.eBtmLayerType)).Length];

    protected BtmEditor m_editorModel;
    protected BtmEditorCursor m_cursor;
}
