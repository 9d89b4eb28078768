/*
 * Keeps the player's block inventory and keeps its HUD view in step with it. The inventory is a
 * fixed array of slots sized from the HUD's slot count, plus separate holders for three memory
 * blocks and one key block. Each frame, Update refreshes the HUD, reads input and ticks every
 * stored actor. Touch input supports tap-to-select and drag-to-swap; classic input uses left and
 * right actions. AddItem and PopItem add and remove actors, and keep filled slots packed at the
 * front. Save and Load take and restore snapshots, collecting or uncollecting only the actors that
 * differ between the two states.
 */
using UnityEngine;
using System;

/*
 * Core single inventory to be used, with an InventoryBar object as View.
 */
public class BtmAlimentaryStack : IArchivable
{
    /// <summary>
    /// Snapshot produced by Save and consumed by Load. Its arrays are copies of the live arrays, so
    /// later slot changes leave a saved frame intact, but the actors inside are the same objects.
    /// </summary>
    public class FrameArchive
    {
        public int m_inventorySize;
        public ActorBase[] m_inventory;
        public int m_selectedSlot;
        public BtmBlockMemory[] m_memoryBlocks;
        public BtmBlockKey m_keyBlock;
    }

    protected BtmHudAlimentaryStack m_hud;
    protected bool m_bEnabled = false;
    /// <summary>
    /// Its length is the capacity, fixed at construction. Filled slots stay packed at the front:
    /// adds go to index m_inventorySize, removals shift later slots left, and touch swaps only
    /// exchange two filled slots.
    /// </summary>
    protected ActorBase[] m_inventory;
    protected BtmBlockKey m_keyBlock = null;
    /// <summary>
    /// Number of occupied slots, as opposed to m_inventory.Length, which is the capacity.
    /// </summary>
    protected int m_inventorySize;
    protected BtmBlockInventory m_modelInventory;
    /// <summary>
    /// Indexed by the block's MemoryType cast to int. A null entry means that memory block has not
    /// been collected.
    /// </summary>
    protected BtmBlockMemory[] m_memoryBlocks = new BtmBlockMemory[3];
    protected Psychobot m_owner;
    /// <summary>
    /// Set once a drag crosses the distance threshold or the pointer moves into another slot; on
    /// release it replaces the tap-to-select with a reposition.
    /// </summary>
    protected bool m_swapMoveOccured;
    /// <summary>
    /// Accumulates squared horizontal world deltas while a block is dragged.
    /// </summary>
    protected float m_moveSqrDist;
    protected ActorBase m_movingBlock = null;
    /// <summary>
    /// Screen Y captured while nothing is dragged. During a drag the hit test reuses it, so only
    /// horizontal pointer motion changes the slot under input.
    /// </summary>
    protected float m_refScreenXorY;
    protected bool m_bHandleInput = false;
    public static BtmAlimentaryStack instance;

    protected int m_selectedSlot = -1;
    /// <summary>
    /// Slot under the pointer for the current frame, or -1; recomputed at most once per frame by
    /// _updateHandleInputFlag.
    /// </summary>
    protected int m_slotUnderInput = -1;
    /// <summary>
    /// Source and destination slots of a touch drag, both -1 when no drag is in progress.
    /// </summary>
    protected int m_slotMoveScr = -1;
    protected int m_slotMoveDst = -1;
    /// <summary>
    /// Frame number of the last hit test, used so the test runs at most once per frame.
    /// </summary>
    protected int m_lastFrameUpdated = -1;
    /// <summary>
    /// Slot whose select sound last played, so the sound is not repeated for the same slot; -1
    /// after Clear.
    /// </summary>
    protected int feedbackPlayedOnSlot = -1;

    /// <summary>
    /// Publishes itself through the static instance, so the most recently built stack wins. It
    /// sizes the slot array from the HUD, hands the HUD this controller, and subscribes to the
    /// dock's reposition and selection-change callbacks.
    /// </summary>
    public BtmAlimentaryStack( Psychobot _owner, BtmBlockInventory _inventory, BtmHudAlimentaryStack _hud )
    {
        instance = this;
        m_owner = _owner;
        m_modelInventory = _inventory;
        m_inventory = new ActorBase[ _hud.SlotNum ];
        m_hud = _hud;
        m_hud.Controller = this;
        m_hud.Dock.OnRepositionnateNeeded = onDockNeedRepositionnateActor;
        m_hud.Dock.OnSlotIdChanged = onDockSlotIdChanged;
    }


