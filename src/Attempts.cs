/*
 * Keeps three counters per track: attempts made locally, attempts counted as uploaded, and the
 * uploaded total seen at the last download. A track's key is its board id, or its level id when
 * the board id is empty. The "not uploaded" and "not downloaded" queries subtract one counter from
 * another and clamp the result at zero. The three maps go out through ToDictionary and are
 * replaced through ApplyDictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;


public class Attempts
{
    private Dictionary<string, long> attempts           = new Dictionary<string, long>();
    private Dictionary<string, long> uploadedAttempts   = new Dictionary<string, long>();
    private Dictionary<string, long> downloadedAttempts = new Dictionary<string, long>();

    public void IncreaseAttempts(TrackDescriptor trackDesc)
    {
        string trackKey = GetTrackKey(trackDesc);

        IncreaseAttempts(trackKey);
    }

    public void IncreaseUploadedAttempts(TrackDescriptor trackDesc, long by)
    {
        string trackKey = GetTrackKey(trackDesc);

        uploadedAttempts[trackKey] = GetUploaded(trackKey) + by;
    }

    public void DidDownloadAttempts(TrackDescriptor trackDesc)
    {
        string trackKey = GetTrackKey(trackDesc);

        // Snapshots the current uploaded total, or 0 if none, so GetNotDownloaded reads zero until
        // more uploads are added.
        downloadedAttempts[trackKey] = uploadedAttempts.ContainsKey(trackKey) ? uploadedAttempts[trackKey] : 0;
    }

    public long GetUploadedAttempts(TrackDescriptor trackDesc)
    {
        return GetUploaded(GetTrackKey(trackDesc));
    }

    public long GetNotUploadedAttempts(TrackDescriptor trackDesc)
    {
        return GetNotUploaded(GetTrackKey(trackDesc));
    }

    public long GetNotDownloadedAttempts(TrackDescriptor trackDesc)
    {
        return GetNotDownloaded(GetTrackKey(trackDesc));
    }

    public Dictionary<string, object> ToDictionary()
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        // The live dictionaries are stored, not copies, so later counter changes show through the
        // returned dictionary.
        dict["attempts"] = attempts;
        dict["uploadedAttempts"] = uploadedAttempts;
        dict["downloadedAttempts"] = downloadedAttempts;
        return dict;
    }
    
    public void ApplyDictionary(MutableDictionary dict)
    {
        if (dict == null)
            return;
        
        // All three maps are replaced; a missing key or a failed conversion leaves that map empty.
        attempts = ConvertFromMutableDict(dict, "attempts");
        uploadedAttempts = ConvertFromMutableDict(dict, "uploadedAttempts");
        downloadedAttempts = ConvertFromMutableDict(dict, "downloadedAttempts");
    }
    
    private Dictionary<string,long> ConvertFromMutableDict(MutableDictionary dict, string key)
    {
        Dictionary<string,long> convDict = null;
        
        if (dict.HasKey(key))
        {
            MutableDictionary attDict = (MutableDictionary)dict[key];
            try
            {
                // A value Convert.ToInt64 cannot convert throws; the catch then drops the whole
                // map, and the method returns an empty one.
                convDict = attDict.hashtable.ToDictionary(k => k.Key, k => Convert.ToInt64(k.Value));
            }
            catch (Exception)
            {
            }
        }
        
        return convDict ?? new Dictionary<string,long>();
    }

    private string GetTrackKey(TrackDescriptor trackDesc)
    {
        return (string.IsNullOrEmpty(trackDesc.boardId.id)) ? trackDesc.levelId : trackDesc.boardId.id;
    }

    private long IncreaseAttempts(string trackKey)
    {
        return attempts[trackKey] = GetAttempts(trackKey) + 1;
    }

    private long GetNotUploaded(string trackKey)
    {
        // E.g. 5 attempts with 3 uploaded gives 2; more uploaded than attempted gives 0.
        long notUploaded = GetAttempts(trackKey) - GetUploaded(trackKey);
        return notUploaded >= 0 ? notUploaded : 0;
    }

    private long GetNotDownloaded(string trackKey)
    {
        long notDownloaded = GetUploaded(trackKey) - GetDownloaded(trackKey);
        return notDownloaded >= 0 ? notDownloaded : 0;
    }

    private long GetAttempts(string trackKey)
    {
        return attempts.ContainsKey(trackKey) ? attempts[trackKey] : 0;
    }

    private long GetUploaded(string trackKey)
    {
        return uploadedAttempts.ContainsKey(trackKey) ? uploadedAttempts[trackKey] : 0;
    }

    private long GetDownloaded(string trackKey)
    {
        // With no snapshot this returns the uploaded count, so GetNotDownloaded is 0 for a track
        // never downloaded.
        return downloadedAttempts.ContainsKey(trackKey) ? downloadedAttempts[trackKey] : GetUploaded(trackKey);
    }
}
