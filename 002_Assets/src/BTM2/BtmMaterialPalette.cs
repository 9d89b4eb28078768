/*
 * Stores, for each material, sprite and animation references plus a set of behavior flags, and
 * answers flag queries by material. The flags are protected serialized fields hidden from the
 * default inspector. They are exposed through properties tagged with BtmEditorLiveTweakData, which
 * pass a key and sometimes a label. BtmMaterialPalette is a PaletteTemplate indexed by eMaterial
 * value. Each query casts the material to int, fetches the item through GetItem and returns one
 * flag.
 */
using UnityEngine;
using System;


[Serializable]
public class BtmMaterialPaletteItem
{
    public bool m_bAnimSprite = false;

    public tk2dSpriteCollectionData m_spriteCollection;
    public int m_spriteCollectionIndex;
    public int m_spriteIndex;

    public tk2dSpriteAnimation m_animLib;
    public int m_animLibIndex;
    public tk2dSpriteAnimationClip m_animClip;
    public int m_animClipIndex;

    /// <summary>
    /// These are serialized so values persist, but hidden so they are edited only through the
    /// properties below.
    /// </summary>
    [SerializeField][HideInInspector]
    protected bool m_bDestroyedByTNT = false;

    [SerializeField][HideInInspector]
    protected bool m_bCanFall = false;

    [HideInInspector][SerializeField]
    protected bool m_bCanStickWithSameMaterial = false;
    [HideInInspector][SerializeField]
    protected bool m_bCanStickWithOtherMaterial = false;

    [SerializeField][HideInInspector]
    protected bool m_bCanStickOtherMaterials = false;

    [SerializeField][HideInInspector]
    protected bool m_bCanBurn = false;

    [SerializeField][HideInInspector]
    protected bool m_bCanFly = false;

    [HideInInspector][SerializeField]
    protected bool m_bCanBeCollected = false;

    [HideInInspector][SerializeField]
    protected bool m_bCanBeBeamCollected = false;

    [SerializeField][HideInInspector]
    protected bool m_bCanBeMagnetAttracted = false;

    [SerializeField][HideInInspector]
    protected bool m_bCanPlayerPassThrough = false;

    [HideInInspector][SerializeField]
    protected bool m_bCanBeDestroyedBySlide = false;

    [HideInInspector][SerializeField]
    protected bool m_bCanBeDestroyedByCanonSlide = false;

    /// <summary>
    /// This is the only flag that defaults to true, so new materials accept stick splashes unless
    /// turned off.
    /// </summary>
    [SerializeField][HideInInspector]
    protected bool m_bCanReceiveStickSplash = true;

    /// <summary>
    /// Some keys differ from the property name ("StickSplash", "CanBeBeamCollectedForced"). They
    /// are used as written.
    /// </summary>
    [BtmEditorLiveTweakData("StickSplash", null)]
    public bool CanReceiveStickSplash
    {
        get { return m_bCanReceiveStickSplash; }
        set { m_bCanReceiveStickSplash = value; }
    }

    [BtmEditorLiveTweakData("DestroyedByTNT", null)]
    public bool DestroyedByTNT
    {
        get { return m_bDestroyedByTNT; }
        set { m_bDestroyedByTNT = value; }
    }

    [BtmEditorLiveTweakData("CanFall", null)]
    public bool CanFall
    {
        get { return m_bCanFall; }
        set { m_bCanFall = value; }
    }

    /// <summary>
    /// The three-argument form adds a display label after the key.
    /// </summary>
    [BtmEditorLiveTweakData("CanStickWithSameMaterial", "Stick with same material", null)]
    public bool CanStickWithSameMaterial
    {
        get { return m_bCanStickWithSameMaterial; }
        set { m_bCanStickWithSameMaterial = value; }
    }

    [BtmEditorLiveTweakData("CanStickWithOtherMaterial", "Stick like slime", null)]
    public bool CanStickWithOtherMaterial
    {
        get { return m_bCanStickWithOtherMaterial; }
        set { m_bCanStickWithOtherMaterial = value; }
    }

    [BtmEditorLiveTweakData("CanStickOtherMaterials", "Allow to be stick by slime", null)]
    public bool CanStickOtherMaterials
    {
        get { return m_bCanStickOtherMaterials; }
        set { m_bCanStickOtherMaterials = value; }
    }

    [BtmEditorLiveTweakData("CanBurn", null)]
    public bool CanBurn
    {
        get { return m_bCanBurn; }
        set { m_bCanBurn = value; }
    }

    [BtmEditorLiveTweakData("CanFly", null)]
    public bool CanFly
    {
        get { return m_bCanFly; }
        set { m_bCanFly = value; }
    }

