// Filter of an actor search on a layer: true keeps the actor.
public delegate bool FilterActorSearch(ActorBase _actor);
