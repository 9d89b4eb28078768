/*
 * Gives ice blocks their visual effects and lets them melt. A looping idle trail stays attached
 * while the block is in a level and not in the mouth-attracted state; Init, OnStateChange and Load
 * all apply that rule. On each grid-aligned move it checks the two diagonal cells ahead and keeps
 * a slime-contact trail for each one that holds slime, placing both trails to match the direction.
 * Fire or a laser beam turns the block into cloud. OnEnterPool and DestroyImmediate stop every
 * effect, so a recycled instance starts with none running.
 */
using UnityEngine;

public class IceMaterialBehavior : MaterialBehavior
{
   public IceMaterialBehavior() : base() {}
   /// <summary>
   /// One slime trail per diagonal neighbour; null while that side has no slime.
   /// </summary>
   private FeedbackManager.LoopInstance feedbackSlimeTrail1H;
   private FeedbackManager.LoopInstance feedbackSlimeTrail2H;
   private FeedbackManager.LoopInstance iceIdleTrail;
   private BtmBlockBase   m_ownerBlock;

   const float DepthOffset =-30.0f;
   const float PositionOffsetX = 0.22f;
   const float PositionOffsetY = 0.2f;
   /// <summary>
   /// Local offsets for the trails; checkSlimeSplashOrientation picks two of them and pushes them
   /// outward by PositionOffsetX or PositionOffsetY.
   /// </summary>
   static Vector3 offsetRightBottom = new Vector3(0.6680552f, -0.6819731f , DepthOffset);
   static Vector3 offsetRightTop = new Vector3(0.612384f,0.2783563f , DepthOffset);
   static Vector3 offsetLeftBottom = new Vector3(-0.3340275f, -0.6819731f , DepthOffset);
   static Vector3 offsetLeftTop = new Vector3(-0.3340275f, 0.2783563f , DepthOffset);

   public override void Load(BtmBlockBase.FrameArchive frame)
   {
      // The restored frame decides whether the idle trail should exist; the slime trails are left
      // as they are.
      if(m_owner.Level == null || m_ownerBlock.State == BtmBlockBase.eBlockState.BS_MouthAttracted) {
         checkIdleTrailDestroyed();
      } else {
         checkIdleTrailCreated();
      }
   }

   public override void DestroyImmediate()
   {
      checkDestroyAllHandlers();
      checkIdleTrailDestroyed();
   }

   protected override void Init()
   {
      // Direct cast: the owner must be a BtmBlockBase, otherwise this throws InvalidCastException.
      m_ownerBlock = (BtmBlockBase)m_owner;
      if(m_owner.Level != null) {
         checkIdleTrailCreated();
      }
      m_ownerBlock.HandleSubSpriteMaterialChange(m_owner.Material);
   }

   public override void OnEnterPool()
   {
      checkDestroyAllHandlers();
      checkIdleTrailDestroyed();
   }

   private void checkDestroyAllHandlers()
   {
      checkHandlerDestroy( ref feedbackSlimeTrail1H );
      checkHandlerDestroy( ref feedbackSlimeTrail2H );
   }

   public override void OnElementContact(ActorBase _sourceOrNil, eElement _element, int _dirx, int _diry)
   {
      base.OnElementContact(_sourceOrNil,_element, _dirx, _diry);
      if(_element == eElement.Fire || _element == eElement.LaserBeam ) {
         m_ownerBlock.HandleSubSpriteMaterialChange(eMaterial.Cloud);
         // Melting into cloud updates the sprite, the material and the effect, then reruns the
         // grid-align check with the block's current direction.
         m_owner.Material = eMaterial.Cloud;
         Manager.feedback.play(FeedbackBank.block.iceToCloud, m_owner.getScreen(),m_owner.position + new Vector3(0,0,-12), m_owner);
         m_ownerBlock.OnGridAlignMoveCheck( m_ownerBlock.Dirx, m_ownerBlock.Diry, false);
      }
   }

