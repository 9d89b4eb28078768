/*
 * Behaviour with empty setup whose only change is returning false from RetainCanonProjectile.
 */
using UnityEngine;

public class VoidMaterialBehavior : MaterialBehavior
{
   public VoidMaterialBehavior() : base() {}
   protected override void Init() {}
   public override bool RetainCanonProjectile() { return false; }
}
