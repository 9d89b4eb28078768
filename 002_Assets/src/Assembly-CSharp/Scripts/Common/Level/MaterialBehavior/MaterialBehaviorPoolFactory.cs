/*
 * Hands out MaterialBehavior instances per eMaterial and recycles released ones in one stack per
 * material. CreateMaterialBehavior first asks getType whether the material has a behaviour. It
 * then reuses a pooled instance when one is waiting, otherwise builds one with _createObject, and
 * binds it to the actor. ReleaseMaterialBehavior pushes an instance back under its MaterialID and
 * clears the caller's reference. getType and _createObject must stay in step case by case, since
 * CreateMaterialBehavior calls Init on whatever _createObject returns once getType gave a non-null
 * type.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class MaterialBehaviorPoolFactory
{

   protected Transform m_poolTR;
   /// <summary>
   /// Keyed by material ID rather than by class, so Iron and Mirror, which share
   /// MetalMaterialBehavior, keep separate stacks and never reuse each other's instances.
   /// </summary>
   protected Dictionary<eMaterial, Stack<MaterialBehavior>> m_pool = new Dictionary<eMaterial, Stack<MaterialBehavior>>(10);

   /// <summary>
   /// Creates the pool GameObject at the origin on first access; a destroyed Unity object also
   /// compares equal to null here, so it is recreated in that case too.
   /// </summary>
   public Transform PoolTR
   {
      get
      {
         if (m_poolTR == null) {
            m_poolTR = new GameObject("pool").transform;
            m_poolTR.position = Vector3.zero;
         }
         return m_poolTR;
      }
   }

   public MaterialBehavior CreateMaterialBehavior(ActorBase _actor, eMaterial _material)
   {
      // Materials without a behaviour, such as Stone or Ground, yield null and nothing is pooled
      // or built; values outside the switch throw ArgumentOutOfRangeException.
      if (getType(_material) == null) {
         return null;
      }

      MaterialBehavior newBehavior;
      Stack<MaterialBehavior>   poolOfType;
      if (m_pool.TryGetValue(_material, out poolOfType)) {
         // A stack exists only after the first release of this material, so until then every call
         // constructs a new instance.
         newBehavior = (poolOfType.Count>0) ? poolOfType.Pop() : _createObject(_material);
      }
      else {
         newBehavior = _createObject(_material);
      }

      // Init runs on both fresh and recycled instances, rebinding the owner and material.
      newBehavior.Init(_actor, _material);
      return newBehavior;
   }

   /// <summary>
   /// Takes the reference by ref and sets it to null, so the caller's variable no longer points at
   /// the pooled instance. The first release of a material creates its stack with room for 20.
   /// </summary>
   public void ReleaseMaterialBehavior(ref MaterialBehavior _behavior)
   {
      Stack<MaterialBehavior> pool;
      if (m_pool.TryGetValue(_behavior.MaterialID, out pool)) {
         pool.Push(_behavior);
      }
      else {
         pool = new Stack<MaterialBehavior>(20);
         pool.Push(_behavior);
         m_pool.Add(_behavior.MaterialID, pool);
      }
      // OnEnterPool runs after the push, which lets subclasses stop their effects, as the ice
      // behaviour does with its trails.
      _behavior.OnEnterPool();
      _behavior = null;
   }

   /// <summary>
   /// Only reports whether a behaviour exists for the material; CreateMaterialBehavior uses it as
   /// the gate before touching the pool.
   /// </summary>
   protected Type getType(eMaterial _material)
   {
      switch(_material) {
         case eMaterial.None: return null;
         case eMaterial.Neutral: return null;
         case eMaterial.Wood: return typeof(WoodMaterialBehavior);
         case eMaterial.Cloud: return typeof(CloudMaterialBehavior);
         case eMaterial.Iron: return typeof(MetalMaterialBehavior);
         case eMaterial.Slime: return typeof(SlimeMaterialBehavior);
         case eMaterial.Sand: return typeof(SandMaterialBehavior);
         case eMaterial.Ice: return typeof(IceMaterialBehavior);
         case eMaterial.Ground: return null;
         case eMaterial.Mirror: return typeof(MetalMaterialBehavior);
         case eMaterial.Glass: return null;
         case eMaterial.Stone: return null;
         case eMaterial.Obsidian: return null;
         case eMaterial.Canon: return typeof(CanonMaterialBehavior);
         case eMaterial.Pipe: return typeof(PipeMaterialBehavior);
         case eMaterial.Void: return typeof(VoidMaterialBehavior);
         case eMaterial.HandBreakable: return null;
         case eMaterial.TNT: return typeof(TNTMaterialBehavior);
         case eMaterial.VoidMecanic: return null;
         case eMaterial.VoidWater: return typeof(VoidMaterialBehavior);
         case eMaterial.VoidSlime: return typeof(VoidMaterialBehavior);
         case eMaterial.VoidGlitch: return typeof(VoidGlitchMaterialBehavior);
         case eMaterial.Fence: return null;
         case eMaterial.SlimeFire: return typeof(SlimeMaterialBehavior);
         case eMaterial.SlimeElec: return typeof(SlimeMaterialBehavior);
         case eMaterial.Memory: return null;
         case eMaterial.BigMama: return null;
         case eMaterial.Key: return null;
         case eMaterial.Collector: return null;
         case eMaterial.Ghost: return null;
         case eMaterial.Psychobot: return null;
         default:
            throw new ArgumentOutOfRangeException("_material");
      }
   }

   /// <summary>
   /// Several materials map to one class: Void, VoidWater and VoidSlime build VoidMaterialBehavior,
   /// and Slime, SlimeFire and SlimeElec build SlimeMaterialBehavior.
   /// </summary>
   protected MaterialBehavior _createObject(eMaterial _material)
   {
      switch(_material) {
         case eMaterial.None:   return null;
         case eMaterial.Neutral: return null;
         case eMaterial.Wood: return new WoodMaterialBehavior();
         case eMaterial.Cloud: return new CloudMaterialBehavior();
         case eMaterial.Iron: return new MetalMaterialBehavior();
         case eMaterial.Slime: return new SlimeMaterialBehavior();
         case eMaterial.Sand: return new SandMaterialBehavior();
         case eMaterial.Ice: return new IceMaterialBehavior();
         case eMaterial.Ground: return null;
         case eMaterial.Mirror: return new MetalMaterialBehavior();
         case eMaterial.Glass: return null;
         case eMaterial.Stone: return null;
         case eMaterial.Obsidian: return null;
         case eMaterial.Canon: return new CanonMaterialBehavior();
         case eMaterial.Pipe: return new PipeMaterialBehavior();
         case eMaterial.Void: return new VoidMaterialBehavior();
         case eMaterial.HandBreakable: return null;
         case eMaterial.TNT: return new TNTMaterialBehavior();
         case eMaterial.VoidMecanic: return null;
         case eMaterial.VoidWater: return new VoidMaterialBehavior();
         case eMaterial.VoidSlime: return new VoidMaterialBehavior();
         case eMaterial.VoidGlitch: return new VoidGlitchMaterialBehavior();
         case eMaterial.Fence: return null;
         case eMaterial.SlimeFire: return new SlimeMaterialBehavior();
         case eMaterial.SlimeElec: return new SlimeMaterialBehavior();
         case eMaterial.Memory: return null;
         case eMaterial.BigMama: return null;
         case eMaterial.Key: return null;
         case eMaterial.Collector: return null;
         case eMaterial.Ghost: return null;
         case eMaterial.Psychobot: return null;
         default:
            throw new ArgumentOutOfRangeException("_material");
      }
   }

}