    public ActorBase[] InventoryActors
    {
        get
        {
            return m_inventory;
        }
    }

    /// <summary>
    /// Count of occupied slots.
    /// </summary>
    public int InventoryActorsNum
    {
        get
        {
            return m_inventorySize;
        }
    }

    /// <summary>
    /// Capacity of the slot array, counting empty slots.
    /// </summary>
    public int InventoryActorsCount
    {
        get
        {
            return m_inventory.Length;
        }
    }

    public bool Enabled
    {
        get { return m_bEnabled; }
    }

    protected void onDockNeedRepositionnateActor()
    {
        m_hud.ReposionnateActors( m_inventory, m_inventorySize );
    }

    /// <summary>
    /// Adopts the dock's selected slot, then plays the select sound unless it already played for
    /// that slot.
    /// </summary>
    protected void onDockSlotIdChanged()
    {
        m_selectedSlot = m_hud.Dock.SelectedSlot;
        _playSelectionFeedback();
    }

    /// <summary>
    /// Editor-mode frame update. Pressing over an occupied slot selects the first slot holding an
    /// actor with the same ID, then switches the editor into add mode.
    /// </summary>
    public void UpdateEditor( BtmEditor _editor )
    {
        _updateHandleInputFlag();
        for ( int i = 0; i != m_inventory.Length; ++i )
        {
            ActorBase inventory = m_inventory[i];
            if ( inventory != null )
            {
                inventory.OnEditorInventoryUpdate();
            }
        }

        if ( Manager.input.InputJustDown )
        {
            ActorBase actorUnderInput = _getInventoryActor( m_slotUnderInput );
            if ( actorUnderInput != null )
            {
                SelectedFirstActor( actorUnderInput );
                _editor.EnterAddMode(); // s'overrider sur la selection d'inventory... un comble.
            }    
        }

        m_hud.ReposionnateActors( m_inventory, m_inventorySize );
        
        UpdateVisiblity();
    }

    public void InventoryNoGrabBlink()
    {
        m_hud.InventoryNoGrabBlink();
    }

	public bool IsManipulatingBlock()
	{
		return m_hud.Dock.IsManipulatingBlock();
	}

    public void UpdateVisiblity()
    {
        m_hud.UpdateVisibility(false);
    }

    /// <summary>
    /// The HUD updates before input is read, and input is handled before the stored actors tick.
    /// </summary>
    public void Update()
    {
        m_hud.UpdateManaged();
        checkInput();

        for (int i = 0; i != m_inventory.Length; ++i)
        {
            if (m_inventory[i] != null)
            {
                m_inventory[i].InventoryUpdate();
            }
        }
    }

    private void checkInput()
    {
        // While input is paused, no selection, drag or scroll is processed.
        if ( Manager.input.paused )
            return;

        if ( Manager.input.controlScheme == ControlScheme.Touch )
        {
            checkInput_touch();
        }
        else
        {
            checkInput_classic();
        }
    }

