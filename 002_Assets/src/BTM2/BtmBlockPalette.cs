/*
 * Maps each PaletteSlot value to a block prefab and a faceblock flag, and also references the
 * material palette, the indexer, a HUD button background and a shared sprite material. The static
 * constructor builds id and name tables from the enum, without Count. Lookups take raw slot values
 * as array indexes. They can step through slots with wraparound, search for a material, or turn a
 * material into a sprite index through the material palette.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class BtmBlockPalette : ScriptableObject
{
    // ------------------------------------------------------------------------
    // Types
    // ------------------------------------------------------------------------

    [Serializable]
    public class Block
    {
        public ActorBase prefab;
        public bool showInFaceblock;
    }

    // ------------------------------------------------------------------------
    // Constants
    // ------------------------------------------------------------------------

    public const PaletteSlot InvalidPaletteSlot = (PaletteSlot)(-1);
    /// <summary>
    /// These int copies of enum members let code compare raw slot ids without casting.
    /// </summary>
    public const int PsychobotID = (int)PaletteSlot.Psychobot;
    public const int PortalID = (int)PaletteSlot.Portal;
    public const int ElectricAntennaID = (int)PaletteSlot.ElectricAntenna;
    public const int LaserBaseID = (int)PaletteSlot.LaserBase;
    public const int CanonID = (int)PaletteSlot.Canon;
    public const int SlimeID = (int)PaletteSlot.Slime;
    public const int SlimeMamaID = (int)PaletteSlot.SlimeMama;
    public const int MagnetID = (int)PaletteSlot.Magnet;
    public const int BlockCollectorID = (int)PaletteSlot.BlockCollector;
    public const int VoidID = (int)PaletteSlot.Void;
    public const int VoidGlitchID = (int)PaletteSlot.VoidGlitch;
    public const int VoidWaterID = (int)PaletteSlot.VoidWater;
    public const int VoidSlimeID = (int)PaletteSlot.VoidSlime;
    public const int GhostSwitchID = (int)PaletteSlot.GhostSwitch;
    public const int ProximitySwitchID = (int)PaletteSlot.ProximitySwitch;
    public const int PipeID = (int)PaletteSlot.Pipe;
    public const int DoorItemID = (int)PaletteSlot.DoorItem;
    public const int FenceItemID = (int)PaletteSlot.Fence;
    /// <summary>
    /// Count is 63, one more than the highest value. An array of this length indexed by raw slot
    /// value therefore covers every member even though values skip (2, 4, 5, 7, 9, 11 and 39 are
    /// unused).
    /// </summary>
    public const int NumSlots = (int)PaletteSlot.Count;

    /// <summary>
    /// Values are used directly as array indexes in serialized palettes and visibility arrays, so
    /// changing a value changes which stored entry a slot reads.
    /// </summary>
    public enum PaletteSlot
    {
        DebugGround = 0,
        Ground = 1,
        SlimeBlock = 3,
        LaserBase = 6,
        LaserMirror = 8,

        Battery = 10,
        DoorBase = 12,
        DoorItem = 13,
        ElectricAntenna = 14,
        ProximitySwitch = 15,
        Psychobot = 16,
        Slime = 17,
        Cloud = 18,
        Fan = 19,
        Ice = 20,

        Sand = 21,
        Wood = 22,
        Iron = 23,
        Obsidian = 24,
        Stone = 25,

        Glass = 26,
        PlayerSpawn = 27,
        GenericReceiver = 28,
        LaserBeamReceiver = 29,
        Portal = 30,

        Void = 31,
        Pipe = 32,
        PipeEntrance = 33,
        Canon = 34,
        BackgroundSpawn = 35,

        ManualSwitch = 36,
        ManualBreak = 37,
        TNT = 38,
        VoidGlitch = 40,
        VoidMecanic = 41,
        VoidSlime = 42,

        VoidWater = 43,
        Fence = 44,
        Exit = 45,
        InventoryCleaner = 46,
        SlimeRecycler = 47,

        GhostSwitch = 48,
        BlockCollector = 49,
        Memory1 = 50,
        Memory2 = 51,
        Memory3 = 52,

        Magnet = 53,
        Shield = 54,
        PortalSlime = 55,
        PortalPsychobot = 56,
        Decorator1x1Spawner = 57,
        BigMama = 58,
        Key = 59,
        Trigger = 60,
        SlimeMama = 61,
        Paint = 62,
        /// <summary>
        /// Count must stay the highest value. The static constructor drops the last value-ordered
        /// entry, assuming it is Count.
        /// </summary>
        Count = 63,
    }

    /// <summary>
    /// This holds the defined values with their gaps, not 0..n.
    /// </summary>
    public static readonly int[] SlotIds;
    public static readonly string[] SlotNames;
    public static readonly Dictionary<int, string> SlotIdNameMap = new Dictionary<int, string>();


    // ------------------------------------------------------------------------
    // Data
    // ------------------------------------------------------------------------

    [SerializeField] private Block[] m_palette;
    [SerializeField] public BtmMaterialPalette m_materialPalette;
    [SerializeField] public BtmBlockPaletteIndexer m_indexer;
    [SerializeField] public GameObject m_hudButtonBackground;
    [SerializeField] public Material m_btmSpriteSharedMaterial;

    // ------------------------------------------------------------------------
    // Methods
    // ------------------------------------------------------------------------

    static BtmBlockPalette()
    {
        // GetValues and GetNames are both ordered by value, so index i refers to the same member
        // in both arrays and the trimmed last entry is Count.
        SlotIds = (int[])Enum.GetValues(typeof(PaletteSlot));
        Array.Resize(ref SlotIds, SlotIds.Length - 1); // Don't include count/num slots in this list

        SlotNames = Enum.GetNames(typeof(PaletteSlot));
        Array.Resize(ref SlotNames, SlotNames.Length - 1); // Don't include count/num slots in this list

        for (int i = 0; i < SlotIds.Length; i++)
        {
            // Dictionary.Add throws on a repeated key. Each id appears once because enum values
            // are distinct here.
            SlotIdNameMap.Add(SlotIds[i], SlotNames[i]);
        }
    }

    public Block[] blocks { get { return this.m_palette; } }

    /// <summary>
    /// The slot is cast and used directly, so InvalidPaletteSlot (-1) or any index past the array
    /// throws.
    /// </summary>
    public Block this [PaletteSlot _type]
    {
        get { return this.m_palette[(int)_type]; }
    }

    public ActorBase GetItem(int _ID)
    {
        // Returns null for a missing array or an index past the end. Negative ids are not checked.
        if ((this.m_palette == null) || (_ID >= this.m_palette.Length))
        {
            return null;
        }

        return this.m_palette[_ID].prefab;
    }

    public eMaterial GetMaterial(int _id)
    {
        ActorBase actorBase = GetItem(_id);
        // A slot without a prefab reports eMaterial.None.
        return actorBase != null ? actorBase.Material : eMaterial.None;
    }

    /// <summary>
    /// Uses the same wraparound as PaletteTemplate.GetNextItem. With len 63, _ID 0 and _shift -1,
    /// the result is 62.
    /// </summary>
    public int GetNextItem(int _ID, int _shift)
    {
        int len = this.m_palette.Length;
        int nextItem = _ID + _shift;

        if (nextItem < 0)
        {
            nextItem = -nextItem - 1;
            nextItem %= len;
            nextItem = len - 1 - nextItem;
        }
        else if (nextItem >= len)
        {
            nextItem %= len;
        }

        return nextItem;
    }

    public int GetItemCount()
    {
        return this.m_palette.Length;
    }

    public int GetFirstIDWithMaterial(eMaterial _material)
    {
        for (int id = 0; id < this.m_palette.Length; id++)
        {
            ActorBase item = this.m_palette[id].prefab;

            // Slots without a prefab are skipped. Slots are scanned in index order, so the lowest
            // matching slot wins, and -1 means none.
            if (item && item.Material == _material)
            {
                return id;
            }
        }

        return -1;
    }

    /// <summary>
    /// _id is written only on success, so the caller's starting value stays as the fallback when
    /// this returns false.
    /// </summary>
    public bool GetMaterialSpriteId(eMaterial _material, ref int _id)
    {
        if (m_materialPalette != null)
        {
            // The material palette's GetItem returns null for an index past its array, which leads
            // to false here.
            BtmMaterialPaletteItem item = m_materialPalette.GetItem((int)_material);

            if (item != null)
            {
                _id = item.m_spriteIndex;
                return true;
            }
        }

        return false;
    }
}
