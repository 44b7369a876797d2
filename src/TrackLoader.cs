/*
 * Produces TrackData from a file or stream by choosing a parser from the extension: .itrack uses
 * ITrackFormat_v1, .trk uses TrkFormat_v2 after a validity check, and anything else throws.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;

public static class TrackLoader
{
    ///<summary>
    /// Loads a track from a file
    ///</summary>
    public static TrackData LoadFile (string fileName)
    {
		// The extension is lowercased because LoadStream's switch matches exact lowercase strings,
		// so a ".TRK" file still loads.
		string ext = Path.GetExtension(fileName).ToLower();
		
		using (FileStream file = File.OpenRead(fileName))
		{
			return LoadStream(file, ext);
		}
    }

	public static TrackData LoadStream (Stream stream, string ext)
	{
		{
			TrackFormat trackfmt = null;
			switch (ext)
			{
			case ".itrack":
				trackfmt = new ITrackFormat_v1 ();
				break;
			case ".trk":
				if (TrkFormat_v2.IsValid(stream))
				{
					trackfmt = new TrkFormat_v2();
				}
				else
				{
					throw (new Exception(String.Format ("Not a valid .trk format")));
				}
				break;
			default:
				throw (new Exception(String.Format ("No format available for extension '{0}'", ext)));
			}
			return (trackfmt).Load (stream);
		}
	}
}
