/// <summary>
/// Attribute tagging a field with an extra info kind; AudioNode puts it on its clip array.
/// </summary>
public class	AdditionnalInfo : System.Attribute
{
	public enum Type
	{
		AudioClipDetails,
	}

	public Type type;

	public AdditionnalInfo(AdditionnalInfo.Type type)
	{
		this.type = type;
	}
}
