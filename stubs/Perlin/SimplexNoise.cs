// Stand-in for the Perlin.SimplexNoise helper: 2D simplex noise in [-1, 1], the same for the same point on every run.
using System;

namespace Perlin
{
	public static class SimplexNoise
	{
		private static readonly byte[] s_perm = makePermutation();

		private static readonly int[] s_gradX = { 1, -1, 1, -1, 1, -1, 0, 0 };
		private static readonly int[] s_gradY = { 1, 1, -1, -1, 0, 0, 1, -1 };

		// Skew and unskew factors between the square grid and the triangle grid.
		private static readonly float F2 = 0.5f * ((float)Math.Sqrt(3.0) - 1.0f);
		private static readonly float G2 = (3.0f - (float)Math.Sqrt(3.0)) / 6.0f;

		public static float Generate(float x, float y)
		{
			// the triangle cell that holds the point
			float s = (x + y) * F2;
			int i = (int)Math.Floor(x + s);
			int j = (int)Math.Floor(y + s);
			float t = (i + j) * G2;
			float x0 = x - (i - t);
			float y0 = y - (j - t);

			// the middle corner: lower or upper triangle
			int i1 = x0 > y0 ? 1 : 0;
			int j1 = 1 - i1;

			float x1 = x0 - i1 + G2;
			float y1 = y0 - j1 + G2;
			float x2 = x0 - 1.0f + 2.0f * G2;
			float y2 = y0 - 1.0f + 2.0f * G2;

			float n = corner(i, j, x0, y0) + corner(i + i1, j + j1, x1, y1) + corner(i + 1, j + 1, x2, y2);
			return Math.Max(-1.0f, Math.Min(1.0f, 70.0f * n));
		}

		// The part of one corner: its gradient dotted with the offset, faded with distance.
		private static float corner(int _i, int _j, float _x, float _y)
		{
			float f = 0.5f - _x * _x - _y * _y;
			if (f <= 0.0f)
			{
				return 0.0f;
			}
			int g = s_perm[(s_perm[_i & 255] + _j) & 255] & 7;
			f *= f;
			return f * f * (s_gradX[g] * _x + s_gradY[g] * _y);
		}

		// A fixed shuffle of 0..255 (a small linear congruential sequence) so the noise repeats exactly.
		private static byte[] makePermutation()
		{
			var perm = new byte[256];
			for (int k = 0; k < 256; ++k)
			{
				perm[k] = (byte)k;
			}
			uint seed = 12345;
			for (int k = 255; k > 0; --k)
			{
				seed = seed * 1664525u + 1013904223u;
				int r = (int)((seed >> 8) % (uint)(k + 1));
				byte tmp = perm[k];
				perm[k] = perm[r];
				perm[r] = tmp;
			}
			return perm;
		}
	}
}
