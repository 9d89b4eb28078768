// Stand-in for Boomlagoon's Boomlagoon.Json.JsonValueType: the kind of a JSON value.
namespace Boomlagoon.Json
{
	public enum JsonValueType
	{
		String,
		Number,
		Object,
		Array,
		Boolean,
		Null,
	}
}
