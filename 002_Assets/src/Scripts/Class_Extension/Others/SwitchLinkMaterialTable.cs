using UnityEngine;
using System;

/// <summary>
/// a material associated with a switch icon id
/// </summary>
[System.Serializable]
public class SwitchLinkMaterialTableItem
{
    public BtmBlockSwitch.SwitchIconID id;
    public Material material;
}

public class SwitchLinkMaterialTable : BaseScriptableObject
{
    /// <summary>
    /// the material returned when no item matches the id
    /// </summary>
    public Material defaultMaterial;
    /// <summary>
    /// the array which contains the materials with their switch id
    /// </summary>
    public SwitchLinkMaterialTableItem[] table;

    /// <summary>
    /// get a material by ID in this list of elements.
    /// </summary>
    /// <param name="_id">the id to be searched.</param>
    /// <returns>the material of the item with this id, or the default material.</returns>
    public Material GetMaterial(BtmBlockSwitch.SwitchIconID _id)
    {
        // An unset table falls back to the default material as well.
        if (table != null)
        {
            // Linear scan; if ids repeat, the first matching entry wins.
            for (int i = 0; i < table.Length; ++i)
            {
                if (table[i].id == _id)
                {
                    return table[i].material;
                }
            }
        }
        return defaultMaterial;
    }
}
