/*
 * Behaviour with no setup of its own that keeps every base default.
 */
using UnityEngine;

public class CanonMaterialBehavior : MaterialBehavior
{
   public CanonMaterialBehavior() : base() {}
   protected override void Init() {}
}
