/*
 * Lays out a horizontal row of square slots along the bottom of the HUD and enlarges them around
 * the slot the player presses, like a dock. It also tracks when an item is dragged out of the bar
 * onto the playground. build creates the slots from the HUD height and keeps the row centred, and
 * positionnate re-centres them. Each frame UpdateManaged reads the input, picks the slot, moves
 * the slot sizes toward their magnified targets, lays the slots out again around the pressed slot
 * and raises the two callbacks. LateUpdate then advances each slot's appear animation and the bob
 * of the selected slot, and the Positionnate methods place actors and transforms on the slot
 * centres.
 */
using UnityEngine;

public class DockBar : MonoBehaviour
{
    /// <summary>
    /// Slot the current press started on, or -1 when there is no press; slotIdOver is the slot to
    /// highlight, and slotIdSelected stays set after release.
    /// </summary>
    private int   slotId = -1;
    private int   slotIdOver = -1;
    private int   slotIdSelected;
    private float slotPerc;
    private float slotSize = 1;
    /// <summary>
    /// Y of the HUD bottom, minus half the HUD height. The positioning methods subtract it, so
    /// placed objects are measured from the bottom of the bar.
    /// </summary>
    private float down;
    private float left;
    private bool  bMoveActorOverPlayground = false;
    private bool  bMoveActorOverPlaygroundOld = false;
    private bool  bSlotSelectedChanged = false;
    private bool  bDropActorOverPlayground = false;

    private float selectionPositionAdd;
    private float selectionScaleAdd;
    private float selectionTime;

    private Color ColorOn = Color.green;
    private Color ColorOff = Color.red;
    private Color ColorSelected = Color.cyan;
    private Color ColorBase = Color.green;

    [SerializeField]
    [HideInInspector]
    private float selectionScaleFactor = 1;
    [BtmEditorLiveTweakData("SelectionScaleFactor")]
    public float SelectionScaleFactor
    {
        get { return selectionScaleFactor; }
        set { selectionScaleFactor = value; }
    }

    [HideInInspector]
    [SerializeField]
    private float selectionMoveAmplitude;
    [BtmEditorLiveTweakData("SelectionMoveAmplitude")]
    public float SelectionMoveAmplitude
    {
        get { return selectionMoveAmplitude; }
        set { selectionMoveAmplitude = value; }
    }

    [HideInInspector]
    [SerializeField]
    private float selectionScaleAmplitude;
    [BtmEditorLiveTweakData("SelectionScaleAmplitude")]
    public float SelectionScaleAmplitude
    {
        get { return selectionScaleAmplitude; }
        set { selectionScaleAmplitude = value; }
    }

    [HideInInspector]
    [SerializeField]
    private float selectionMovesSpeed;
    [BtmEditorLiveTweakData("SelectionMovesSpeed")]
    public float SelectionMovesSpeed
    {
        get { return selectionMovesSpeed; }
        set { selectionMovesSpeed = value; }
    }

    [HideInInspector]
    [SerializeField]
    private AnimationCurve appearenceFactorScale;
    [BtmEditorLiveTweakData("AppearenceFactorScale")]
    public AnimationCurve AppearenceFactorScale
    {
        get { return appearenceFactorScale; }
        set { appearenceFactorScale = value; }
    }

    [HideInInspector]
    [SerializeField]
    private float appearenceSpeed = 1;
    [BtmEditorLiveTweakData("AppearenceSpeed")]
    public float AppearenceSpeed
    {
        get { return appearenceSpeed; }
        set { appearenceSpeed = value; }
    }

    [SerializeField]
    [HideInInspector]
    private float appearenceReverseSpeed = 1;
    [BtmEditorLiveTweakData("AppearenceReverseSpeed")]
    public float AppearenceReverseSpeed
    {
        get { return appearenceReverseSpeed; }
        set { appearenceReverseSpeed = value; }
    }

    [HideInInspector]
    [SerializeField]
    private float slotScaleFactor = 2;
    [BtmEditorLiveTweakData("EmptySlotScaleFactor")]
    public float EmptySlotScaleFactor
    {
        get { return slotScaleFactor; }
        set { slotScaleFactor = value; }
    }

    [HideInInspector]
    [SerializeField]
    private float emptySlotOffset;
    [BtmEditorLiveTweakData("EmptySlotOffset")]
    public float EmptySlotOffset
    {
        get { return emptySlotOffset; }
        set { emptySlotOffset = value; }
    }

