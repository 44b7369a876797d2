/*
 * Holds an opponent's profile, a display name copied from the profile but changeable, and an
 * optional replay stream that Rewind seeks back to the start.
 */
using System.IO;
using UnityEngine;

public class OpponentDetails
{
	public OpponentDetails(Profile profile)
	{
		this.profile = profile;
		this.name = profile.name;
	}

	public OpponentDetails(Profile profile, MemoryStream stream) : this(profile)
	{
		this.stream = stream;
	}

	public OpponentDetails(Profile profile, string replayPath) : this(profile)
	{
		stream = GameSystem.ReadReplayBlobFile(replayPath);
		// A failed read only logs, leaving stream null, which Rewind tolerates.
		if (stream == null)
		{
			Debug.LogError("Failed to read replay at path=" + replayPath);
		}
	}

	public Profile profile { get; private set; }
	public MemoryStream stream { get; private set; }
	public string name { get; set; }
	
	public void Rewind() {
		if (stream != null) {
			stream.Seek(0, SeekOrigin.Begin);
		}
	}
}