    [BtmEditorLiveTweakData("CanBeCollected", null)]
    public bool CanBeCollected
    {
        get { return m_bCanBeCollected; }
        set { m_bCanBeCollected = value; }
    }

    [BtmEditorLiveTweakData("CanBeBeamCollectedForced", null)]
    public bool CanBeBeamCollected
    {
        get { return m_bCanBeBeamCollected; }
        set { m_bCanBeBeamCollected = value; }
    }

    [BtmEditorLiveTweakData("CanBeMagnetAttracted", null)]
    public bool CanBeMagnetAttracted
    {
        get { return m_bCanBeMagnetAttracted; }
        set { m_bCanBeMagnetAttracted = value; }
    }

    [BtmEditorLiveTweakData("CanPlayerPassThrough", null)]
    public bool CanPlayerPassThrough
    {
        get { return m_bCanPlayerPassThrough; }
        set { m_bCanPlayerPassThrough = value; }
    }

    [BtmEditorLiveTweakData("CanBeDestroyedBySlide", null)]
    public bool CanBeDestroyedBySlide
    {
        get { return m_bCanBeDestroyedBySlide; }
        set { m_bCanBeDestroyedBySlide = value; }
    }

    [BtmEditorLiveTweakData("CanBeDestroyedByCanonSlide", null)]
    public bool CanBeDestroyedByCanonSlide
    {
        get { return m_bCanBeDestroyedByCanonSlide; }
        set { m_bCanBeDestroyedByCanonSlide = value;}
    }
}

/// <summary>
/// GetItem returns null for a material past the palette's end, and reading a flag from it then
/// throws a NullReferenceException. CheckEmptySlot fills null slots inside the array.
/// </summary>
public class BtmMaterialPalette : PaletteTemplate<BtmMaterialPaletteItem, eMaterial>
{
    public bool CanReceiveStickSplash( eMaterial _material )
    {
        BtmMaterialPaletteItem item = GetItem( (int)_material);
        return item.CanReceiveStickSplash;
    }

    public bool CanBeDestroyedByTNT( eMaterial _material )
	{
		BtmMaterialPaletteItem item = GetItem( (int)_material );
		return item.DestroyedByTNT;
	}
	
	public bool CanFall( eMaterial _material )
	{
		BtmMaterialPaletteItem item = GetItem( (int)_material );
		return item.CanFall;
	}
	
	/// <summary>
	/// Only same-material sticking is read here. Sticking to other materials has its own queries
	/// below.
	/// </summary>
	public bool CanStick( eMaterial _material )
	{
		BtmMaterialPaletteItem item = GetItem( (int)_material );
		return item.CanStickWithSameMaterial;
	}

	public bool CanFly( eMaterial _material )
	{
		BtmMaterialPaletteItem item = GetItem( (int)_material );
		return item.CanFly;
	}
	
	public bool CanBeCollected( eMaterial _material )
	{
		BtmMaterialPaletteItem item = GetItem( (int)_material );
		return item.CanBeCollected;
	}

	public bool CanBeBeamCollected( eMaterial _material )
	{
		BtmMaterialPaletteItem item = GetItem( (int)_material );
		return item.CanBeBeamCollected;
	}

    /// <summary>
    /// Its editor label reads "Allow to be stick by slime", unlike CanStickWithOtherMaterial,
    /// labeled "Stick like slime".
    /// </summary>
    public bool CanStickOtherMaterials(eMaterial _material)
    {
        BtmMaterialPaletteItem item = GetItem((int)_material);
        return item.CanStickOtherMaterials;
    }

    /// <summary>
    /// Reads the "Stick like slime" flag, which is separate from being stuck to.
    /// </summary>
    public bool CanStickWithOtherMaterial(eMaterial _material)
    {
        BtmMaterialPaletteItem item = GetItem((int)_material);
        return item.CanStickWithOtherMaterial;
    }

    public bool CanBurn(eMaterial _material)
    {
        BtmMaterialPaletteItem item = GetItem((int)_material);
        return item.CanBurn;
    }

    public bool CanBeMagnetAttracted(eMaterial _material)
    {
        BtmMaterialPaletteItem item = GetItem((int)_material);
        return item.CanBeMagnetAttracted;
    }

    public bool CanPlayerPassThrough(eMaterial _material)
    {
        BtmMaterialPaletteItem item = GetItem((int)_material);
        return item.CanPlayerPassThrough;
    }

    public bool CanBeDestroyedBySlide(eMaterial _material)
    {
        BtmMaterialPaletteItem item = GetItem((int)_material);
        return item.CanBeDestroyedBySlide;
    }

    public bool CanBeDestroyedByCanonSlide(eMaterial _material)
    {
        // A negative material value indexes the array directly and throws.
        BtmMaterialPaletteItem item = GetItem((int)_material);
        return item.CanBeDestroyedByCanonSlide;
    }
}