    // Offset of the dockbar
    [HideInInspector]
    [SerializeField]
    private Vector2 offset = Vector2.zero;
    [BtmEditorLiveTweakData("Offset")]
    public Vector2 Offset
    {
        get { return offset; }
        set { offset = value; }
    }

    [SerializeField]
    [HideInInspector]
    private int m_numSlot = 4;
    [BtmEditorData("NumSlot")]
    public int NumSlot
    {
        get { return m_numSlot; }
        set
        { 
            // The row is rebuilt only when the count changes while the current count is positive.
            // Rebuilding replaces every slot, so sizes and appear animations start over.
            if (m_numSlot != value && m_numSlot > 0)
            {
                m_numSlot = value;
                build();
            }
        }
    }

    [HideInInspector]
    [SerializeField]
    private int m_numSlotInUse = 4;
    [BtmEditorData("NumSlotInUse")]
    public int NumSlotInUse
    {
        get
        {
            // The stored value is clamped to NumSlot when it is read.
            if (m_numSlotInUse > NumSlot)
                m_numSlotInUse = NumSlot;
            return m_numSlotInUse;
        }
        set
        {
            // This check is on the old value, not the new one; an accepted change re-centres the
            // row.
            if (m_numSlotInUse != value && m_numSlotInUse >= 0)
            {
                m_numSlotInUse = value;
                positionnate();
            }
        }
    }


    [SerializeField]
    [HideInInspector]
    private float m_sizePerc = 0.1f;
    [BtmEditorData("SizePerc")]
    public float SizePerc
    {
        get { return m_sizePerc; }
        set
        { 
            // Only positive changes are taken, and they rebuild and then re-centre the slots.
            if (m_sizePerc != value && value > 0)
            {
                m_sizePerc = value;
                build();
                positionnate();
            }
        }
    }

    [SerializeField]
    [HideInInspector]
    private float m_magnifySelectedFactor = 2;
    [BtmEditorData("MagnifySelectedFactor")]
    public float MagnifySelectedFactor
    {
        get { return m_magnifySelectedFactor; }
        set 
        {
            if (m_magnifySelectedFactor != value)
            {
                m_magnifySelectedFactor = value;
            }
        }
    }

    [SerializeField]
    [HideInInspector]
    private float m_magnifyFactor = 2;
    [BtmEditorData("MagnifyFactor")]
    public float MagnifyFactor
    {
        get { return m_magnifyFactor; }
        set
        {
            if (m_magnifyFactor != value)
            {
                m_magnifyFactor = value;
            }
        }
    }

    [SerializeField]
    [HideInInspector]
    private float m_magnifySpeed = 0.5f;
    [BtmEditorData("MagnifySpeed")]
    public float MagnifySpeed
    {
        get { return m_magnifySpeed; }
        set
        {
            if (m_magnifySpeed != value)
            {
                m_magnifySpeed = value;
            }
        }
    }

    public bool MoveActorOverPlayground { get { return bMoveActorOverPlayground; } }
    public bool MoveActorOverPlaygroundStop { get { return !bMoveActorOverPlayground && bMoveActorOverPlaygroundOld; } }
    public bool DropActorOverPlayground { get { return bDropActorOverPlayground; } }
    public int  SelectedSlot { get { return slotIdSelected; } }
    public int  SlotToHilight { get { return slotIdOver; } }

    private void build()
    {
        // With HudHeight 10, SizePerc 0.1 and 4 slots: slotSize is 1, down is -5, and the slots
        // start at -2, -1, 0 and 1, so the row is centred on 0.
        float h = BtmMain.Instance.MainCamera.HudHeight * SizePerc;
        down = - BtmMain.Instance.MainCamera.HudHeight * 0.5f;
        slotSize = h;
        float w = slotSize * NumSlot;
        left = -0.5f * w;

        m_slots = new DockSlot[NumSlot];
        float l = left;
        for (int sloti = 0; sloti < NumSlot; sloti++)
        {
            m_slots[sloti] = new DockSlot(this, l, down, slotSize);
            l += slotSize;
        }
    }

    /// <summary>
    /// Centres are taken from each slot's initSize, so slots already grown by magnification keep
    /// their current size.
    /// </summary>
    private void positionnate()
    {
        float w = slotSize * NumSlot;
        left = -0.5f * w;

        float l = left;
        for (int sloti = 0; sloti < NumSlot; sloti++)
        {
            m_slots[sloti].left = l;
            m_slots[sloti].centerInit = l + m_slots[sloti].initSize * 0.5f;
            l += slotSize;
        }
    }