    /// <summary>
    /// A press records the source slot. While held, the slot under the pointer becomes the
    /// destination, and moving into a different slot swaps the two. On release, the stack either
    /// repositions after a move or selects the tapped slot, then all drag state is reset.
    /// </summary>
    private void checkInput_touch()
    {
        // Drags of the selected actor over the playground are driven by the dock: each frame the
        // actor is positioned and the owner notified; stop and drop also notify the owner.
        if (m_hud.Dock.MoveActorOverPlayground)
        {
            ActorBase actor = SelectedActor();
            m_hud.Dock.PositionnateOverPlayground(actor);
            m_owner.InventoryActorMovingOverPlayground(actor);
        }

        if ( m_hud.Dock.MoveActorOverPlaygroundStop )
        {
            m_owner.InventoryActorMovingOverPlaygroundStop();
        }

        if ( m_hud.Dock.DropActorOverPlayground )
        {
            m_owner.InventoryActorDroppedOverPlayground( SelectedActor() );    
        }


        _updateHandleInputFlag();

        if ( Manager.input.InputJustUp )
        {
            // For example, pressing on slot 2 and moving over slot 3 sets the swap flag, so the
            // release re-lays out the slots instead of selecting slot 2.
            if ( m_swapMoveOccured )
            {
                m_hud.ReposionnateActors( m_inventory, m_inventorySize );
            }
            else if ( m_slotUnderInput > -1 )
            {
                SelectedActor( m_slotUnderInput, false );
            }

            m_slotUnderInput = -1;
            m_slotMoveScr = -1;
            m_slotMoveDst = -1;
            m_moveSqrDist = 0f;
            m_swapMoveOccured = false;
            m_movingBlock = null;
        }
        else if ( Manager.input.InputJustDown )
        {
            m_slotMoveScr = m_slotUnderInput;
            m_movingBlock = null;
        }
        else if ( Manager.input.InputDown )
        {
            m_slotMoveDst = m_slotUnderInput;

            if ( m_movingBlock != null )
            {
                if ( Manager.input.InputWorldPositionDeltaX != 0f || Manager.input.InputWorldPositionDeltaY != 0f )
                {
                    // Only X deltas count toward the threshold. For example, deltas of 0.3 then
                    // 0.35 give 0.09 + 0.1225 = 0.2125, which exceeds 0.2 and marks a swap.
                    m_moveSqrDist +=
                        Manager.input.InputWorldPositionDeltaX* Manager.input.InputWorldPositionDeltaX;

                    m_movingBlock.x = Manager.input.InputHudPositionX;
                    m_movingBlock.ForceSyncTransform(false);

                    if ( m_moveSqrDist > 0.2f )
                    {
                        m_swapMoveOccured = true;
                    }
                }
            }

            // The destination then becomes the new source, so dragging across slots 1→2→3 swaps
            // one step at a time. The swap flag is set even when no exchange happened.
            if ( m_slotMoveScr != -1 && m_slotMoveDst != -1 && m_slotMoveScr != m_slotMoveDst )
            {
                if ( m_movingBlock != null && m_inventory[m_slotMoveDst] != null && m_inventory[m_slotMoveScr] != null )
                {
                    ActorBase swapped = m_inventory[m_slotMoveDst];
                    m_inventory[m_slotMoveDst] = m_inventory[m_slotMoveScr];
                    m_inventory[m_slotMoveScr] = swapped;
                       
                    // The dragged block's position is saved and restored around the layout pass,
                    // so it stays under the pointer instead of snapping into its new slot.
                    float mbX = m_movingBlock.x;
                    float mbY = m_movingBlock.y;
                    m_hud.ReposionnateActors( m_inventory, m_inventorySize );
                    m_movingBlock.x = mbX;
                    m_movingBlock.y = mbY;
                }

                m_slotMoveScr = m_slotMoveDst;
                m_swapMoveOccured = true;
            }
        }

        // A negative wheel value moves the selection right and a positive value moves it left.
        float scroll = Input.GetAxis("Mouse ScrollWheel");

        if (scroll < 0f)
        {
            _selectNextActor(true);
        }
        else if (scroll > 0f)
        {
            _selectNextActor(false);
        }
    }

    /// <summary>
    /// At most one of the two actions is handled per frame; left takes priority.
    /// </summary>
    private void checkInput_classic()
    {

        if ( Manager.action.inventoryLeft.isJustDown )
        {
            _selectNextActor( false );
            return;
        }

        if ( Manager.action.inventoryRight.isJustDown )
        {
            _selectNextActor( true );
            return;
        }
    }

    /// <summary>
    /// Returns 0 to 3, one for each non-null memory position.
    /// </summary>
    public int GetMemoryBlockCount()
    {
        int cpt = 0;
        for ( int i = 0; i < m_memoryBlocks.Length; i++ )
        {
            if ( GetMemoryBlock( i ) )
            {
                cpt++;
            }
        }
        return cpt;
    }

    public bool GetMemoryBlock( int id )
    {
        return m_memoryBlocks[id] != null;
    }

    public bool HasAllMemoryBlocks()
    {
        for (int i = 0; i < m_memoryBlocks.Length; i++)
        {
            if (!GetMemoryBlock(i))
            {
                return false;
            }
        }

        return true;
    }

    public bool HasBonusKey()
    {
        return m_keyBlock != null;
    }


    /// <summary>
    /// By default, returns the first slot whose actor ID equals _actor's ID or _altID; in that mode
    /// _actor must be non-null. With _baseOnID false, it compares references instead. Returns -1
    /// when nothing matches.
    /// </summary>
    public int FindActor( ActorBase _actor, bool _baseOnID = true, int _altID = -1 )
    {
        for ( int i = 0; i != m_inventory.Length; i++ )
        {
            if ( _baseOnID )
            {
                if ( m_inventory[i] != null && (m_inventory[i].ID == _actor.ID || m_inventory[i].ID == _altID) )
                {
                    return i;
                }
            }
            else if ( m_inventory[i] == _actor )
            {
                return i;
            }
        }

        return -1;
    }


