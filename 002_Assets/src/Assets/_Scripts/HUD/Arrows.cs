/*
 * Shows up to four direction arrows around an owner actor from two bit masks: arrows whose bit is
 * in the first mask turn white, those in the second turn grey, and every arrow in neither mask is
 * hidden. Each arrow that is shown is moved in z against the neighbouring actor in its direction,
 * once an owner has been set through Owner.
 */
using UnityEngine;

public class Arrows : MonoBehaviour {
	
	protected tk2dSprite[]	arrows = new tk2dSprite[4];
	protected Color Off = Color.grey;
	protected Color On	= Color.white;
	
	public tk2dSprite N;
	public tk2dSprite S;
	public tk2dSprite E;
	public tk2dSprite W;
	
	protected ActorBase m_owner;
	
	void Awake()
	{
		// Bit i of a mask selects arrows[i]: bit 0 is N, bit 1 is S, bit 2 is W and bit 3 is E, so
		// mask 5 selects N and W.
		arrows[0] = N;
		arrows[1] = S;
		arrows[3] = E;
		arrows[2] = W;
		
		Enable(false);

	}
	public void Show(int _activeMask, int _unactiveMask)
	{
		_activate(_activeMask);
		// Grey is applied after white, so an arrow whose bit is in both masks ends up grey.
		_unactivate(_unactiveMask);
		
		
		_hide(~(_activeMask | _unactiveMask));
		
		
	}
	
	protected void _activate(int _mask)
	{
		for (int i = 0; i < arrows.Length; ++i)
		{
			if ((_mask & (1 << i)) > 0)
			{
				_visibleAndColor(i, arrows[i], On);
			}
		}
	}

	protected void _unactivate(int _mask)
	{
		for (int i = 0; i < arrows.Length; ++i)
		{
			if ((_mask & (1 << i)) > 0)
			{
				_visibleAndColor(i, arrows[i], Off);
			}
		}
	}
	
	protected void _visibleAndColor(int _dir, tk2dSprite _arrow, Color _color)
	{
		// compute real depthmax of owner
		if (m_owner != null)
		{
			ActorBase neighbourgActor = m_owner.Level.GetActorAt(m_owner.LayerID, 
			                                                     m_owner.GlobalLiID + ActorBase.Neighbour[_dir, 1],
			                                                     m_owner.GlobalCoID + ActorBase.Neighbour[_dir, 0]);
			if (neighbourgActor != null)
			{
				Vector3 arrowPos = _arrow.transform.position;
				// The arrow is placed 0.01 below the neighbour's z; with no owner or no neighbour,
				// the arrow keeps its current z.
				arrowPos.z = neighbourgActor.VisualBase.transform.position.z - 0.01f;
				
				_arrow.transform.position = arrowPos;
			}
		}
		
		
		_arrow.Visible = true;
		_arrow.color	= _color;
	}
	
	protected void _hide(int _mask)
	{
		for (int i = 0; i < arrows.Length; ++i)
		{
			if ((_mask & (1 << i)) > 0)
			{
				arrows[i].Visible = false;
			}
		}
	}
	
	public void Enable(bool enable)
	{
		gameObject.SetActive(enable);
	}

	internal void Owner(ActorBase _owner) {
		m_owner = _owner;
	}
}