    void Awake()
    {
        build();
    }
    
    public void UpdateManaged()
    {
        _updateSlot();
    }
    
    private void _updateSlot()
    {
        // The previous drag flag is kept for MoveActorOverPlaygroundStop. The drop flag starts as
        // the previous drag state and is cleared again while input is down, so it is true only on
        // the frame after a release that ended a drag over the playground.
        bMoveActorOverPlaygroundOld = bMoveActorOverPlayground;
        bDropActorOverPlayground = bMoveActorOverPlayground;
        bSlotSelectedChanged = false;
        bMoveActorOverPlayground = false;
        if (Manager.input != null)
        {
            float x = Manager.input.InputHudPositionX;
            float y = Manager.input.InputHudPositionY;

            // Releasing the input frees the grabbed slot and clears the highlight.
            if (!Manager.input.InputDown)
            {
                slotId = -1;
                slotIdOver = -1;
            }

            bool acceptHighlight = true;

            // An actor that wants the input focus turns off slot picking and highlighting for this
            // frame.
            if (BtmMain.Instance.Level != null && BtmMain.Instance.Level.IsAnyActorRequiringInputFocus())
            {
                acceptHighlight = false;
                slotIdOver = -1;
            }

            if (acceptHighlight)
            {
                if (Manager.input.InputDown)
                {
                    bDropActorOverPlayground = false;

                    bool overlapFound = false;
                    for (int sloti = 0; sloti < NumSlotInUse; sloti++)
                    {
                        if (m_slots[sloti].Overlap(x, y))
                        {
                            // While a press lasts, only the slot it started on can be picked
                            // again. slotPerc records how far across that slot the pointer is,
                            // from 0 to 1.
                            if (slotId == -1 || slotId == sloti)
                            {
                                overlapFound = true;
                                slotPerc = m_slots[sloti].OverlapPerc(x);
                                slotId = sloti;
                                if (slotIdSelected != sloti)
                                {
                                    slotIdSelected = sloti;
                                    slotIdOver = sloti;
                                    bSlotSelectedChanged = true;
                                }
                                break;
                            }
                        }
                    }

                    // The press goes on outside every slot after a slot was grabbed, so the item
                    // is being dragged over the playground.
                    if (!overlapFound && slotId != -1)
                    {
                        bMoveActorOverPlayground = true;
                        bDropActorOverPlayground = false;
                    }
                }
                else
                {
                    // Without a press, the first slot under the pointer becomes the hover
                    // highlight.
                    for (int sloti = 0; sloti < NumSlotInUse; sloti++)
                    {
                        if (m_slots[sloti].Overlap(x, y))
                        {
                            slotIdOver = sloti;
                            break;
                        }
                    }
                }
            }

            if (slotId > -1)
            {
                ColorBase = ColorOn;
            }
            else
            {
                ColorBase = ColorOff;
            }
        }

        // The grabbed slot aims for initSize × MagnifySelectedFactor and the other in-use slots
        // aim for initSize × MagnifyFactor. Slots past NumSlotInUse keep the target they had.
        if (slotId > -1)
        {
            m_slots[slotId].targetSize = m_slots[slotId].initSize * MagnifySelectedFactor;

            for (int sloti = slotId - 1; sloti >= 0; sloti--)
            {
                m_slots[sloti].targetSize = m_slots[sloti].initSize * MagnifyFactor;
            }
            for (int sloti = slotId + 1; sloti < NumSlotInUse; sloti++)
            {
                m_slots[sloti].targetSize = m_slots[sloti].initSize * MagnifyFactor;
            }
        }
        else
        {
            for (int sloti = 0; sloti < NumSlot; sloti++)
            {
                m_slots[sloti].targetSize = m_slots[sloti].initSize;
            }
        }

        // Each slot's size moves toward its target by MagnifySpeed per second and is clamped so it
        // never overshoots. With initSize 1, factor 2 and speed 0.5, reaching size 2 takes 2
        // seconds.
        foreach (DockSlot slot in m_slots)
        {
            if (slot.targetSize > slot.size)
            {
                slot.size += MagnifySpeed * Time.deltaTime;
                if (slot.targetSize < slot.size)
                    slot.size = slot.targetSize;
            }
            else if (slot.targetSize < slot.size)
            {
            slot.size -= MagnifySpeed * Time.deltaTime;
            if (slot.targetSize > slot.size)
                slot.size = slot.targetSize;
            }

        }

        // The grabbed slot stays centred on its first centre, and its neighbours are packed edge
        // to edge to the left and right. Without a grab, the sizes return to initSize at once.
        if (slotId > -1)
        {
            float centerSlot = m_slots[slotId].centerInit;
            m_slots[slotId].left = centerSlot - m_slots[slotId].size * 0.5f;

            for (int sloti = slotId - 1; sloti >= 0; sloti--)
            {
                m_slots[sloti].left = m_slots[sloti + 1].left - m_slots[sloti].size;
            }
            for (int sloti = slotId + 1; sloti < NumSlot; sloti++)
            {
                m_slots[sloti].left = m_slots[sloti - 1].left + m_slots[sloti - 1].size;
            }
        }
        else
        {
            for (int sloti = 0; sloti < NumSlot; sloti++)
            {
                m_slots[sloti].size = m_slots[sloti].initSize;
                m_slots[sloti].left = m_slots[sloti].centerInit - m_slots[sloti].size * 0.5f;
            }
        }

        // The reposition callback runs on every update, and the selection callback runs only when
        // the picked slot changed.
        if (OnRepositionnateNeeded != null)
            OnRepositionnateNeeded();
        
        if(bSlotSelectedChanged && OnSlotIdChanged != null)
            OnSlotIdChanged();
    }

