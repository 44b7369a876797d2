/*
 * Downloads track content and reports each result through callbacks. Career tracks arrive as a zip
 * fetched with WWW, are checked for a .trk or .itrack entry named after the track, and are saved
 * to the remote content path. Jam tracks are fetched by level id through a networking client and
 * written to the level's track path. Division descriptions arrive as JSON and are handed back as a
 * MutableDictionary. Nothing advances unless Poll is called repeatedly.
 */
using System;
using System.Collections.Generic;
using System.IO;

using UnityEngine;

using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using Drasania.Net;

public class TrackDownloader : Pollable
{
	public static string urlBase = "https://dlc.example";

	/// <summary>
	/// Both endpoint properties are rebuilt from urlBase on each read, so changing urlBase affects
	/// later requests.
	/// </summary>
	static string urlTracks { get { return urlBase + "/dlc/tracks/"; } }
	static string urlDescriptions { get { return urlBase + "/dlc/divisions/"; } }
	
	/// <summary>
	/// The client is created lazily and cleared in both of its callbacks, so the next jam download
	/// gets a fresh one; Poll pumps it only while it is non-null.
	/// </summary>
	Client client;
	WWW wwwTrack;
	WWW wwwTrackDescriptions;

	/// <summary>
	/// The track and description requests keep separate callback pairs, so each can be pending at
	/// the same time as the other.
	/// </summary>
	Action onSuccess;
	Action<MutableDictionary> onSuccess2;
	Action<string> onFailure2;
	Action<string> onFailure;
	TrackDescriptor trackDesc;
	/// <summary>
	/// Poll sets this from whichever request is active, and a pending description request
	/// overwrites it later in the same poll; it is reset to 0 after a track is saved.
	/// </summary>
	public float progress = 0f;
	
	public void DownloadTrackDescriptions(string division, Action<MutableDictionary> onSuccess, Action<string> onFailure)
	{
		this.onSuccess2 = onSuccess;
		this.onFailure2 = onFailure;
		string url = urlDescriptions + division + ".json";
		wwwTrackDescriptions = new WWW(url);
	}

	public void DownloadTrack(TrackDescriptor trackDesc, Action onSuccess, Action<string> onFailure)
	{
		// A descriptor with no division is a jam track and is fetched by level id rather than by
		// zip URL.
		if (trackDesc.isJamTrack)
			DownloadJamTrack(trackDesc, onSuccess, onFailure);
		else
			DownloadCareerTrack(trackDesc, onSuccess, onFailure);
	}
	
	void DownloadJamTrack(TrackDescriptor trackDesc, Action onSuccess, Action<string> onFailure)
	{
		DownloadTurboNetTrack(trackDesc.jamLevel.id, 
		bytes => 
		{
			try
			{
				// If opening or writing the file throws, the error is logged and passed to
				// onFailure, and onSuccess is skipped.
				using (var fs = AtomicFileWriter.Open(trackDesc.jamLevel.trackPath))
				using (var bw = new BinaryWriter(fs))
				{
					bw.Write(bytes);
					bw.Flush();
					bw.Close();
				}
			}
			catch (Exception e)
			{
				Debug.LogError(e);
				if (onFailure != null)
					onFailure(e.ToString());
				return;
			}
			
			if (onSuccess != null)
				onSuccess();
		},
		onFailure);
	}

	public void DownloadTurboNetTrack(string levelId, Action<byte[]> onSuccess, Action<string> onFailure)
	{
		// An existing client is reused while a previous download is still in flight.
		client = client ?? MonoSingleton<TurboNet>.instance.InstantiateClient();
		client.DownloadLevel(levelId, 
			bytes => 
			{
				client = null;
				Debug.Log("Downloaded track=" + levelId);
				if (onSuccess != null)
					onSuccess(bytes);
			}, 
			wwwError => 
			{
				client = null;
				if (onFailure != null)
					onFailure(wwwError);
			});
	}
	
	void DownloadCareerTrack(TrackDescriptor trackDesc, Action onSuccess, Action<string> onFailure)
	{
		// These fields hold the request state until Poll sees it finish.
		this.onSuccess = onSuccess;
		this.onFailure = onFailure;
		this.trackDesc = trackDesc;
		
		string url = urlTracks + trackDesc.filename + ".zip";
		wwwTrack = new WWW(url);
	}

	public void Poll()
	{
		if (client != null)
			client.Poll();
		
		if (wwwTrack != null)
		{
			progress = wwwTrack.progress;
			
			// The error is checked before isDone, and a failed request is dropped so it is not
			// reported again.
			if (wwwTrack.error != null)
			{
				if (onFailure != null)
					onFailure(wwwTrack.error);
				wwwTrack = null;
				return;
			}

			if (wwwTrack.isDone)
			{
				// The old remote copy is deleted before verification, so a rejected download
				// leaves no remote file behind.
				if (File.Exists(trackDesc.pathRemoteContent))
					File.Delete(trackDesc.pathRemoteContent);

				using(var stream = new MemoryStream(wwwTrack.bytes))
				{
					if (!VerifyZip(stream))
					{
						if (onFailure != null)
							onFailure("Verification failed");
						wwwTrack = null;
						return;
					}
				}

				File.WriteAllBytes(trackDesc.pathRemoteContent, wwwTrack.bytes);
				// Setting this flag makes the descriptor's dataPath resolve to the remote copy
				// that was just written.
				trackDesc.isDownloadableTrack = true;
				wwwTrack = null;
				progress = 0f;

				if (onSuccess != null)
					onSuccess();
			}
		}
		
		if (wwwTrackDescriptions != null)
		{
			progress = wwwTrackDescriptions.progress;
			if (wwwTrackDescriptions.error != null)
			{
				if (onFailure2 != null)
					onFailure2(wwwTrackDescriptions.error);
				wwwTrackDescriptions = null;
				return;
			}
			
			if (wwwTrackDescriptions.isDone)
			{
				// The JSON must have an object at the top level; otherwise the as cast yields
				// null.
				Dictionary<string,object> trackDescriptions = JSON.DeserializeString(wwwTrackDescriptions.text) as Dictionary<string,object>;
				
				wwwTrackDescriptions = null;

				if (onSuccess2 != null)
					onSuccess2(new MutableDictionary(trackDescriptions));
			}
		}
	}

	/// <summary>
	/// Tries both extensions on the same zip, rewinding before each try, and returns true if either
	/// entry unpacks; the scratch buffer is sized to the whole zip and then thrown away.
	/// </summary>
	bool VerifyZip(MemoryStream stream)
	{
		string[] TrackExtensions = { ".trk", ".itrack" };
		bool succeeded = false;

		foreach (var ext in TrackExtensions)
		{
			stream.Seek(0, SeekOrigin.Begin);
			var entryName = trackDesc.filename + ext;
			using (var s = new MemoryStream((int)stream.Length)) // seriously now
				succeeded |= ZipUtil.UnpackFile(entryName, stream, s);
		}

		return succeeded;
	}
}
