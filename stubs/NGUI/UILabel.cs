// Stand-in for NGUI's UILabel: a widget that keeps its text.
public class UILabel : UIWidget
{
	string m_text = "";

	public string text { get { return m_text; } set { m_text = value ?? ""; } }
}
