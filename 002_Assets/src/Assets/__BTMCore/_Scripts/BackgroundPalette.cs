/*
 * Holds per-skin colors and screen backgrounds for the three void environments and hands them out
 * by palette slot. The indexer maps VoidMecanic, VoidSlime and VoidWater to their Environment, and
 * every lookup goes through it before indexing that environment's skins by skin number.
 * ApplyPlayGroundBackgroundColors picks one skin and passes it to the ShaderTweaker component on
 * the BtmMain instance. The other methods only read data. Skin and background indexes are used as
 * given, except in GetBackground, which wraps the background index.
 */
using System;
using UnityEngine;


public class BackgroundPalette : ScriptableObject
{
    // ------------------------------------------------------------------------
    // Types
    // ------------------------------------------------------------------------

    [Serializable]
    public class Environment
    {
        [Serializable]
        public class Skin
        {
            // ----------------------------------------------------------------
            // Data
            // ----------------------------------------------------------------

            public string name = "Default";
            /// <summary>
            /// Multiply colors default to white and additive colors to ColorExt.zero.
            /// </summary>
            public Color ambiantColor = Color.white;
            public Color playgroundColorMultiply = Color.white;
            public Color playgroundColorAdditive = ColorExt.zero;
            public Color backgroundColorMultiply = Color.white;
            public Color backgroundColorAdditive = ColorExt.zero;

            public ScreenBackground[] backgrounds;
        }

        // --------------------------------------------------------------------
        // Data
        // --------------------------------------------------------------------

        public Skin[] skins;
    }

    public Environment mecanic;
    public Environment slime;
    public Environment water;

    public Environment this[BtmBlockPalette.PaletteSlot _environment]
    {
        get
        {
            switch (_environment)
            {
            case BtmBlockPalette.PaletteSlot.VoidMecanic:
                return this.mecanic;
            case BtmBlockPalette.PaletteSlot.VoidSlime:
                return this.slime;
            case BtmBlockPalette.PaletteSlot.VoidWater:
                return this.water;
            default:
                // Every other slot throws, including Void and VoidGlitch, so callers must pass one
                // of the three environment slots.
                throw new System.ArgumentOutOfRangeException("_environment");
            }
        }
    }

    public void ApplyPlayGroundBackgroundColors(BtmBlockPalette.PaletteSlot _environment, int _iSkin, bool _bAutoCorrect)
    {
        // Without a BtmMain instance there is no ShaderTweaker to reach, so the call does nothing.
        if (BtmMain.Instance == null)
        {
            return;
        }

        if (_bAutoCorrect == true)
        {
            // With auto-correct on, a slime request is redirected to mecanic skin 2 and the
            // caller's skin index is discarded, so mecanic needs at least three skins.
            if (_environment == BtmBlockPalette.PaletteSlot.VoidSlime)
            {
                _environment = BtmBlockPalette.PaletteSlot.VoidMecanic;
                _iSkin = 2;
            }
        }

        ShaderTweaker tweaker = BtmMain.Instance.GetComponent<ShaderTweaker>();
        // The skin index is not range checked here, so an index past the skins array throws.
        Environment.Skin skin = this[_environment].skins[_iSkin];
        
        tweaker.applyEnvironmentColors(skin);
    }

    public int GetNumSkin(BtmBlockPalette.PaletteSlot _environment)
    {
        return this[_environment].skins.Length;
    }

    public ScreenBackground GetBackground(BtmBlockPalette.PaletteSlot _environment, int _iSkin, int _iBackground)
    {
        ScreenBackground[] backgrounds = this[_environment].skins[_iSkin].backgrounds;
        // The background index wraps around: with 3 backgrounds, index 7 gives 7 % 3 = 1. A
        // negative index leaves a negative remainder and throws, and an empty array throws on the
        // modulo by zero.
        return backgrounds[_iBackground % backgrounds.Length];
    }

    public ScreenBackground[] GetBackgroundList(BtmBlockPalette.PaletteSlot _environment, int _iSkin)
    {
        // The skin's own array is returned, so changes made by the caller alter the asset's data.
        return this[_environment].skins[_iSkin].backgrounds;
    }
    public Color GetBackgroundAmbiantColor(BtmBlockPalette.PaletteSlot _environment, int _iSkin)
    {
        return this[_environment].skins[_iSkin].ambiantColor;
    }
}
