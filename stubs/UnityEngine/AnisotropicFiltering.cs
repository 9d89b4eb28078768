// Stand-in for Unity's UnityEngine.AnisotropicFiltering.
namespace UnityEngine
{
	public enum AnisotropicFiltering
	{
		Disable = 0,
		Enable = 1,
		ForceEnable = 2
	}
}
