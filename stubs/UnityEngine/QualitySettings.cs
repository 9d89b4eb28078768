// Stand-in for Unity's UnityEngine.QualitySettings: the chosen quality values kept.
namespace UnityEngine
{
	public static class QualitySettings
	{
		static int s_level;

		public static AnisotropicFiltering anisotropicFiltering;
		public static int antiAliasing;
		public static int masterTextureLimit;
		public static int vSyncCount;

		public static void SetQualityLevel(int index) { s_level = index; }
	}
}
