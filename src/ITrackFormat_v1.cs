/*
 * Reads a height list, stored as a little-endian int32 count followed by that many int32 heights,
 * into a new TrackData.
 */
using System.IO;

public class ITrackFormat_v1 : TrackFormat {

  public override TrackData Load(Stream inputStream)
  {
    TrackData data = new TrackData();
    long available = inputStream.CanSeek
        ? inputStream.Length - inputStream.Position
        : -1;

    using (LittleEndianBinaryReader reader 
        = new LittleEndianBinaryReader(inputStream))
    {
      int size = reader.ReadInt32();
      // Rejects negative counts and, on seekable streams, counts larger than the remaining bytes
      // allow: with 20 bytes left, at most (20-4)/4 = 4 heights.
      if (size < 0 || (available >= 0 && size > (available - 4) / 4))
      {
        throw new InvalidDataException("Invalid height count: " + size);
      }
      data.heights = new int[size];
      for (int i = 0; i < size; i++)
      {
        data.heights[i] = reader.ReadInt32();
      }
    }
    
    return data;
  }
}