   private void checkIdleTrailCreated()
   {
      // Creates the idle trail only once, attached to VisualBase with a flat z scale.
      if(iceIdleTrail == null) {
         iceIdleTrail = Manager.feedback.play(FeedbackBank.block.iceIdleTrail, m_owner.getScreen(),m_owner.position, m_owner);
         iceIdleTrail.AttachTo(m_owner.VisualBase, new Vector3(0,0,-0.05f) );
         iceIdleTrail.particle.scale = new Vector3(1,1,0);
         iceIdleTrail.particle.ForceRestart(false);
      }
   }

   private void checkIdleTrailDestroyed()
   {
      if(iceIdleTrail != null) {
         iceIdleTrail.Unattach();
         Manager.feedback.stop(ref iceIdleTrail);
      }
   }

   public override void OnStateChange(BtmBlockBase.eBlockState _previousState, BtmBlockBase.eBlockState _nextState)
   {
      // Same trail rule as Load, but judged on the state being entered.
      if(m_owner.Level == null || _nextState == BtmBlockBase.eBlockState.BS_MouthAttracted ) {
         checkIdleTrailDestroyed();
      } else {
         checkIdleTrailCreated();
      }

      if(m_owner.Level == null) {
         checkDestroyAllHandlers();
         return;
      }
      // A stopped block, with Dirx and Diry both zero, loses its slime trails.
      if(m_ownerBlock.Dirx==0 && m_ownerBlock.Diry==0 ) {
         checkDestroyAllHandlers();
         return;
      }
   }

   public override void OnGridAlignMove(int _dirx, int _diry)
   {
      if(_dirx == 0 && _diry == 0)
         return;
      // Records emission before the update, so checkStart can spot trails that have just switched
      // on.
      bool oldSlimeTrail1Active = feedbackSlimeTrail1H!=null && feedbackSlimeTrail1H.particle.ParticleSystem.enableEmission;
      bool oldSlimeTrail2Active = feedbackSlimeTrail2H!=null && feedbackSlimeTrail2H.particle.ParticleSystem.enableEmission;

      // Looks at row+diry+dirx, column+dirx+diry. Moving with dirx 1 and diry 0 from row 5, column
      // 5, this checks row 6, column 6, and the second lookup checks row 4, column 6, so both
      // diagonals ahead are covered.
      ActorBase actor1 = m_owner.Level.GetActorAt(m_owner.LayerID, m_owner.GlobalLiID+_diry+_dirx ,m_owner.GlobalCoID+_dirx+_diry);
      if(actor1!=null && ActorBase.IsMaterialSlime(actor1.Material)) {
         checkHandlerCreated( ref feedbackSlimeTrail1H, FeedbackBank.block.iceSlimeContactTrail, false );
      } else {
         checkHandlerDestroy( ref feedbackSlimeTrail1H );
      }
      ActorBase actor2 = m_owner.Level.GetActorAt(m_owner.LayerID, m_owner.GlobalLiID+_diry-_dirx ,m_owner.GlobalCoID+_dirx-_diry);
      if(actor2!=null && ActorBase.IsMaterialSlime(actor2.Material)) {
         checkHandlerCreated( ref feedbackSlimeTrail2H, FeedbackBank.block.iceSlimeContactTrail, false );
      } else {
         checkHandlerDestroy( ref feedbackSlimeTrail2H );
      }
      checkSlimeSplashOrientation(_dirx, _diry);
      bool slimeTrail1Active = feedbackSlimeTrail1H!=null && feedbackSlimeTrail1H.particle.ParticleSystem.enableEmission;
      bool slimeTrail2Active = feedbackSlimeTrail2H!=null && feedbackSlimeTrail2H.particle.ParticleSystem.enableEmission;
      checkStart(oldSlimeTrail1Active,slimeTrail1Active, feedbackSlimeTrail1H);
      checkStart(oldSlimeTrail2Active,slimeTrail2Active, feedbackSlimeTrail2H);
   }

