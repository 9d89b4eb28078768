// Stand-in for Unity's UnityEngine.Texture: an image's size.
namespace UnityEngine
{
	public class Texture : Object
	{
		protected int m_width;
		protected int m_height;

		public int width { get { return m_width; } }
		public int height { get { return m_height; } }
	}
}