    void OnDrawGizmosSelected()
    {
        _drawGizmoSlot();
    }

    private void _drawGizmoSlot()
    {
        if (m_slots == null)
            return;
        Gizmos.color = ColorBase;

        Vector3 org = transform.position;
        Vector3 pos = org;
        Vector3 size = Vector3.one;
        for (int sloti = 0; sloti < NumSlotInUse; sloti++)
        {
            // The grabbed slot is drawn shading from cyan toward grey by slotPerc, and the
            // selected slot is drawn cyan. The base colour is restored after either one.
            if (sloti == slotId)
            {
                Gizmos.color = Color.Lerp(Color.cyan, Color.grey, slotPerc);
            }
            else
                if (sloti == slotIdSelected)
                {
                    Gizmos.color = ColorSelected;
                }

            pos = org;
            pos.x += m_slots[sloti].left + m_slots[sloti].size * 0.5f + offset.x;
            pos.y += m_slots[sloti].size * 0.5f + offset.y;
            size.x = m_slots[sloti].size;
            size.y = m_slots[sloti].size;

            Gizmos.DrawWireCube(pos, size);

            if (sloti == slotIdSelected || sloti == slotId)
                Gizmos.color = ColorBase;
        }
    }
    

    // _depth is the Z value to use;
    public void PositionnateTransform(int _id,Transform _tr, float _depth)
    {
        // The position is local and measured from the bar bottom, because subtracting down cancels
        // the bottom that every slot stores.
        DockSlot slot = m_slots[_id];
        Vector3 pos = _tr.localPosition;
        pos.x = slot.CenterX;
        pos.y = slot.CenterY - down;
        pos.z = _depth;
        _tr.localPosition = pos;
    }

    // return a world matrix using an empty slot id
    public Matrix4x4 GetBaseSlotMatrix(int _id, bool _bCenterSlot, float _zOffset = 0)
    {
        // The y is the slot bottom. It is raised by EmptySlotOffset when asked, scaled by slot
        // size × EmptySlotScaleFactor, and turned into world space by this object's transform.
        DockSlot slot = m_slots[_id];
        Vector3 pos = new Vector3(slot.CenterX, slot.CenterY - down - slot.size * 0.5f, 0);
        if (_bCenterSlot)
        {
            pos.y += EmptySlotOffset;
        }
        float scale = slot.size * EmptySlotScaleFactor;
        Vector3 scaleV = new Vector3(scale, scale, scale);
        Matrix4x4 resultMatrix = Matrix4x4.TRS(transform.TransformPoint(pos), Quaternion.identity, scaleV);
        return resultMatrix;
    }

