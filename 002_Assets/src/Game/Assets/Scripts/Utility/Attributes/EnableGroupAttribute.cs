/// <summary>
/// Attribute marking inspector field groups: start is true on a group's first field and false on
/// its last. The type is Generic unless given, and Attenuation marks AudioNode's attenuation group.
/// </summary>
public class	EnableGroupAttribute : System.Attribute
{
	public enum Type
	{
		Generic,
		Attenuation	// Could do one for PitchShift	
	}

	public Type type;
	public bool	start = true;

	public EnableGroupAttribute(bool start)
	{
		this.start = start;
		this.type = EnableGroupAttribute.Type.Generic;
	}

	public EnableGroupAttribute(bool start, EnableGroupAttribute.Type type)
	{
		this.start = start;
		this.type = type;
	}
}
