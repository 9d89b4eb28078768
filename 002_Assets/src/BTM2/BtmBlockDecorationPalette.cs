/*
 * Stores one GameObject per eDecorationSlot name and inherits all of its behavior.
 */
using UnityEngine;
using System;
using Object = UnityEngine.Object;

public class BtmBlockDecorationPalette : PaletteTemplate<GameObject, eDecorationSlot>
{
}
