// An actor that pulls other actors to an anchor and collects them.
public interface IAttractor
{
	float GetAnchorX(ActorBase _requester);
	float GetAnchorY(ActorBase _requester);
	void SetAttractionSource(float _x, float _y);
	float GetAttractionSourceX();
	float GetAttractionSourceY();
	void Collect(ActorBase _actor, int _dirx, int _diry);
}
