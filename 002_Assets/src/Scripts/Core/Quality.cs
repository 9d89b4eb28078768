/*
 * Enums for antialiasing and texture quality, plus parallel arrays where the same index pairs a
 * setting value with its display name, such as texture value 2 with Low.
 */
using System;

public static class Quality {
	public enum Antialiasing {
		AAx0 = 0,
		AAx2 = 2,
		AAx4 = 4,
		AAx8 = 8
	}

	public enum TextureQuality {
		QuarterRes = 2,
		HalfRes = 1,
		FullRes = 0
	}

	public static readonly int[] TextureQualityValues = { 2, 1, 0 };
	public static readonly string[] TextureQualityNames = { "Low", "Medium", "High" };
	public static readonly int[] AntialiasingValues = { 0, 2, 4, 8 };
	public static readonly string[] AntialiasingNames = Enum.GetNames(typeof(Antialiasing));
}
