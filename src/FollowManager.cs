/*
 * Tracks which social accounts the user follows and decides on each poll whether to refresh that
 * list. Poll forwards to an active client if one exists. Otherwise it retries a failed request
 * once the TimeUtil check against lastUpdateTime passes, or refreshes while the list is incomplete
 * or has changed. The constructor reads the JSON file at savePath when it exists.
 */
using System;
using UnityEngine;
using System.IO;
using Drasania.Net;

public class FollowManager : Drasania.Net.Pollable {
    /// <summary>
    /// Window passed to TimeUtil.IsUpToDate to decide when a failed request is retried.
    /// </summary>
    const float RetrySeconds = 10f;
    const int MaxBatch = 30;
    public User user;
    AuthenticatedClient client;
    string savePath;
    DateTime lastUpdateTime;
    public bool allFollowingsCompleted { get; private set; }
    public bool lastRequestFailed { get; private set; }

    public FollowManager (string savePath){
        this.savePath = savePath;
        // MinValue means no update has been recorded yet.
        this.lastUpdateTime = DateTime.MinValue;
        Load();
    }

    public bool IsFollowingFacebookUser (string facebookId) { return false; }
    public bool IsFollowingTwitterUser (string twitterId) { return false; }
    public string GetFacebookName (string facebookId) { return null; }
    public string GetTwitterHandle (string twitterId) { return null; }

    void UpdateFacebookFollowing () { }
    void UpdateTwitterFollowing () { }

    void SendBatch () { }

    public void Save () { }
    /// <summary>
    /// A missing file simply returns; IO or parse exceptions are logged with the path and
    /// swallowed, so the constructor still completes.
    /// </summary>
    void Load () {
        try {
            if (!File.Exists(savePath)) {
                return;
            }
            var data = JSON.LoadFromFile(savePath);
        } catch (Exception e) {
            Debug.LogException(e);
            Debug.LogError("Couldn't load follow manager from " + savePath);
        }
    }

    public void Poll () {
        // Branches are exclusive: while a client exists it is only polled and no new update
        // starts.
        if (client != null) {
            client.Poll();
        } else if (lastRequestFailed) {
            if (TimeUtil.IsUpToDate(DateTime.UtcNow, lastUpdateTime, RetrySeconds)) {
                UpdateFollowingNow();
            }
        } else if (!allFollowingsCompleted){
            UpdateFollowingNow();
        } else if (DidFriendListChange()){
            UpdateFollowingNow();
        }
    }

    bool DidFriendListChange () {
        DateTime modified = DateTime.UtcNow;
        return false;
    }

    public void UpdateFollowingNow() {
        if (client != null) {
            return;
        }

        allFollowingsCompleted = true;

        if (allFollowingsCompleted) {
            // This timestamp is the reference point for Poll's retry check.
            lastUpdateTime = DateTime.UtcNow;
        }
    }

    public bool SetRealNameIfFriend (string facebookId, string twitterId, string twitterHandle, ref string name) {
        string appendFacebook = null;
        bool isFriends = false;
        // Example: twitterId "t1" is followed, GetTwitterHandle returns null and twitterHandle is
        // "bob". The handle stays "bob", name becomes "@bob", and true is returned.
        if (appendFacebook == null && twitterId != null && IsFollowingTwitterUser(twitterId)) {
            isFriends = true;
            twitterHandle = GetTwitterHandle(twitterId) ?? twitterHandle;
            if (twitterHandle != null) {
                appendFacebook = "@" + twitterHandle;
            }
        }
        // The ref name is overwritten in both cases: it becomes null when not friends, and keeps
        // its passed value only if friends but no handle was found.
        name = isFriends ? ( appendFacebook ?? name ) : null;
        return isFriends;
    }

}
