/*
 * Base class for per-material behaviours attached to an actor. Init binds the owner and material,
 * then runs the subclass setup. PropagateContactMessage passes this behaviour's element on to a
 * touching actor. The other virtual hooks do nothing by default, so a subclass overrides only what
 * it reacts to.
 */
using UnityEngine;

public abstract class MaterialBehavior
{
	protected eMaterial m_materialID;

	protected ActorBase m_owner;

   private eElement m_element;

   public eElement ElementActive { get{ return Element ; } }
   protected eElement Element { get{ return m_element ; } set { m_element=value ; } }

	public eMaterial MaterialID { get{ return m_materialID ; } }

	/// <summary>
	/// The fields are set before the abstract Init runs, so subclass setup can read m_owner and
	/// m_materialID; pooled instances are rebound the same way each time they are reused.
	/// </summary>
	public void Init(ActorBase _owner, eMaterial _materialID)
	{
		m_owner = _owner;
		m_materialID = _materialID;
		Init();
	}

   protected abstract void Init();


   /// <summary>
   /// Does nothing while Element is None. The direction passed is the actor's cell minus the
   /// owner's cell, so an actor one column to the right gets dirx 1 and diry 0, and one row further
   /// on gets dirx 0 and diry 1.
   /// </summary>
   public void PropagateContactMessage(ActorBase _actor, bool _bEndContact)
   {
      if(Element!= eElement.None) {
         if(!_canPropagateElement(_actor)) {
            return;
         }
         if(_bEndContact) {
            _actor.OnElementContactEnd(m_owner, Element);
         } else {
            _actor.OnElementContact(m_owner, Element
                  , _actor.GlobalCoID-m_owner.GlobalCoID
                  , _actor.GlobalLiID-m_owner.GlobalLiID );
         }
      }
   }

   protected virtual bool _canPropagateElement(ActorBase _actor)
   {
      return true;
   }

   public virtual void OnContact(ActorBase _actor) {}
   public virtual void OnElementContact(ActorBase _sourceOrNil, eElement _element, int _dirx, int _diry) {}
   public virtual void OnElementContactContinue(ActorBase _sourceOrNil, eElement _element, int _dirx, int _diry) {}
   /// <summary>
   /// Treats the reaction as an element contact with a zero direction.
   /// </summary>
   public void OnContactReaction(ActorBase _sourceOrNil, eElement _element) { OnElementContact(_sourceOrNil, _element, 0,0); }
   public virtual void OnElementContactEnd(ActorBase _sourceOrNil, eElement _element) {}

	public virtual void Update() {}

   public virtual void OnEnterPool()
   {
   }

   public virtual void OnMoveAcrossGridCell(){}

   public virtual void HandleMoveContinue(ActorBase _actor) {}

   public virtual void CheckMaterialMove() {}

   public virtual void OnStateChange(BtmBlockBase.eBlockState _previousState, BtmBlockBase.eBlockState _nextState) {}

	public virtual void OnGridAlignMove(int _dirx, int _diry)
	{}

   public virtual bool RetainCanonProjectile() { return true; }

   public virtual void Save(BtmBlockBase.FrameArchive frame)
   {
   }

   public virtual void Load(BtmBlockBase.FrameArchive frame)
   {
   }

   public virtual bool IsPlayerCollectable() { return true; }

   public virtual void DestroyImmediate() {}

   public virtual void OnGppDestroy() {}

}
