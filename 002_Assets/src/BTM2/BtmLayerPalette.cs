/*
 * Keeps layer visibility data: four LayerAttributes, each with a layer flag and a per-slot flag
 * array indexed by raw BtmBlockPalette slot value. Both classes repair their array sizes, and the
 * palette does so on enable. Queries return the first layer, in array order, that is visible and
 * shows the slot, and turn that layer's position into a BtmLayer.eBtmLayerType.
 */
using UnityEngine;
using System;
using Object = UnityEngine.Object;

[Serializable]
public class LayerAttributes
{
	public LayerAttributes()
	{
		// The array is sized by NumSlots, not by member count, so raw slot values such as 62 index
		// it directly.
		m_actorVisibility = new bool[ BtmBlockPalette.NumSlots ];
	}

    public bool m_layerVisibility;
	public bool[] m_actorVisibility;

	public bool Visible 
	{
		get
		{
			return m_layerVisibility;
		}
	}

    /// <summary>
    /// Only the per-slot flags are read; the layer flag is ignored here.
    /// </summary>
    public bool AnyActorVisible
    {
        get
        {
            if (m_actorVisibility == null)
            {
                return false;
            }
            
            for (int i = 0; i < m_actorVisibility.Length; i++)
            {
                if (m_actorVisibility[i])
                {
                    return true;
                }
            }
            
            return false;
        }
    }

    public void CheckDataSize()
    {
        if (m_actorVisibility == null)
        {
            m_actorVisibility = new bool[BtmBlockPalette.NumSlots];
        }
        else if (m_actorVisibility.Length != BtmBlockPalette.NumSlots)
        {
            // Resizing keeps existing flags. New slots start false, and shrinking drops the flags
            // at the end.
            Array.Resize(ref m_actorVisibility, BtmBlockPalette.NumSlots);
        }
    }
}

public class BtmLayerPalette : ScriptableObject
{
    /// <summary>
    /// The position in this array is cast to BtmLayer.eBtmLayerType, so layer order must follow
    /// that enum.
    /// </summary>
    [SerializeField] public LayerAttributes[] m_layersAttributes = new LayerAttributes[4];

    private void OnEnable()
    {
        // Running on load means the queries below never meet a null layer or a short flag array.
        this.CheckDataSize();
    }

    public void CheckDataSize()
    {
        if (m_layersAttributes == null)
        {
            m_layersAttributes = new LayerAttributes[4];
        }
        else if (m_layersAttributes.Length != 4)
        {
            Array.Resize(ref m_layersAttributes, 4);
        }

        for (int layerId = 0; layerId < m_layersAttributes.Length; layerId++)
        {
            if (m_layersAttributes[layerId] == null)
            {
                m_layersAttributes[layerId] = new LayerAttributes();
            }
            else
            {
                m_layersAttributes[layerId].CheckDataSize();
            }
        }
    }

	public bool IsSlotVisibleInAnyLayer( int _slot )
	{
        foreach( LayerAttributes attr in m_layersAttributes )
		{
			// _slot is not bounds checked, so only values below NumSlots are valid.
			if( attr.Visible && attr.m_actorVisibility[ _slot ] )
				return true;
		}
		
		return false;
	}
	
	public bool IsSlotVisibleInAnyLayer( int _slot , out BtmLayer.eBtmLayerType _type )
	{
        for (int i = 0; i < m_layersAttributes.Length; i++)
        {
            LayerAttributes attr = m_layersAttributes[i];
            if (attr.Visible && attr.m_actorVisibility[_slot])
            {
                _type = (BtmLayer.eBtmLayerType)i;
                return true;
            }
        }
		// When no layer shows the slot, the out value still gets BLT_Physics and false is
		// returned.
		_type = BtmLayer.eBtmLayerType.BLT_Physics;
		return false;
	}
	
	public BtmLayer.eBtmLayerType GetLayerForActor( BtmBlockPalette.PaletteSlot _slot)
    {
		// Psychobot always goes to the player layer, whatever the flags say.
		if (_slot == BtmBlockPalette.PaletteSlot.Psychobot)
		{
			return BtmLayer.eBtmLayerType.BLT_Player;
		}
		
		BtmLayer.eBtmLayerType type = BtmLayer.eBtmLayerType.BLT_Physics;
		int intSlot = (int)_slot;

        for (int i = 0; i < m_layersAttributes.Length; i++)
        {
            LayerAttributes attrib = m_layersAttributes[i];
            // The first match wins: if layers 0 and 2 both show the slot, layer 0 is returned.
            // When none does, the default is BLT_Physics.
            if (attrib.Visible && attrib.m_actorVisibility[intSlot])
            {
                type = (BtmLayer.eBtmLayerType)i;
                break;
            }
        }

		return type;
	}
}
