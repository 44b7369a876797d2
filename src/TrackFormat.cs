/*
 * Base type for track parsers; TrackLoader picks one by file extension.
 */
using System.IO;

public abstract class TrackFormat
{
	public abstract TrackData Load(Stream inputStream);
}
