// Stand-in for Unity's UnityEngine.TextAsset: a text file's content and name.
namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly string m_text;

		public TextAsset(string text)
		{
			m_text = text ?? "";
		}

		public string text { get { return m_text; } }
		public byte[] bytes { get { return System.Text.Encoding.UTF8.GetBytes(m_text); } }
		public override string ToString() { return m_text; }
	}
}
