using System;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Downloads the given tracks one at a time and closes itself once every track has finished, then
/// calls onSuccess.
/// </summary>
public class DownloadTrackPopup : Popup
{
	public Action onClickCancel;
	public Action onSuccess;
	
	[SerializeField] Progressbar progressbar;
	
	TrackDescriptor[] trackDescriptors;
	int downloadIndex;
	bool downloading;
	TrackDownloader downloader = new TrackDownloader();
	List<TrackDescriptor> finishedTracks = new List<TrackDescriptor>();
	
	public static DownloadTrackPopup Show(TrackDescriptor[] trackDescriptors, Action onSuccess = null, Action onClickCancel = null)
	{
		var popup = MonoSingleton<PopupSystem>.instance.CreatePopup<DownloadTrackPopup>("DownloadTrackPopup");
		popup.onClickCancel = onClickCancel;
		popup.onSuccess = onSuccess;
		popup.trackDescriptors = trackDescriptors;
		MonoSingleton<PopupSystem>.instance.Push(popup);
		return popup;
	}
	
	void OnClickCancel()
	{
		DoBack();
		// Clearing the downloader stops Update from starting or polling any further downloads
		// after cancel.
		downloader = null;
		if(onClickCancel != null) onClickCancel();
	}
	
	protected override void Update()
	{
		if(downloader != null)
		{
			// Only one download runs at a time; a failed track cancels the rest and shows the alert.
			if(!downloading && downloadIndex < trackDescriptors.Length)
			{
				downloading = true;
				downloader.DownloadTrack(trackDescriptors[downloadIndex], delegate {
					finishedTracks.Add(trackDescriptors[downloadIndex]);
					downloadIndex++;
					downloading = false;
					if(downloadIndex >= trackDescriptors.Length)
					{
						DoBack();
						if(onSuccess != null) onSuccess();
					}
				},
				delegate (string msg){
					Debug.LogError(msg);
					OnClickCancel();
					Alert.ShowError(TranlationStr.m_DownLoadFaildInfo, msg, Alert.Type.Ok);
				});	
			}
			// Finished tracks plus the current track's share, e.g. 1 of 4 done at 0.5 progress
			// gives 0.25 + 0.125 = 0.375.
			progressbar.value = (((float)finishedTracks.Count)/trackDescriptors.Length) + downloader.progress/trackDescriptors.Length;
			
			// Poll drives the downloader, so its callbacks fire from inside this Update; a failed
			// track's cancel clears the downloader here.
			downloader.Poll();
		}
	}
}
