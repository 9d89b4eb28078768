// Stand-in for the Jpeg.JpegEncoder of the screenshot: encodes a texture's pixels to a JPEG file's bytes with the StbImageWriteSharp package.
using System.IO;
using StbImageWriteSharp;
using UnityEngine;

namespace Jpeg
{
	public class JpegEncoder
	{
		private readonly Texture2D m_texture;
		private readonly int m_quality;
		private byte[] m_bytes;

		// _quality from 0 to 1.
		public JpegEncoder(Texture2D _texture, float _quality)
		{
			m_texture = _texture;
			m_quality = Mathf.Clamp(Mathf.RoundToInt(_quality * 100.0f), 1, 100);
		}

		public void encode()
		{
			int width = m_texture.width;
			int height = m_texture.height;
			Color[] pixels = m_texture.GetPixels(0);

			// the texture's rows go bottom up, the image's top down
			var rgb = new byte[width * height * 3];
			for (int y = 0; y < height; ++y)
			{
				int row = (height - 1 - y) * width;
				for (int x = 0; x < width; ++x)
				{
					Color c = pixels[row + x];
					int i = (y * width + x) * 3;
					rgb[i] = toByte(c.r);
					rgb[i + 1] = toByte(c.g);
					rgb[i + 2] = toByte(c.b);
				}
			}

			using (var stream = new MemoryStream())
			{
				new ImageWriter().WriteJpg(rgb, width, height, ColorComponents.RedGreenBlue, stream, m_quality);
				m_bytes = stream.ToArray();
			}
		}

		public byte[] GetBytes()
		{
			return m_bytes;
		}

		private static byte toByte(float _channel)
		{
			return (byte)Mathf.Clamp(Mathf.RoundToInt(_channel * 255.0f), 0, 255);
		}
	}
}
