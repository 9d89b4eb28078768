/*
 * Behaviour with empty setup that leaves every base hook unchanged.
 */
using UnityEngine;

public class GroundMaterialBehavior : MaterialBehavior
{
   public GroundMaterialBehavior() : base() {}
   protected override void Init() {}
}