    // _depth is the Z value to use;
    public void PositionnateActor(int _id, ActorBase _actorBase, float _depth)
    {
        DockSlot slot = m_slots[_id];
        _actorBase.x = slot.CenterX;
        _actorBase.y = slot.CenterY - down;
        // The dragged selected actor is drawn one step closer in depth and forces its slot to stay
        // highlighted.
        if (_id == slotIdSelected && bMoveActorOverPlayground)
        {
            slotIdOver = slotIdSelected;
            _depth--;
        }
        _actorBase.z = _depth;
        // The actor is scaled so its collider width fills 70% of the slot, times the appear
        // factor. A collider width of 0.5 in a slot of size 1 gives 1.4.
        float size = _actorBase.m_collider.Size.x;
        float sizeTarget = slot.size * 0.7f;
        float sizeRatio = sizeTarget / size;
        _actorBase.sx = sizeRatio * slot.AppearScaleFactor;
        _actorBase.sy = sizeRatio * slot.AppearScaleFactor;

        // The selected actor also gets the selection scale and the bob, and sy copies sx so it
        // stays square.
        if (_id == SelectedSlot)
        {
            _actorBase.sx *= selectionScaleFactor;
            _actorBase.sx += selectionScaleAdd;
            _actorBase.sy = _actorBase.sx;
            _actorBase.y += selectionPositionAdd;
        }

        // The actor is taken out of registration so it is not handled as a playground actor while
        // it sits in the bar.
        _actorBase.Unregister();
        _actorBase.ForceSyncTransformWithoutRegisterSync();
    }

    /// <summary>
    /// Sum of the current slot sizes, magnification included.
    /// </summary>
    public float GetSlotsWidth()
    {
        float w = 0.0f;
        for (int sloti = 0; sloti < NumSlot; sloti++)
        {
            w += m_slots[sloti].size;
        }
        return w;
    }

    /// <summary>
    /// Midpoint of the row: the first slot's left plus half the total width. A row from -2.5 with a
    /// total width of 5 gives 0.
    /// </summary>
    public float GetMagnifierOffset()
    {
        float left = 0.0f;
        float right = 0.0f;
        for (int sloti = 0; sloti < NumSlot; sloti++)
        {
            if (sloti == 0)
            {
                left = m_slots[sloti].left;
                right = m_slots[sloti].left;
            }

            right += m_slots[sloti].size;
        }

        return (right + left) * 0.5f;
    }

    public bool Full { get { return NumSlotInUse >= NumSlot; } }

    /// <summary>
    /// The actor follows the input, with y measured from the bar bottom like the slot positions.
    /// </summary>
    public void PositionnateOverPlayground(ActorBase actor)
    {
        actor.x = Manager.input.InputHudPositionX;
        actor.y = Manager.input.InputHudPositionY - down;
        actor.ForceSyncTransform(false);
    }

    public void SyncSelectedSlot(int _id)
    {
        slotIdSelected = _id;
    }

    public void MakeAppear(int _id, bool _bInstant)
    {
        // A negative id is ignored here, but MakeDisAppear has no such check.
        if (_id < 0) return;
        m_slots[_id].MakeAppear(_bInstant);
    }

    public void MakeDisAppear(int _id, bool _bInstant)
    {
        m_slots[_id].MakeDisAppear(_bInstant);
    }

    public void RestoreScaleFactor()
    {
        for (int i = 0; i < m_slots.Length; i++)
        {
		    DockSlot slot = m_slots[i];
            slot.RestoreScaleFactor();
        }
    }

    void LateUpdate()
    {
        updateAppearance();
        updateSelectionMoves();
    }

    private void updateSelectionMoves()
    {
        // With no selection the bob is cleared and its clock reset, so the next selection starts
        // from the rest phase.
        if (slotIdSelected < 0)
        {
            selectionScaleAdd = 0;
            selectionPositionAdd = 0;
            selectionTime = 0;
            return;
        }

        // perc goes from 0 to 1, so the position and scale bobs stay between 0 and their
        // amplitudes.
        float perc = (Mathf.Sin(selectionTime * SelectionMovesSpeed) * 0.5f + 0.5f);
        selectionPositionAdd = perc * SelectionMoveAmplitude;
        selectionScaleAdd = perc * SelectionScaleAmplitude;
        selectionTime += Time.deltaTime;
    }

    private void updateAppearance()
    {
        for (int i = 0; i < m_slots.Length; i++)
        {
            DockSlot slot = m_slots[i];
            slot.UpdateAppear();
        }
    }

    public bool IsManipulatingBlock()
    {
        return slotId != -1;
    }

