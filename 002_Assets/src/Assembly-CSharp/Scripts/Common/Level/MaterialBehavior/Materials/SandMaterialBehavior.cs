/*
 * Turns sand into glass when fire or a laser beam touches it, at the start or the end of the
 * contact. It plays the conversion effect and asks the owning block to recheck its grid-aligned
 * move.
 */
using UnityEngine;

public class SandMaterialBehavior : MaterialBehavior
{
   public SandMaterialBehavior() : base() {}

   private BtmBlockBase m_ownerBlock;

   protected override void Init()
   {
      // Uses as, so an owner that is not a block leaves m_ownerBlock null and the move recheck is
      // skipped.
      m_ownerBlock = m_owner as BtmBlockBase;
   }

   public override void OnEnterPool()
   {
   }

   public override void OnElementContact(ActorBase _sourceOrNil, eElement _element, int _dirx, int _diry)
   {
      base.OnElementContact(_sourceOrNil,_element, _dirx,_diry);
      _checkTurnIntoGlass(_element);
   }

   public override void OnElementContactEnd(ActorBase _sourceOrNil, eElement _element)
   {
      base.OnElementContactEnd(_sourceOrNil,_element);
      _checkTurnIntoGlass(_element);
   }

   private void _checkTurnIntoGlass(eElement _element)
   {
      if(_element== eElement.Fire || _element==eElement.LaserBeam) {
         m_owner.Material = eMaterial.Glass;
         Manager.feedback.play(FeedbackBank.block.sandToGlass, m_owner.getScreen(),m_owner.position+new Vector3(0,0,-12), m_owner);
         if(m_ownerBlock)
            m_ownerBlock.OnGridAlignMoveCheck( m_ownerBlock.Dirx, m_ownerBlock.Diry, false);
      }
   }

}
