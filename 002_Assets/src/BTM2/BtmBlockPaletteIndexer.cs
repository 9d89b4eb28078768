/*
 * Holds an int array and a BtmLayerPalette reference, with no logic of its own.
 */
using UnityEngine;

public class BtmBlockPaletteIndexer : ScriptableObject 
{
	public int[] indexer; 
    public BtmLayerPalette visibilityHelper; 
}