    /// <summary>
    /// The BtmUtil helper rewrites the array and sets m_inventorySize through its out parameter.
    /// </summary>
    protected void _clearEmptyInventorySlots()
    {
        BtmUtil.ShiftArrayDefaultElement<ActorBase>( ref m_inventory, out m_inventorySize );
    }

    /// <summary>
    /// The actor is not inspected; the check is only whether occupied count is below capacity.
    /// </summary>
    public bool CanAddItem( ActorBase _actor )
    {
        return m_inventorySize < m_inventory.Length;
    }

    /// <summary>
    /// Memory and key blocks go to their own holders only outside edit mode; in edit mode they take
    /// ordinary slots. When the stack is full, the item is not collected and the call returns
    /// without effect.
    /// </summary>
    public void AddItem( ActorBase _item )
    {
        if ( _item.Material == eMaterial.Memory && !m_owner.Level.IsInEditMode()  )
        {
            BtmBlockMemory blockMemory = _item as BtmBlockMemory;
            if ( blockMemory != null )
            {
                _collectMemoryBlock( blockMemory );
                return;
            }
        }

        if (_item.Material == eMaterial.Key && !m_owner.Level.IsInEditMode())
        {
            BtmBlockKey blockKey = _item as BtmBlockKey;
            if (blockKey != null)
            {
                _collectKeyBlock(blockKey);
                return;
            }
        }
        
        if ( !CanAddItem( _item ) )
        {
            return;
        }

        _item.Collect();
        // Appending at m_inventorySize lands in the first empty slot, because filled slots are
        // packed.
        _addActorToInventory( _item, m_inventorySize );

        m_hud.ReposionnateActors( m_inventory, m_inventorySize );

        // With no selection, the new item's ID picks the slot to select, so an earlier slot
        // holding the same ID is chosen first.
        if ( SelectedActor() == null )
        {
            SelectedFirstActor( _item );
        }
    }

    /// <summary>
    /// Stores the block at the position given by its MemoryType, replacing any earlier block at
    /// that position. Completing all three plays the all-collected sound, preceded by the
    /// single-grab sound when the bank flag asks for both.
    /// </summary>
    protected void _collectMemoryBlock( BtmBlockMemory _memory )
    {
        m_memoryBlocks[(int)_memory.MemoryType] = _memory;
        _memory.Collect();
        m_hud.AddActor( _memory, true );
        m_hud.RepositionnateMemoryBlocks( m_memoryBlocks );

        if (HasAllMemoryBlocks())
        {
            if (FeedbackBank.gui.playGrabAndGrabAllAtSameTime)
                Manager.feedback.play(FeedbackBank.gui.guiGrabMemoryBlock);
            Manager.feedback.play(FeedbackBank.gui.guiGrabAllMemoryBlock);
        }
        else
        {
            Manager.feedback.play(FeedbackBank.gui.guiGrabMemoryBlock);
        }
    }

    /// <summary>
    /// Only one key is held; a new key overwrites the reference.
    /// </summary>
    protected void _collectKeyBlock(BtmBlockKey _key)
    {
        m_keyBlock = _key;
        _key.Collect();
        m_hud.AddActor(_key, true);
        m_hud.RepositionnateKeyBlock(_key);

        Manager.feedback.play(FeedbackBank.gui.guiGrabKeyBlock);
    }

    /// <summary>
    /// If the target slot is occupied, slots from _index up to the next-to-last shift one place
    /// right before insertion. For example, inserting X at 1 into [A,B,C,D] gives [A,X,B,C]. An
    /// index at or past capacity, or a null actor, only logs an error.
    /// </summary>
    protected void _addActorToInventory( ActorBase _actor, int _index ) // utilisé a l'init, le drop des blocks et bricks, editor remove
    {
        if ( _actor != null && _index < m_inventory.Length )
        {
            if ( m_inventory[_index] != null )
            {
                // push droite
                for ( int i = m_inventory.Length - 2; i >= _index; i-- )
                {
                    m_inventory[i+1] = m_inventory[i];
                }
            }

            m_inventory[_index] = _actor;
            _actor.Level = null;
            _computeInventorySize();

            m_hud.AddActor( _actor, false );

            // In edit mode the actor's object is activated.
            if (m_owner.Level.IsInEditMode())
            {
                _actor.gameObject.SetActive(true);
            }
        }
        else
        {
            Debug.LogError( "Error adding inventory block" );
        }
    }

