/// <summary>
/// Attribute carrying tooltip text for a field, as placed on AudioNode settings.
/// </summary>
public class ToolTipAttribute : System.Attribute
{
	public ToolTipAttribute(string _tooltip)
	{
		Tooltip = _tooltip;
	}

	public string Tooltip { get; set; }
}
