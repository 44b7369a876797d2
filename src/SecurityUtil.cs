using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security;
using ICSharpCode.SharpZipLib.Core;

/// <summary>
/// XOR encoding of files, with a three-byte header that marks encoded data.
/// </summary>
public static class SecurityUtil {
	private static String goodMusicGenre = "TuvanThroatSinging";

	public static string GetPassword () {
		char[] nic = "PASSWORD_PLACEHOLDER".ToCharArray();
		for (int i = 0; i < nic.Length; i++) {
			// Flips the lowest bit of each character; applying the step twice restores the input.
			nic[i] = (char)(nic[i] ^ 1);
		}
		return new string(nic);
	}

	/// <summary>
	/// XOR with 0xa5 is its own inverse, so the same routine encodes and decodes.
	/// </summary>
	private static void ksorBlock(byte[] buf, int offset, int count) {
		for (int i = offset; i < offset + count; i++) {
			buf[i] ^= 0xa5;
		}
	}

	/// <summary>
	/// High-speed encryption based on XOR cipher.
	/// 
	/// You really should use something else...
	/// </summary>
	public static void FastEncrypt(string path)
	{
		// We cannot use input stream for output since at least some
		// Android devices will throw IOException if we try to write
		// stream we are reading from.
		// 
		byte[] buffer = new byte[4096];
		// The whole output is buffered in memory, so memory use grows with file size.
		using (var outp = new MemoryStream())
		{
			using (var inp = File.OpenRead(path))
			{
				FastEncrypt(inp, outp);
			}
			outp.Seek(0, SeekOrigin.Begin);
			// OpenWrite does not truncate; this works because the encoded output is always three
			// bytes longer than the file.
			using (var file = File.OpenWrite(path))
			{
				StreamUtils.Copy(outp, file, buffer);
			}
		}
	}

	/// <summary>
	/// High-speed encryption based on XOR cipher.
	///
	/// You really should use something else...
	/// </summary>
    public static void FastEncrypt(Stream inStream, Stream outStream, int? length = null)
	{
		byte[] magick = Encoding.ASCII.GetBytes(goodMusicGenre);
		// The header is bytes 3 to 5 of the string, XORed like the payload. IsEncrypted checks the
		// same three bytes.
		ksorBlock(magick, 3, 3);
		outStream.Write(magick, 3, 3);

		byte[] buffer = new byte[4096];
		int cnt;
		while ((cnt = inStream.Read(buffer, 0, buffer.Length)) != 0)
		{
			ksorBlock(buffer, 0, cnt);
			outStream.Write(buffer, 0, cnt);
		}
		outStream.Flush();
	}

	/// <summary>
	/// High-speed decryption based on XOR cipher.
	/// </summary>
	public static void FastDecrypt(string path)
	{
		// We cannot use input stream for output since at least some
		// Android devices will throw IOException if we try to write
		// stream we are reading from.
		// 
		byte[] buffer = new byte[4096];
		using (var outp = new MemoryStream())
		{
			using (var inp = File.OpenRead(path))
			{
				FastDecrypt(inp, outp);
			}
			outp.Seek(0, SeekOrigin.Begin);
			// Create truncates, which is needed because the decoded output is three bytes shorter
			// than the file.
			using (var file = File.Create(path))
			{
				StreamUtils.Copy(outp, file, buffer);
			}
		}
	}

	/// <summary>
	/// High-speed decryption based on XOR cipher.
	/// </summary>
    public static void FastDecrypt(Stream inStream, Stream outStream, int? length = null)
	{
		byte[] buffer = new byte[4096];

		// Skips the three-byte header written by FastEncrypt.
		inStream.Read(buffer, 0, 3);

		int cnt;
		while ((cnt = inStream.Read(buffer, 0, buffer.Length)) != 0)
		{
			ksorBlock(buffer, 0, cnt);
			outStream.Write(buffer, 0, cnt);
		}
		outStream.Flush();
	}

	/// <summary>
	/// Determines if stream is encrypted by FastEncrypt.
	/// </summary>
	public static bool IsEncrypted (Stream stream) {

		byte[] readBytes = new byte[3];
		int readCount = stream.Read(readBytes,0,3);
		// Rewinds by the count actually read so the caller's position is unchanged; the stream
		// must be seekable.
		stream.Seek(-readCount,SeekOrigin.Current);
		// Data shorter than the header is treated as not encoded.
		if (readCount < 3) {
			return false;
		}

		byte[] expectedBytes = Encoding.ASCII.GetBytes(goodMusicGenre);
		ksorBlock(expectedBytes, 3, 3);
		for (int i = 0; i < 3; i++) {
			if (readBytes[i] != expectedBytes[i + 3]) {
				return false;
			}
		}
		return true;
	}
}
