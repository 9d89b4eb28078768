/*
 * Runs a fuse for TNT blocks. Fire, a laser or a TNT blow lights it, setting m_timeBeforeExplode
 * to the two-second fuse. Update counts the fuse down and blinks the sprite between white and red,
 * faster as time runs out. Once the block is standing, it blows the eight neighbours and destroys
 * itself. Save and Load keep the fuse in the frame archive, so restoring a frame brings back both
 * the timer and the beep.
 */
using UnityEngine;

public class TNTMaterialBehavior : MaterialBehavior
{
   public TNTMaterialBehavior() : base() {}

   protected BtmBlockBase m_blockOwner;
   protected tk2dSprite m_sprite;

   private FeedbackManager.LoopInstance   bipFeedbackH;

   protected static float m_TimeBeforeExplode = 2;
   protected static float m_BeginSpeed = 5;
   protected static float m_EndSpeed = 20;
   protected static Color m_Color1 = Color.white;
   protected static Color m_Color2 = Color.red;

   /// <summary>
   /// -1 means unlit; any value above -0.5 counts as lit, and 0 means the fuse has burnt out and
   /// the charge is waiting for the block to stand.
   /// </summary>
   protected float m_timeBeforeExplode = -1.0f;
   private float t;
   protected Color m_blinkColor = Color.white;

   protected override void Init()
   {
      m_blockOwner = m_owner as BtmBlockBase;
      m_sprite = m_blockOwner.VisualBase.GetComponent<tk2dSprite>();
   }

   public override void OnEnterPool()
   {
   }

   public override void OnElementContact(ActorBase _sourceOrNil, eElement _element, int _dirx, int _diry)
   {
      _checkStartIgnition(_element);
   }

   public override void OnElementContactEnd(ActorBase _sourceOrNil, eElement _element)
   {
      // Contact ends are ignored while BtmRewind is undoing to the last keyframe, and unless the
      // source is wood.
      if(BtmRewind.instance.isUndoingUntilLastKeyframe) {
         return;
      }
      if(_sourceOrNil == null || _sourceOrNil.Material != eMaterial.Wood) {
         return;
      }
      _checkStartIgnition(_element);
   }

   public override bool IsPlayerCollectable()
   {
      // Only an unlit charge can be collected.
      return m_timeBeforeExplode< -0.5f;
   }

   protected void _checkStartIgnition(eElement _element)
   {
      // The -0.1 guard stops further contacts from resetting a fuse that is already lit.
      if(m_timeBeforeExplode< -0.1f && (_element==eElement.Fire || _element==eElement.TNTBlow || _element ==eElement.LaserBeam) )
      {
         m_timeBeforeExplode = m_TimeBeforeExplode;
         _checkBipFeedbackCreated();
      }
   }

   private void _checkBipFeedbackCreated()
   {
      if(m_blockOwner.State == BtmBlockBase.eBlockState.BS_Destroying) {
         return;
      }
      if(bipFeedbackH==null) {
         bipFeedbackH = Manager.feedback.play(FeedbackBank.block.tntBip, m_owner.getScreen(), m_owner.position, m_owner);
      }
   }

   private void _checkBipFeedbackDestroyed()
   {
      if(bipFeedbackH!=null) {
         Manager.feedback.stop(ref bipFeedbackH);
      }
   }

   public override void OnGppDestroy()
   {
      _checkBipFeedbackDestroyed();
   }

   public override void DestroyImmediate()
   {
      _checkBipFeedbackDestroyed();
   }

   public override void Update()
   {
      if(m_timeBeforeExplode > -0.5f) {
         // Without a level, the fuse is put out and the sprite goes back to white.
         if(m_owner.Level==null) {
            m_timeBeforeExplode = -1;
            _updateColor();
            return;
         }

         _updateColor();
         if(m_timeBeforeExplode>0) { m_timeBeforeExplode -= Time.deltaTime; }
         // At zero the charge waits until the block is standing; setting -1 before the blow stops
         // a second detonation on later frames.
         if(m_timeBeforeExplode <=0) {
            m_timeBeforeExplode = 0;
            if(m_blockOwner.Standing) {
               m_timeBeforeExplode=-1;
               _propagateBlow();
               m_blockOwner.GppDestroy();
               Manager.feedback.play(FeedbackBank.block.tntExplosion, m_owner.getScreen(),m_owner.position + new Vector3(0,0,-10), m_owner);
               _checkBipFeedbackDestroyed();
            }
         }
      }
   }

   private void _updateColor()
   {
      if(m_owner.Level!=null) {
         // t runs from 1 at ignition to 0 at the end, so the blink speed rises from 5 to 20. cu
         // starts at 1, fully red, and then oscillates with the elapsed time.
         t= m_timeBeforeExplode/m_TimeBeforeExplode;
         float speed = Mathf.Lerp(m_EndSpeed, m_BeginSpeed, t);
         float cu = 0.5f+0.5f*Mathf.Cos((m_TimeBeforeExplode-m_timeBeforeExplode)*speed);
         m_blinkColor = Color.Lerp(m_Color1, m_Color2, cu);
         m_sprite.color = m_blinkColor;
      } else {
         m_sprite.color = m_Color1;
      }
   }

   public override void Save(BtmBlockBase.FrameArchive frame)
   {
      frame.materialBehaviorHelper = m_timeBeforeExplode;
   }

   public override void Load(BtmBlockBase.FrameArchive frame)
   {
      // A negative restored timer stops the beep; otherwise the beep is started if it is missing.
      m_timeBeforeExplode = frame.materialBehaviorHelper;
      _updateColor();
      if(m_timeBeforeExplode <0.0f) {
         _checkBipFeedbackDestroyed();
      } else {
         _checkBipFeedbackCreated();
      }
   }

   protected void _propagateBlow()
   {
      int li = m_blockOwner.GlobalLiID;
      int co = m_blockOwner.GlobalCoID;
      int ir,ic;
      // Visits the eight cells around the charge and hits blocks on its own layer and on the
      // player layer; ic and ir are the neighbour's offset from the charge.
      for(ir=-1; ir<=1; ++ir) {
         for(ic=-1; ic<=1; ++ic) {
            if(ir!=0 || ic!=0) {
               BtmBlockBase actor = m_owner.Level.GetActorAt(m_owner.LayerID , li+ir, co+ic) as BtmBlockBase;
               if(actor!=null) {
                  actor.OnElementContact(m_owner, eElement.TNTBlow, ic,ir);
               }
               ActorBase player = m_owner.Level.GetActorAt(BtmLayer.eBtmLayerType.BLT_Player , li+ir, co+ic);
               if(player!=null) {
                  player.OnElementContact(m_owner, eElement.TNTBlow, ic,ir);
               }
            }
         }
      }
   }
}
