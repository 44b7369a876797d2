using System.IO;
using ICSharpCode.SharpZipLib.Checksum;

namespace Drasania
{
	/// <summary>
	/// The CRC-32 of a stream's remaining bytes, as the zip entries carry it.
	/// </summary>
	public static class CRC32
	{
		public static int Compute(Stream stream)
		{
			var crc = new Crc32();
			var buffer = new byte[64 * 1024];
			int read;
			while ((read = stream.Read(buffer, 0, buffer.Length)) > 0) {
				crc.Update(new System.ArraySegment<byte>(buffer, 0, read));
			}
			return (int)crc.Value;
		}
	}
}
