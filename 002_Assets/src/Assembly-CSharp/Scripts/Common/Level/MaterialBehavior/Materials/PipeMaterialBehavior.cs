/*
 * Magnet-style behaviour that reacts while flying to the magnet beam element.
 */
using UnityEngine;

public class PipeMaterialBehavior : MagnetCommonMaterialBehavior
{
   public PipeMaterialBehavior() : base() {}
   protected override eElement GetFlyReactElement()
   {
      return eElement.MagnetBeam;
   }
}
