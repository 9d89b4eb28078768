/*
 * Collects bytes written one at a time in memory; GetAllBytes returns a copy and leaves the
 * position at the end, so later writes append.
 */
using System.IO;

namespace Jpeg
{
	public class ByteArray
	{
		private MemoryStream	stream;
		private BinaryWriter	writer;
		
		public ByteArray()
		{
			stream = new MemoryStream();
			writer = new BinaryWriter( stream );
		}

		public void writeByte( byte value )
		{
			writer.Write( value );
		}

		public byte[] GetAllBytes()
		{
			byte[] allBytes = new byte[ stream.Length ];
			stream.Position	= 0;
			stream.Read( allBytes, 0, allBytes.Length );

			return allBytes;
		}
	}
}
