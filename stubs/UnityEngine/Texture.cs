// Stand-in for Unity's UnityEngine.Texture: an image's size.
namespace UnityEngine
{
	public class Texture : Object
	{
		protected int m_width;
		protected int m_height;

		public virtual int width { get { return m_width; } set { m_width = value; } }
		public virtual int height { get { return m_height; } set { m_height = value; } }
	}
}