    /// <summary>
    /// Counts every non-null slot across the whole array, not only the packed prefix.
    /// </summary>
    protected void _computeInventorySize()
    {
        m_inventorySize = 0;
        for ( int i = 0; i != m_inventory.Length; i++ )
        {
            if ( m_inventory[i] != null )
            {
                m_inventorySize++;
            }
        }
    }

    protected ActorBase _getInventoryActor( int _index )
    {
        if ( _index < 0 || _index >= m_inventory.Length )
        {
            return null;
        }

        return m_inventory[_index];
    }

    //supporte emplacement fin level check.
    public void HideNextVisibleSlotWithFx(FeedbackOneshot feedbackOneshot)
    {
        for ( int i = 0; i < m_inventorySize; i++ )
        {
            if ( m_inventory[i] != null && m_inventory[i].gameObject.activeSelf )
            {
                m_inventory[i].gameObject.SetActive( false );
                Manager.feedback.play( feedbackOneshot, null, m_inventory[i].VisualBase.position + new Vector3(0f, 0f, -0.5f), Quaternion.identity, null, 8 );
                break;
            }
        }
    }

    /// <summary>
    /// Only the first m_inventorySize slots are visited. In edit mode, objects are deactivated,
    /// unparented and moved to the origin instead of destroyed. At runtime, _bRealRuntimeDestroy
    /// chooses DestroyInventory or GppDestroy. Memory and key blocks are handled only when
    /// _bIncludeMemories is true.
    /// </summary>
    public void Clear(bool _bIncludeMemories = true, bool _bRealRuntimeDestroy = true)
    {
        // Reset so the next selection plays its sound again.
        feedbackPlayedOnSlot = -1;

        for (int i = 0; i != m_inventorySize; ++i)
        {
            if (m_inventory[i] == null)
            {
                continue;
            }

            if ( m_owner.Level.IsInEditMode() )
            {
                m_inventory[i].gameObject.SetActive( false );
                m_inventory[i].gameObject.transform.parent = null;
                m_inventory[i].gameObject.transform.position = Vector3.zero;
            }
            else
            {
                if ( _bRealRuntimeDestroy )
                {
                    m_inventory[i].DestroyInventory();
                }
                else
                {
                    m_inventory[i].GppDestroy();
                }
            }

            m_inventory[i] = null;
        }

        m_modelInventory.Clear();
        m_inventorySize = 0;
        m_hud.ReposionnateActors( m_inventory, m_inventorySize );

        if ( _bIncludeMemories )
        {
            for ( int i = 0; i < m_memoryBlocks.Length; ++i )
            {
                if ( m_memoryBlocks[i] != null )
                {
                    if ( m_owner.Level.IsInEditMode() )
                    {
                        m_memoryBlocks[i].gameObject.SetActive( false );
                        m_memoryBlocks[i].gameObject.transform.parent = null;
                        m_memoryBlocks[i].gameObject.transform.position = Vector3.zero;
                    }
                    else
                    {
                        m_memoryBlocks[i].DestroyInventory();
                    }
                }
            }
            if ( m_keyBlock != null )
            {
                if ( m_owner.Level.IsInEditMode() )
                {
                    m_keyBlock.gameObject.SetActive( false );
                    m_keyBlock.gameObject.transform.parent = null;
                    m_keyBlock.gameObject.transform.position = Vector3.zero;
                }
                else
                {
                    m_keyBlock.DestroyInventory();
                }
            }
        }


        m_hud.UpdateVisibility( false );
    }

    public bool HasItem()
    {
        return m_inventorySize > 0;
    }

