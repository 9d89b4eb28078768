using UnityEngine;

public abstract class BaseButtonManager : BaseMonoBehaviour
{
	public float cooldown = 0.5F;

	public float targetAlpha
	{
		get;
		protected set;
	}
}
