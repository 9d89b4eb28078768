/*
 * Holds one block move: grid direction, timing values, start and end positions, and the block.
 */
using UnityEngine;

public class MoveInfo
{
	public int dirx = 0;
	public int diry = 0;
	public float time;
	public float timeLeft;
	public float timeElapsed;	
	public Vector2 from = Vector2.zero;
	public Vector2 to = Vector2.zero;
	public BtmBlockBase block;
	public bool scaleMove;


	public MoveInfo()
	{

	}


}