    public delegate void ReposionnateActorsNeeded();
    public ReposionnateActorsNeeded OnRepositionnateNeeded;
    public delegate void SlotIdChanged();
    public SlotIdChanged OnSlotIdChanged;
    public GameObject Item;
    public GameObject Bar;
    protected GameObject m_bar;
    protected GameObject[] m_items;
    /// <summary>
    /// One slot in the bar's local space. It stores its first size and centre, its current and
    /// target size, and an appear animation that scales whatever is placed in it.
    /// </summary>
    protected class DockSlot
    {
        private DockBar dockBar;
        public float left;
        public float bottom;
        public float size;
        public float centerInit;
        public float targetSize;
        public float initSize;
        /// <summary>
        /// 1 while appearing, -1 while disappearing, 0 when idle.
        /// </summary>
        private int appearSense;
        private float appearTime;
        private float appearScaleFactor = 1.0f;
        public float AppearScaleFactor { get { return appearScaleFactor; } }

        public DockSlot(DockBar _dockBar, float _left, float _bottom, float _size)
        {
            dockBar = _dockBar;
            left = _left;
            bottom = _bottom;
            size = _size;
            targetSize = _size;
            initSize = _size;
            centerInit = left + _size * 0.5f;
        }

		public void MakeAppear(bool _bInstant)
        {
            // A non-instant appear starts from scale 0 and plays the curve forward from time 0,
            // and an instant one shows full scale at once.
            if (!_bInstant)
            {
                appearSense = 1;
                appearScaleFactor = 0.0f;
                appearTime = 0.0f;
            }
            else
            {
                appearSense = 0;
                appearScaleFactor = 1.0f;
            }
        }

		public void MakeDisAppear(bool _bInstant)
        {
            // A non-instant disappear plays the curve backward from time 1.
            if (!_bInstant)
            {
                appearSense = - 1;
                appearScaleFactor = 1;
                appearTime = 1;
            }
            else
            {
                appearSense = 0;
                appearScaleFactor = 1;
            }
        }

		public void RestoreScaleFactor()
		{
		    // An appear that is still running is left alone, and anything else goes back to full
		    // scale.
		    if (appearSense <= 0)
		    {
			    appearSense = 0;
			    appearScaleFactor = 1;
		    }
		}

        /// <summary>
        /// The curve is read before the clock moves, so the frame that finds the clock at its end
        /// still reads the end value before stopping. With AppearenceSpeed 2 an appear takes about
        /// half a second.
        /// </summary>
        public void UpdateAppear()
        {
            if (appearSense == 0) return;
            if (appearSense > 0)
            {
                if (appearTime >= 1)
                {
                    appearSense = 0;
                }
                appearScaleFactor = dockBar.AppearenceFactorScale.Evaluate(appearTime);
                appearTime += Time.deltaTime * dockBar.AppearenceSpeed;
                appearTime = Mathf.Clamp(appearTime, 0, 1);
            }
            else if(appearSense < 0)
            {
                 if (appearTime <= 0)
                {
                    appearSense = 0;
                }
                appearScaleFactor = dockBar.AppearenceFactorScale.Evaluate(appearTime);
                appearTime -= Time.deltaTime * dockBar.AppearenceReverseSpeed;
                appearTime = Mathf.Clamp(appearTime, 0, 1);
           }
        }

        /// <summary>
        /// The point is shifted by the bar Offset before the test. The left and bottom edges count
        /// as inside, the right edge does not, and the top edge does.
        /// </summary>
        public bool Overlap(float _x, float _y)
        {
            _x += dockBar.Offset.x;
            _y += dockBar.Offset.y;
            return left <= _x && left + size > _x && bottom <= _y && bottom + size >= _y;
        }
        /// <summary>
        /// 0 at the left edge and 1 at the right edge of the slot's current size.
        /// </summary>
        public float OverlapPerc(float _x)
        {
            return (_x - left) / size;
        }
        public float CenterX
        {
            get
            {
                return dockBar.Offset.x + left + size * 0.5f;
            }
        }
        public float CenterY
        {
            get
            {
                return dockBar.Offset.y + bottom + size * 0.5f;
            }
        }
        /// <summary>
        /// How much the slot has grown, for example 2 when its size is double initSize.
        /// </summary>
        public float ScaleX
        {
            get
            {
                return size / initSize;
            }
        }
        public float ScaleY
        {
            get
            {
                return size / initSize;
            }
        }
    }
    DockSlot[] m_slots;
}
