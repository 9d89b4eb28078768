// Stand-in for Unity's UnityEngine.Texture2D: an image whose pixels are kept in memory.
namespace UnityEngine
{
	public class Texture2D : Texture
	{
		/// <summary>
		/// Pixels keep full float precision whatever the format, so an RGBA32 texture gives back
		/// exactly what was set, whereas Unity stores 8 bits per channel and rounds.
		/// </summary>
		Color[] m_pixels;
		readonly TextureFormat m_format;
		readonly bool m_mipmap;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			m_width = width;
			m_height = height;
			m_format = format;
			m_mipmap = mipmap;
			m_pixels = new Color[width * height];
		}

		public TextureFormat format { get { return m_format; } }
		public int mipmapCount { get { return m_mipmap ? 1 + (int)System.Math.Floor(System.Math.Log(System.Math.Max(1, System.Math.Max(m_width, m_height)), 2)) : 1; } }

		Color GetPixel(int x, int y)
		{
			x = Mathf.Clamp(x, 0, m_width - 1);
			y = Mathf.Clamp(y, 0, m_height - 1);
			return m_pixels[y * m_width + x];
		}

		void SetPixel(int x, int y, Color color)
		{
			if (x >= 0 && x < m_width && y >= 0 && y < m_height)
				m_pixels[y * m_width + x] = color;
		}

		// u, v in 0..1, pixel centres at half pixels, clamped at the edges
		public Color GetPixelBilinear(float u, float v)
		{
			if (m_width == 0 || m_height == 0)
				return new Color(0f, 0f, 0f, 0f);
			float fx = u * m_width - 0.5f, fy = v * m_height - 0.5f;
			int x0 = Mathf.FloorToInt(fx), y0 = Mathf.FloorToInt(fy);
			float tx = fx - x0, ty = fy - y0;
			Color a = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), tx);
			Color b = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), tx);
			return Color.Lerp(a, b, ty);
		}

		public Color[] GetPixels() { return GetPixels(0); }
		/// <summary>
		/// The mip level is ignored and the full-size pixels come back, whereas Unity returns the
		/// smaller array of that level.
		/// </summary>
		public Color[] GetPixels(int miplevel) { return (Color[])m_pixels.Clone(); }

		public void SetPixels(Color[] colors) { SetPixels(colors, 0); }
		public void SetPixels(Color[] colors, int miplevel)
		{
			System.Array.Copy(colors, m_pixels, System.Math.Min(colors.Length, m_pixels.Length));
		}

		// nothing to upload
		public void Apply()
		{
		}

		// there is no screen to read from: the pixels read are the clear colour
		public void ReadPixels(Rect source, int destX, int destY)
		{
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++)
					SetPixel(destX + x, destY + y, Color.black);
		}
	}
}
