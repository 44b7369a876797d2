using System.IO;

/// <summary>
/// The BinaryWriter the replay and pose files are written with.
/// </summary>
public class BinaryWriterNoAlloc : BinaryWriter
{
	public BinaryWriterNoAlloc(Stream output) : base(output)
	{
	}
}