    public bool HasVisibleItem()
    {
        for ( int i = 0; i < m_inventorySize; i++ )
        {
            if ( m_inventory[i] != null && m_inventory[i].gameObject.activeSelf )
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// For example, with 3 of 5 slots used, _value 1 gives 4 &lt; 5, which is true; _value 2 gives
    /// 5 &lt; 5, which is false.
    /// </summary>
    public bool RoomForMoreThan( int _value )
    {
        return m_inventorySize + _value < m_inventory.Length;
    }

    public bool IsFull()
    {
        return m_inventorySize >= m_inventory.Length;
    }

    public int SelectedActorSlot()
    {
        return m_selectedSlot;
    }

    /// <summary>
    /// Reads slot 0 directly, so it returns null when the stack is empty.
    /// </summary>
    public ActorBase FirstActor()
    {
        return m_inventory[0];
    }

    public ActorBase GetInventoryActor( int _id )
    {
        return _getInventoryActor( _id );
    }

    /// <summary>
    /// Returns null when nothing is selected (-1) or the selected slot is empty.
    /// </summary>
    public ActorBase SelectedActor()
    {
        if ( m_selectedSlot >= 0 && m_selectedSlot < m_inventory.Length )
        {
            return m_inventory[m_selectedSlot];
        }

        return null;
    }

    /// <summary>
    /// An index outside the array clears the selection to -1 instead of failing.
    /// </summary>
    public void SelectedActor( int _id, bool _bPlayFeedback = false )
    {
        if ( _id >= 0 && _id < m_inventory.Length )
        {
            _setSelectedSlot( _id, _bPlayFeedback );
        }
        else
        {
            _setSelectedSlot( -1, _bPlayFeedback );
        }
    }

    /// <summary>
    /// Matches by reference. An actor not in the stack clears the selection; a null actor leaves it
    /// unchanged.
    /// </summary>
    public void SelectedActor( ActorBase _actor )
    {
        if ( _actor != null )
        {
            int slotToSelect = -1;

            for ( int i = 0; i != m_inventory.Length; i++ )
            {
                if ( m_inventory[i] != null && m_inventory[i] == _actor )
                {
                    slotToSelect = i; 
                    break;
                }
            }
            SelectedActor( slotToSelect, false );
        }
    }

    public void SelectedFirstActor( ActorBase _actor )
    {
        if ( _actor != null )
        {
            SelectedFirstActor( _actor.ID );
        }
    }

    /// <summary>
    /// Picks the first slot holding that ID; if none does, the selection is cleared.
    /// </summary>
    public void SelectedFirstActor( int _ID )
    {
        int slotToSelect = -1;
        for ( int i = 0; i != m_inventory.Length; i++ )
        {
            if ( m_inventory[i] != null && m_inventory[i].ID == _ID )
            {
                slotToSelect = i;
                break;
            }
        }
        SelectedActor( slotToSelect, false );
    }

    protected void _setSelectedSlot( int _id, bool _bPlayFeedback )
    {
        m_selectedSlot = _id;
        // Syncs the dock so the HUD highlights the same slot as the model.
        m_hud.Dock.SyncSelectedSlot( _id );
        if ( _bPlayFeedback )
        {
            _playSelectionFeedback();
        }
    }

    /// <summary>
    /// The sound plays only when the selected slot changes to a real slot. In edit mode the first
    /// selection after a reset is silent. A deselection still records -1.
    /// </summary>
    private void _playSelectionFeedback()
    {
        if ( m_selectedSlot > -1 && feedbackPlayedOnSlot != m_selectedSlot )
        {
            if (!m_owner.Level.IsInEditMode() || feedbackPlayedOnSlot != -1)
            {
                Manager.feedback.play(FeedbackBank.gui.guiSelectBlock);
            }
        }

        feedbackPlayedOnSlot = m_selectedSlot;
    }

    /// <summary>
    /// Without a specific actor, removes the last occupied slot (index m_inventorySize-1), which
    /// relies on packing. With one, the actor is found by reference and later slots shift left; for
    /// example, removing B from [A,B,C,null] gives [A,C,null,null] with size 2. Returns false when
    /// the stack is empty or the actor is absent, leaving the size unchanged.
    /// </summary>
    protected bool _popItem( out ActorBase _inventory, ActorBase _specificActorOrNil = null )
    {
        _inventory = null;

        if ( !HasItem() )
        {
            return false;
        }

        if ( _specificActorOrNil == null )
        {
            m_inventorySize--;
            _inventory = m_inventory[ m_inventorySize ];
            m_inventory[ m_inventorySize ] = null;
            return true;
        }
        else
        {
            for ( int i = 0; i != m_inventory.Length; i++ )
            {
                if ( m_inventory[i] == _specificActorOrNil )
                {
                    _inventory = m_inventory[i];
                    m_inventorySize--;

                    // priving now
                    for (int j = i; j != m_inventory.Length; j++ )
                    {
                        if ( j < m_inventory.Length - 1 )
                        {
                            m_inventory[j] = m_inventory[j + 1];
                            m_inventory[j + 1] = null;
                        }
                        else
                        {
                            m_inventory[j] = null;
                        }
                    }

                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Compares references, so passing null returns true whenever any slot is empty.
    /// </summary>
    protected bool _contains( ActorBase _actor )
    {
        for ( int i = 0; i != m_inventory.Length; i++ )
        {
            if ( m_inventory[i] == _actor )
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Pops the selected actor; when nothing is selected, null is passed on, which pops the last
    /// occupied slot.
    /// </summary>
    public ActorBase PopItem( float _x, float _y, bool _bRegister, bool _toRemove )
    {
        ActorBase selectedActor = SelectedActor();
        
        return PopItem( _x, _y, _bRegister, selectedActor );
    }

    /// <summary>
    /// Returns null and changes nothing when no level screen exists at (_x, _y), or when nothing
    /// could be removed. Otherwise the actor is uncollected at that position and removed from the
    /// HUD.
    /// </summary>
    public ActorBase PopItem( float _x, float _y, bool _bRegister, ActorBase _specificActorOrNil = null )
    {
        BtmLevel level = BtmMain.Instance.Level;
        BtmLevelScreen screenSafe = level.GetScreenAtSafe(_x, _y);
        if (screenSafe == null)
        {
            return null;
        }

        ActorBase inventory;

        _popItem(out inventory, _specificActorOrNil);
        if (!inventory)
        {
            return null;
        }

		inventory.Uncollect( true, _x, _y );

        m_hud.RemoveActor( inventory );
        m_hud.ReposionnateActors( m_inventory, m_inventorySize );

        // Clamps the selection after the shrink. For example, with 3 items and slot 2 selected, a
        // pop moves the selection to slot 1; an empty stack ends at -1.
        _updateSelectedSlot();

        return inventory;
    }

    /// <summary>
    /// True while a block is being dragged. Otherwise, true when the pointer is over an occupied
    /// slot this frame.
    /// </summary>
    public bool HandleInput()
    {
        if ( m_movingBlock != null )
        {
            return true;
        }

        _updateHandleInputFlag();
        return m_bHandleInput;
    }

    protected void _updateSelectedSlot()
    {
        if ( m_selectedSlot >= m_inventorySize )
        {
            SelectedActor( m_inventorySize - 1, false );
        }
    }

    /// <summary>
    /// Runs at most once per frame. It resets the slot under input, then hit-tests only occupied
    /// slots; the first match wins. An empty stack leaves the flag false.
    /// </summary>
    protected void _updateHandleInputFlag()
    {
        if ( m_lastFrameUpdated == Time.frameCount )
        {
            return;
        }

        m_slotUnderInput = -1;
        m_lastFrameUpdated = Time.frameCount;
        m_bHandleInput = false;

        if ( !HasItem() )
        {
            return;
        }

        float screenPosX = Manager.input.InputScreenPositionX;
        float screenPosY = Manager.input.InputScreenPositionY;

        if ( m_movingBlock == null )
        {
            m_refScreenXorY = screenPosY;
        }
        else
        {
            screenPosY = m_refScreenXorY;
        }

        for ( int i = 0; i != m_inventory.Length; ++i )
        {
            ActorBase actor = m_inventory[i];
            if ( actor == null ) //skip null slots
            {
                continue;
            }

            if ( m_hud.IsPointOverSlot( i, screenPosX, screenPosY) )
            {
                m_bHandleInput = true;
                m_slotUnderInput = i;
                break;
            }
        }
    }

    /// <summary>
    /// Wraps within the occupied count. For example, with 4 items, moving right from slot 3 gives
    /// 0, and moving left from 0 gives 3. Requires a selection and at least two items, and plays
    /// the select sound.
    /// </summary>
    protected void _selectNextActor( bool _bRight )
    {
        if ( m_selectedSlot >= 0 && InventoryActorsNum > 1 )
        {
            int newSelectedSlot = m_selectedSlot + (_bRight ? 1 : -1);
            if ( newSelectedSlot < 0 )
            {
                newSelectedSlot = InventoryActorsNum - 1;
            }
            else if ( newSelectedSlot >= InventoryActorsNum )
            {
                newSelectedSlot = 0;
            }

            SelectedActor( newSelectedSlot, true );
        }
    }


    #region IArchivable members

    public bool useArchive
    {
        get { return true; }
    }

    public Type archiveType
    {
        get { return typeof( FrameArchive ); }
    }

    /// <summary>
    /// Size estimate: two ints, one reference per slot, three memory references and one key
    /// reference. For example, with 8-byte pointers and 5 slots: 8 + 40 + 24 + 8 = 80.
    /// </summary>
    public int sizeOf
    {
        get
        {
            return 4 + 4 + IntPtr.Size * InventoryActorsCount + IntPtr.Size * 3 + IntPtr.Size;
        }
    }

    public object Save()
    {
        return new BtmAlimentaryStack.FrameArchive()
        {
            m_inventorySize = m_inventorySize,
            m_inventory = (ActorBase[])m_inventory.Clone(),
            m_selectedSlot = m_selectedSlot,
            m_memoryBlocks = (BtmBlockMemory[])m_memoryBlocks.Clone(),
            m_keyBlock = m_keyBlock,
        };
    }

    public void PreLoad()
    {

    }

    /// <summary>
    /// Diffs the archive against the live state. Actors only in the archive are collected and added
    /// to the HUD; actors only in the live arrays are uncollected at (-1, -1) and removed from the
    /// HUD. The arrays are then overwritten with the archive's contents.
    /// </summary>
    public void Load( object _frame )
    {
        BtmAlimentaryStack.FrameArchive frameArchive = (BtmAlimentaryStack.FrameArchive)_frame;

        foreach (ActorBase actor in frameArchive.m_inventory)
        {
            if (actor == null || Array.IndexOf(m_inventory, actor) > -1)
            {
                continue;
            }

            actor.Collect();
            m_hud.AddActor(actor, false);
        }

        foreach (ActorBase actor in m_inventory)
        {
            if (actor == null || Array.IndexOf(frameArchive.m_inventory, actor) > -1)
            {
                continue;
            }

            actor.Uncollect( false, -1f, -1f );
            m_hud.RemoveActor(actor);
        }

        m_inventorySize = frameArchive.m_inventorySize;
        // The archived array was cloned from this one, so its length matches.
        Array.Copy(frameArchive.m_inventory, m_inventory, m_inventory.Length);

        m_selectedSlot = frameArchive.m_selectedSlot;

        m_hud.ReposionnateActors(m_inventory, m_inventorySize);

        //memories
        foreach (BtmBlockMemory memory in frameArchive.m_memoryBlocks)
        {
            if (Array.IndexOf(m_memoryBlocks, memory) > -1)
            {
                continue;
            }

            if (memory != null)
            {
                memory.Collect();
                m_hud.AddActor(memory, true);
            }
        }

        foreach (BtmBlockMemory memory in m_memoryBlocks)
        {
            if (Array.IndexOf(frameArchive.m_memoryBlocks, memory) > -1)
            {
                continue;
            }

            if (memory != null)
            {
                memory.Uncollect(false, -1f, -1f);
                m_hud.RemoveActor(memory);
            }
        }

        Array.Copy(frameArchive.m_memoryBlocks, m_memoryBlocks, m_memoryBlocks.Length);

        //key block
        if (frameArchive.m_keyBlock != null && m_keyBlock == null)
        {
            frameArchive.m_keyBlock.Collect();
            m_hud.AddActor(frameArchive.m_keyBlock, true);
        }

        if (frameArchive.m_keyBlock == null && m_keyBlock != null)
        {
            m_keyBlock.Uncollect(false, -1f, -1f);
            m_hud.RemoveActor(m_keyBlock);
        }

        m_keyBlock = frameArchive.m_keyBlock;

        // Reapplied through SelectedActor so the dock highlight follows the restored selection,
        // without playing a sound.
        SelectedActor(m_selectedSlot, false);

        m_hud.UpdateVisibility(false);
    }

    public void Pause()
    {
    }

    public void Unpause()
    {
    }

    /// <summary>
    /// Reject preparation and completion are forwarded to the HUD.
    /// </summary>
    public void PrepareReject()
    {
        m_hud.PrepareReject();
    }

    public void RejectDone()
    {
        m_hud.RejectDone();
    }

    #endregion

    /// <summary>
    /// Screen-space bounds of the HUD's inventory bar.
    /// </summary>
    internal Vector3 GetLeftBoundScreen()
    {
        return m_hud.InventoryBar.GetLeftBoundScreen();
    }

    internal Vector3 GetRightBoundScreen()
    {
        return m_hud.InventoryBar.GetRightBoundScreen();
    }
}
