using UnityEngine;

// On the slime's animated model: holds its animation player and gives the model the texture of the slime's element.
public class SlimeTextureChanger : MonoBehaviour
{
	public SlimeAnimationPlayer AnimationPlayer;
	public Renderer[] Renderers;
	public Texture NeutralTexture;
	public Texture FireTexture;
	public Texture ElectricTexture;

	public void ToElement(eElement _element)
	{
		Texture texture;
		switch (_element)
		{
			case eElement.Fire:
				texture = FireTexture;
				break;
			case eElement.HighVoltageBeam:
				texture = ElectricTexture;
				break;
			default:
				texture = NeutralTexture;
				break;
		}

		for (int i = 0; i < Renderers.Length; i++)
		{
			if (Renderers[i] != null)
			{
				Renderers[i].material.mainTexture = texture;
			}
		}
	}
}
