using UnityEngine;
using System.IO;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using Level = Drasania.Net.JamRound.Level;
using Drasania.Net;

/// <summary>
/// Describes one track: a career track that belongs to a division, or a Jam track that has no
/// division. Status values are ordered, so each status implies all the earlier ones.
/// </summary>
public class TrackDescriptor
{		
	public string					filename;
	public string					environment;
	public string					name;
	public int						trackNumber;
	public byte						version;
	public int						laps;
	public bool						bonusTrack;
	public bool						allowRockets = true;
	public Status					status;
	public BoardId					boardId;
	public Level					jamLevel;
	public string					levelId;
	public Stream					stream;
	
	public enum Status
	{
		Locked,
		Unlocked,
		Completed,
		Aced
	}
	
	public bool unlocked
	{
		// This relies on the enum order Locked < Unlocked < Completed < Aced, so a Completed or
		// Aced track also counts as unlocked.
		get { return status >= Status.Unlocked; }
	}
	
	public bool completed
	{
		get { return status >= Status.Completed; }
	}
	
	public bool aced
	{
		get { return status >= Status.Aced; }
	}

	public DivisionDescriptor division { get; private set; }

	///
	/// If the track is a Jam track
	///
	public bool isJamTrack
	{
		get { return division == null; }
	}

	///
	/// Returns true if local data for the descriptor exists
	///
	public bool hasTrackData
	{
		// A Jam track stores its data at the plain filename. A career track stores a zip at the
		// local or the downloaded path.
		get { return isJamTrack ? File.Exists(filename) : File.Exists(dataPath); }
	}
	
	///
	/// Users mark a track as downloadable, which will save to the remote zip content directory instead of
	/// overwriting the local content directory. 
	///
	public bool isDownloadableTrack { get; set; }
	
	///
	/// Returns the local track path
	///
	public string pathLocalContent	{ get { var path = Paths.Combine(Paths.AppContentDataPath, "Tracks", filename + ".zip"); return path;} }

	///
	/// Returns the downloadable track path in the file stream
	///
	public string pathRemoteContent 	{ get { var path = Paths.Combine(Paths.DownloadedTracksPath, filename + ".zip"); return path;} }
	
	///
	/// Returns a track data path depending on the track's settings
	///
	public string dataPath 		{ get { return isDownloadableTrack ? pathRemoteContent : pathLocalContent; } }

	
	/// <summary>
	/// returns the next unlocked track in this division. 
	/// </summary>
	/// <returns>track descriptor for the next unlocked track</returns>
	public TrackDescriptor GetNextUnlockedTrackInDivision()
	{
		// Only tracks after this one are searched. The result is null when none is unlocked or
		// this is the last track. A Jam track has no division here.
		int currentTrackNumber = this.trackNumber;
		
		for (int i = currentTrackNumber+1; i < division.tracks.Count; i++)
		{
			if (division.tracks[i].unlocked)
				return division.tracks[i];
		}
		
		// none found? send null.
		return null;
	}

	protected TrackDescriptor() { }
	
	public TrackDescriptor (TrackDescriptor original)
	{
		filename 		= original.filename;
		environment 	= original.environment;
		name 			= original.name;
		trackNumber 	= original.trackNumber;
		version 		= original.version;
		laps 			= original.laps;
		bonusTrack 		= original.bonusTrack;
		allowRockets 	= original.allowRockets;
		status			= original.status;
		boardId 		= original.boardId;
		isDownloadableTrack = original.isDownloadableTrack;
	}

	public TrackDescriptor (string filename, MutableDictionary trackDesc, int trackNumber, DivisionDescriptor division)
	{
		this.trackNumber 	= trackNumber;
		this.division		= division;
		this.filename 		= filename;
		// The environment defaults to mountain, and the board id defaults to the filename plus the
		// version, e.g. "track3-2".
		this.environment 	= trackDesc["environment"].WithDefault("mountain");
		this.version 		= (byte)trackDesc["version"];
		this.boardId        = new BoardId(trackDesc["boardId"].WithDefault(filename + "-" + version));
		this.name 			= (string)trackDesc["name"];
		this.laps 			= trackDesc["laps"].WithDefault(0);

		// The downloaded copy wins when it exists. A track with no local zip is also treated as
		// downloadable, so a new download goes to the download path.
		isDownloadableTrack = File.Exists(pathRemoteContent) || !File.Exists(pathLocalContent);
	}

	public TrackDescriptor(Level level, string filename, int laps, string name, BoardId boardId, string environment)
	{
		this.filename = filename;
		this.environment = environment;
		this.version = 0;
		this.trackNumber = level == null ? 0 : level.index;
		this.boardId = boardId;
		this.name = name;
		this.laps = laps;
		
		this.jamLevel = level;
	}
	
	public TrackDescriptor(string levelId, Stream stream, string name, string environment, int laps)
	{
		this.levelId = levelId;
		this.stream = stream;
		this.environment = environment;
		this.name = name;
		this.laps = laps;
	}

	///
	/// Converts the track's position in the division to its episode description, e.g. track1, track2, etc
	///
	public string ToTrackNumberName ()
	{
		if (isJamTrack)
			return "track"+(trackNumber+1);			// legacy, episodes are naturally 1 indexed
		else
			return filename;
	}
	
	///
	/// Returns a random track to be used on a given device type
	/// Requires a deterministic seed to be passed in if the track should match other clients for a given player
	///
	public static TrackDescriptor GetRandomFactoryInstalledTrackDescriptor (int? seed = null)
	{
		// determine random track to play
		int randomTrackIndex;
		if (seed != null)
		{
			randomTrackIndex = (int)seed;
		}
		else
		{
			var random = new System.Random();
			randomTrackIndex = random.Next();
		}

		// This assumes three divisions of twelve tracks. Seed 40 gives index 4, which is division
		// 0, track 4; seed 25 gives division 2, track 1.
		int trackIndex = Mathf.Abs(randomTrackIndex) % 36;
		int divisionIndex = trackIndex / 12;
		int trackNumberInDivision = trackIndex % 12;
	
		TrackDescriptor original = Divisions.instance.divisions[divisionIndex].tracks[trackNumberInDivision];
		TrackDescriptor descriptor = new TrackDescriptor(original);
		descriptor.division = original.division;
		// This changes a copy, so the shared descriptor held in Divisions keeps its rocket setting.
		descriptor.allowRockets = false;

		return descriptor;
	}
}