   private void checkStart(bool _activeOld, bool _activeNew, FeedbackManager.LoopInstance handler)
   {
      // Restarts a trail only when it goes from off to on, for example old false and new true; a
      // trail that is already emitting keeps running.
      if(_activeOld!=_activeNew && _activeNew) {
         handler.particle.ForceRestart(true);
      }
   }

   private void checkSlimeSplashOrientation(int _dirx, int _diry)
   {
      if(feedbackSlimeTrail1H==null && feedbackSlimeTrail2H==null)
         return;
      if(_dirx==0 && _diry==0) {
         return;
      } 
      Vector3 vrot,offsetL,offsetR;
      // Cases 0 and 1 pair the two top or the two bottom offsets with a 90-degree rotation and
      // shift them in y; case 3 and every other id pair the right or the left offsets, unrotated,
      // and shift them in x.
      int dirid = ActorBase.DirIdFromDirxDiry(_dirx, _diry);
      switch(dirid) {
         case 0:
            offsetL = offsetLeftTop;
            offsetR = offsetRightTop;
            vrot=new Vector3(0,0,90);
            offsetL.y += PositionOffsetY;
            offsetR.y += PositionOffsetY;
            break;
         case 1:
            offsetL = offsetLeftBottom;
            offsetR = offsetRightBottom;
            vrot=new Vector3(0,0,90);
            offsetL.y -= PositionOffsetY;
            offsetR.y -= PositionOffsetY;
            break;
         case 3:
            offsetL = offsetRightTop;
            offsetR = offsetRightBottom;
            vrot=new Vector3(0,0,0);
            offsetL.x += PositionOffsetX;
            offsetR.x += PositionOffsetX;
            break;
         default:
            offsetL = offsetLeftBottom;
            offsetR = offsetLeftTop;
            vrot=new Vector3(0,0,0);
            offsetL.x -= PositionOffsetX;
            offsetR.x -= PositionOffsetX;
            break;
      }
      if(feedbackSlimeTrail1H!=null && feedbackSlimeTrail1H.particle!=null) {
         feedbackSlimeTrail1H.particle.localPosition = offsetL;
         feedbackSlimeTrail1H.particle.localRotation = vrot;
      }
      if(feedbackSlimeTrail2H!=null && feedbackSlimeTrail2H.particle!=null) {
         feedbackSlimeTrail2H.particle.localPosition = offsetR;
         feedbackSlimeTrail2H.particle.localRotation = vrot;
      }
   }

   /// <summary>
   /// Outside a level this removes the trail instead of creating one.
   /// </summary>
   private void checkHandlerCreated( ref FeedbackManager.LoopInstance handler, FeedbackLoop feedback, bool _bForceSimulateFrameZero=false )
   {
      if( m_owner.Level==null ) {
         checkHandlerDestroy(ref handler);
         return;
      }
      _createAndAttachTrail(ref handler, feedback, _bForceSimulateFrameZero);
   }

   /// <summary>
   /// Unattaches the trail before stopping it; Manager.feedback.stop takes the reference by ref.
   /// </summary>
   private void checkHandlerDestroy( ref FeedbackManager.LoopInstance handler )
   {
      if(handler!=null) {
         handler.Unattach();
         Manager.feedback.stop(ref handler);
      }
   }

   private void _createAndAttachTrail(ref FeedbackManager.LoopInstance handler, FeedbackLoop feedback, bool _bForceSimulateFrameZero=false)
   {
      // Creates a trail only when none exists, so repeated moves past slime keep a single
      // instance.
      if(handler==null) {
         handler = Manager.feedback.play(feedback, m_owner.getScreen(), m_owner.position, m_owner);
         handler.AttachTo(m_owner.VisualBase,new Vector3(0,0, -15.0f) );
         if(handler.particle!=null) {
            handler.particle.scale = Vector3.one;
            handler.particle.ForceRestart(_bForceSimulateFrameZero);
         }
      }
   }

}
