namespace UnityEngine
{
	public static class MaterialExtensions
	{
		// the texture that holds the alpha of the main texture
		public static Texture mainAlphaTexture( this Material _this )
		{
			return _this.GetTexture( "_AlphaTex" );
		}

		public static void mainAlphaTexture( this Material _this, Texture _value )
		{
			_this.SetTexture( "_AlphaTex", _value );
		}
	}
}
