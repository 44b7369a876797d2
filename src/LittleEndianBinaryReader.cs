/*
 * A BinaryReader that reverses the byte order of each integer it reads and of each array returned
 * by ReadBytes. The integer overrides call base.ReadBytes rather than the overridden ReadBytes, so
 * their bytes are reversed only once.
 */
using System;
using System.IO;

public class LittleEndianBinaryReader : BinaryReader {

    byte[] buffer = new byte[16];
    public LittleEndianBinaryReader(Stream stream) : base(stream) { }

    public override int ReadInt32() {
        // On a little-endian machine the stream bytes 00 00 00 01 read as 1. If fewer than four
        // bytes remain, BitConverter throws on the short array.
        buffer = base.ReadBytes(4);
        Array.Reverse(buffer);
        return BitConverter.ToInt32(buffer, 0);
    }

    public override short ReadInt16() {
        buffer = base.ReadBytes(2);
        Array.Reverse(buffer);
        return BitConverter.ToInt16(buffer, 0);
    }

    public override long ReadInt64() {
        buffer = base.ReadBytes(8);
        Array.Reverse(buffer);
        return BitConverter.ToInt64(buffer, 0);
    }

    public override UInt32 ReadUInt32() {
        buffer = base.ReadBytes(4);
        Array.Reverse(buffer);
        return BitConverter.ToUInt32(buffer, 0);
    }

    /// <summary>
    /// Callers get the bytes in reverse stream order, so 01 02 03 becomes 03 02 01.
    /// </summary>
    public override byte[] ReadBytes(int count) {
        var bytes = base.ReadBytes(count);
        Array.Reverse(bytes);
        return bytes;
    }
}
