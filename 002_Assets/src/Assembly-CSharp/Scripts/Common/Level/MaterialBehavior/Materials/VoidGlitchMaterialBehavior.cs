/*
 * Destroys a block that comes to rest right beside this actor: a block that arrived by sliding
 * must be one column away, and one that arrived by falling must be one row away.
 */
using UnityEngine;

public class VoidGlitchMaterialBehavior : MaterialBehavior
{
   public VoidGlitchMaterialBehavior() : base() {}
   protected override void Init() {}

   public override void OnContact(ActorBase _actor)
   {
      BtmBlockBase block = _actor as BtmBlockBase;
      if( block != null ) {
         bool bDestroySelf = false;
         if(BtmBlockBase.IsStandingState(block.State)) {
            if(BtmBlockBase.IsSlidingState(block.StateOld)) {
               bDestroySelf = _tryDestroy(block, true);
            }
            if( !bDestroySelf && BtmBlockBase.IsFallingState(block.StateOld)) {
               bDestroySelf = _tryDestroy(block, false);
            }
         }

         if(bDestroySelf) {
            block.GppDestroy();
         }
      }
   }

   protected bool _tryDestroy(BtmBlockBase _block, bool _bHorizontal)
   {
      // Squaring drops the sign, so an offset of -1 or 1 on the tested axis passes; the other axis
      // is not checked.
      int dirx = _block.GlobalCoID - m_owner.GlobalCoID;
      int diry = _block.GlobalLiID - m_owner.GlobalLiID;
      if( _bHorizontal ) {
         return dirx*dirx == 1;
      } else {
         return diry*diry == 1;
      }
   }

   public override bool RetainCanonProjectile() { return false; }
}
