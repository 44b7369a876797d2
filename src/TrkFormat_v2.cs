/*
 * Reads a binary track file laid out as a zero word, a magic number and a version of 2, then a
 * size-prefixed header holding the lap count, then a data length followed by that many heights and
 * that many feature values. IsValidInternal checks the first three words and picks the byte order
 * of the reader. LoadHeader reuses that check, which leaves the stream at the header size, and
 * Load reads the arrays that follow it.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;

public class TrkFormat_v2 : TrackFormat
{
	private static readonly int expectedVersion = 2;
	private static readonly int expectedMagic   = 0x00C0FFEE;


	private struct FileHeader
	{
		public int laps;
	}

	/// <summary>
	/// Checks the stream without consuming it by seeking back to where it started.
	/// </summary>
	public static bool IsValid(Stream stream)
	{
		long pos = stream.Position;
		bool isLittleEndian;
		bool result = IsValidInternal(stream, out isLittleEndian);
		stream.Seek(pos, SeekOrigin.Begin);
		return result;
	}

	private static bool IsValidInternal(Stream inputStream, out bool isLittleEndian)
	{
		isLittleEndian = false;

		try {
			var reader = new BinaryReader(inputStream);
			
			// Try to detect big-endian and reverse if possible
			Int32 first = reader.ReadInt32();
			// Zero reads the same in either byte order, so it is tested before the order is known.
			if (first != 0) {
				return false;
			}

			Int32 magic = reader.ReadInt32();
			if (magic != expectedMagic) {
				// On a magic mismatch it rewinds to the start of the stream, not to the saved
				// position, and rereads both words with the other reader.
				reader = new LittleEndianBinaryReader(inputStream);
				inputStream.Seek(0, SeekOrigin.Begin);

				first = reader.ReadInt32();
				magic = reader.ReadInt32();
				isLittleEndian = true;

				if (magic != expectedMagic) {
					Debug.LogError("magic bork");
					return false;
				}
			}
			
			Int32 version = reader.ReadInt32();
			if (version != expectedVersion) {
				Debug.LogError("version bork");
				return false;
			}
		} catch (Exception exception) {
			Debug.LogException(exception);
			return false;
		}
		
		return true;
	}

	public static TrkTrackData LoadHeader(Stream inputStream, out BinaryReader reader, out int dataLength)
	{
		TrkTrackData trackData = new TrkTrackData();
		
		bool isLittleEndian;
		if (!IsValidInternal(inputStream, out isLittleEndian)) {
			throw new Exception(string.Format("Not a valid .trk format"));
		}

		reader = isLittleEndian ? new LittleEndianBinaryReader(inputStream) : new BinaryReader(inputStream);

		int headerSize = reader.ReadInt32();

		// FileHeader holds one int, so the expected size is 4; a header of any other size is
		// skipped and laps keeps its default.
		if (headerSize != Marshal.SizeOf(typeof(FileHeader))) {
			inputStream.Seek(headerSize, SeekOrigin.Current);
			Debug.LogError("TrkFormat_v2: Header size doesn't match, new format or invalid file");
		} else {
			var headerData = reader.ReadBytes(headerSize);
			trackData.laps = BitConverter.ToInt32(headerData, 0);
		}

		dataLength = reader.ReadInt32();

		return trackData;
	}

	public override TrackData Load(Stream inputStream)
	{
		BinaryReader reader;
		int dataLength;
		TrkTrackData trackData = LoadHeader(inputStream, out reader, out dataLength);
		
		// Heights and features are stored as two back-to-back blocks of dataLength ints each.
		if (dataLength > 0) {
			trackData.heights  = new int[dataLength];
			trackData.features = new int[dataLength];
			
			// Read heightmap
			for (int i = 0; i < dataLength; i++) {
				trackData.heights[i] = reader.ReadInt32();
			}
			
			// Read features
			for (int i = 0; i < dataLength; i++) {
				trackData.features[i] = reader.ReadInt32();
			}
		} else {
			throw new Exception(string.Format("Track has no length"));
		}
		
		return trackData;
	}
}
