/*
 * Checks that a division's tracks are ready before use. It starts a download of the division's
 * track descriptions and prompts the player to download any track without local data. If a local
 * zip exists, the missing-data check runs at once. Otherwise a loading popup is shown, and the
 * check waits until the descriptions arrive. The downloader's callbacks depend on Poll being
 * called repeatedly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Drasania;
using Drasania.Net;
using UnityEngine;

// A helper class to check the tracks while in the menu.
public class TrackChecker : Pollable {
	private TrackDownloader downloader = new TrackDownloader();

	public void CheckDivision(DivisionDescriptor division, Action onSuccess, Action<String> onFailed, Action onCancel) {
		string path = Paths.Combine ( Paths.DownloadedTracksPath , "track36.zip");

        Debug.Log("_____________DOWN LOAD TRACKS PATHS"+ Paths.DownloadedTracksPath);

        MutableDictionary cache = null;

		// cache is never assigned here, so hasCache ends up true only when the zip file exists.
		bool hasCache = !(cache == null);

		if(File.Exists(path))

		{
            Debug.Log("_____________track36 is exist");
            hasCache = true;

			
		}

		if(!hasCache) 
		{
			ActivityPopup.Show("载入中...", delegate(ActivityPopup p) { 
				
			// If the popup invokes this callback, downloader is cleared and Poll stops pumping it.
			downloader = null;
			});
		}
		Debug.Log("Downloading Descriptions (hasCache: " + hasCache + ")");

		downloader = new TrackDownloader();
		downloader.DownloadTrackDescriptions(division.filename, delegate(MutableDictionary dict) {

			// Without a local copy, the loading popup is closed first and the missing-data check
			// runs only after the descriptions have arrived.
			if(!hasCache) {
				// Already has an established timestamp.
				// We want to remove the "han" spinny thing.
				// NOTE: We probably want to divide these things.
				MonoSingleton<PopupSystem>.instance.Pop(null);
				DownloadMissingData(division, onSuccess, onCancel);

				dict["timestamp"] = DateTime.UtcNow.Ticks;

			} else if(cache != null) {
				cache["timestamp"] = DateTime.UtcNow.Ticks;
				cache["replace"] = dict;
			}
			
		}, delegate(String msg){
			Debug.LogError(msg);

			// The popup is closed, and onFailed is called, only on the path where no local copy
			// exists.
			if(!hasCache) {
				// See the above explanation for this.
				MonoSingleton<PopupSystem>.instance.Pop(null);

			if(onFailed != null)
					onFailed(msg);
			}
		});
		
		// With a local copy the check runs at once, while the description download continues in
		// the background.
		if(hasCache) {
			DownloadMissingData(division, onSuccess, onCancel);
		}
	}

	private void SaveDict(MutableDictionary dict, string filename, string path) {
		using(FileStream saveTo = File.Open(path, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite)) {
			using(MemoryStream toSave = new MemoryStream()) {
				JSON.SaveToStream(toSave, dict.hashtable);
				toSave.Seek(0, SeekOrigin.Begin);
				
				ZipUtil.PackFile(filename, toSave, saveTo);
			}
		}
	}

	private List<TrackDescriptor> GetTracksWithMissingData(DivisionDescriptor division, List<TrackDescriptor> list = null) {
		list = (list == null) ? new List<TrackDescriptor>() : list;

		foreach(TrackDescriptor track in division.tracks) {
			// Tracks already in the list, matched by filename, are skipped so that no track is
			// queued twice.
			if(list.Any<TrackDescriptor>(delegate(TrackDescriptor t) {
				return t.filename == track.filename;
			}))
			{
				// track already in the list, continue	
			} else {
				if(!track.hasTrackData) {
					// Found a track we need to download and overwrite (can't be on official list)
					list.Add(track);
				}
			}
		}
						

		return list;
	}

	private List<TrackDescriptor> GetTracksWithMismatchingVersions(MutableDictionary newDivisionDict, DivisionDescriptor division, List<TrackDescriptor> list = null) {
		list = (list == null) ? new List<TrackDescriptor>() : list;

		MutableDictionary newTracksDict = (MutableDictionary)newDivisionDict["tracks"];
		
		foreach(TrackDescriptor track in division.tracks) {
			if(list.Any<TrackDescriptor>(delegate(TrackDescriptor t) {
				return t.filename == track.filename;
			}))
			{
				// track already in the list, continue	
			} else {
				if(track.hasTrackData) {
					// Track needs to be removed if the version has changed so it doesn't load the old data
					MutableDictionary newTrackInfo = (MutableDictionary) newTracksDict[track.filename];
					if(newTrackInfo == null) {
						continue;
					}

					int newVersion = newTrackInfo["version"].WithDefault(0);
					if(track.version != newVersion) {
						list.Add(track);
						
						if(track.isDownloadableTrack) {
							try {
								File.Delete(track.dataPath);
							} catch(Exception e) {
								Debug.LogException(e);	
							}
						}
					}
				}
			}
		}

		return list;
	}

	private void DownloadIfNeeded(List<TrackDescriptor> list, Action onSuccess, Action onCancel) {
		if(list != null && list.Count > 0) {
            Debug.Log("___________________________ DownloadIfNeeded ist.Count");
            // A non-empty list opens the download popup, which receives both callbacks. An empty
            // list calls onSuccess straight away.
            DownloadTrackPopup.Show(list.ToArray(), onSuccess, onCancel);
		} else {
			if(onSuccess != null) {
                Debug.Log("___________________________ DownloadIfNeeded ist.Count");
				onSuccess();	
			}
		}
	}

	private void DownloadMissingData(DivisionDescriptor division, Action onSuccess, Action onCancel) {
		List<TrackDescriptor> toDownload = new List<TrackDescriptor>();
		toDownload = GetTracksWithMissingData(division, toDownload);

			
		DownloadIfNeeded(toDownload, onSuccess, onCancel);
	}

	public void Poll()
	{
		// Advances the pending description download; its callbacks run from here.
		if(downloader != null)
			downloader.Poll();
	}
}
