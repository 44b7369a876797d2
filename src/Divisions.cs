/*
 * Loads career divisions and tracks progress through them. A DivisionDescriptor reads its track
 * list from JSON inside a zip archive, overlays saved per-track status from the user's progress
 * file, and registers with the Synchronizer so that Merge and AsDictionary can exchange progress.
 * Divisions is a lazily created singleton that starts at the "novice" division and follows each
 * nextDivision filename to build the ordered list. A division's index in that list equals its
 * divisionNumber. Tracks come in sets of four, where the fourth track is a bonus.
 * CheckDivisionUnlocked applies the unlock rules after a race and saves whatever changed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// One division, meaning its ordered tracks, the filename of the next division and whether the
/// division is unlocked.
/// </summary>
public class DivisionDescriptor : Synchronizable
{
    public string               filename;
    public string               name;
    public List<TrackDescriptor>    tracks;
    public string               nextDivFilename;
    public int                  divisionNumber;
    public bool                 unlocked;
    
    string identifierName;
    
    protected DivisionDescriptor() {
    }
    
    /// <summary>
    /// Builds the division from static data and then applies saved progress. If neither archive
    /// yields data, the constructor throws.
    /// </summary>
    public DivisionDescriptor(string filename, int divisionNumber) {
        this.filename = filename;
        this.divisionNumber = divisionNumber;

        string dataPath = Path.Combine(Paths.AppContentDataPath, "Divisions");
        string divFilename = filename + ".json";

        // Our base data store
        string appExtractedZipFilePath = Path.Combine(dataPath, "divisions.ezip");

        // Our download pack
        string downloadPackPath = Paths.Combine(Paths.DownloadedTracksPath, "descriptions.zip");

        MutableDictionary dict = null;
        using (MemoryStream memoryStream = new MemoryStream()) {
            // Only divisions numbered above 2 look in the downloaded pack. Divisions 0 to 2 come
            // only from the bundled archive.
            if (divisionNumber > 2 && File.Exists(downloadPackPath)) {
                using (FileStream sourceFile = File.OpenRead(downloadPackPath)) {
                    if (!ZipUtil.UnpackFile(divFilename, sourceFile, memoryStream)) {
                        Debug.LogError("Failed to extract: " + divFilename);
                    }
                }
            }

            // An empty stream means the download pack was absent or did not contain this division,
            // so the bundled archive is tried next.
            if (memoryStream.Length == 0 && File.Exists(appExtractedZipFilePath)) {
                using (FileStream sourceFile = File.OpenRead(appExtractedZipFilePath)) {
                    if (!ZipUtil.UnpackFile(divFilename, sourceFile, memoryStream)) {
                        Debug.LogError("Failed to extract: " + divFilename);
                    }
                }
            }

            if (memoryStream.Length == 0)
            {
                throw new Exception("Unable to load division");
            }

            // Unpacking leaves the stream position at the end, so it is rewound before parsing.
            memoryStream.Seek(0, SeekOrigin.Begin);
            dict = new MutableDictionary(memoryStream);

            LoadFromDictionary(dict);
        }

        // Progress is applied after LoadFromDictionary because it matches saved entries to tracks
        // by filename.
        LoadProgress();
        
        Synchronizer.instance.AddSynchronizeable(this);
    }
    
    /// <summary>
    /// Throws if the division has no tracks, and so does lastTrack.
    /// </summary>
    public TrackDescriptor 
    firstTrack {
        get {
            return tracks[0];
        }
    }
    
    public TrackDescriptor 
    lastTrack {
        get {
            return tracks[tracks.Count-1];
        }
    }
    
    /// <summary>
    /// Depends on divisionNumber matching this division's index in Divisions.instance.divisions,
    /// which LoadDivisions ensures. Returns null for the last division.
    /// </summary>
    public DivisionDescriptor 
    nextDivision {
        get {
            List<DivisionDescriptor> divisions = Divisions.instance.divisions;
            
            if ((divisionNumber+1) < divisions.Count) {
                return divisions[divisionNumber+1];
            } else {
                return null;
            }
        }
    }
    
    /// <summary>
    /// Expects the keys "name", "nextDivision", "tracks" (track data keyed by filename) and
    /// "ordering" (an array of filenames that sets the track order).
    /// </summary>
    public void 
    LoadFromDictionary(MutableDictionary dict) {
        name = (string)dict["name"];
        nextDivFilename = (string)dict["nextDivision"];

        tracks = new List<TrackDescriptor>();
        
        MutableDictionary tracksInfo    = (MutableDictionary)dict["tracks"];
        MutableDictionary.Array ordering     = (MutableDictionary.Array)dict["ordering"];

        int trackNumber = 0;
        foreach (string aTrackFilename in ordering) {
            TrackDescriptor trackDesc = new TrackDescriptor(aTrackFilename, (MutableDictionary)tracksInfo[aTrackFilename], trackNumber, this);
            // Every fourth track is a bonus track. For example, in a 12-track division, indices 3,
            // 7 and 11 are bonus tracks.
            if((trackNumber % 4) == 3) {
                trackDesc.bonusTrack = true;
            }
            tracks.Add(trackDesc);
            ++trackNumber;
        }
    }

    /// <summary>
    /// The &gt;= comparisons on the status enum mean each count also includes tracks at a later
    /// status value.
    /// </summary>
    public void
            CountCompletedTracks(out int numCompleted, out int numAced) {
        numCompleted = 0;
        numAced = 0;

        for (int i = 0; i < tracks.Count; ++i) {
            TrackDescriptor trackDesc = tracks[i];
            if (trackDesc.status >= TrackDescriptor.Status.Completed) ++numCompleted;
            if (trackDesc.status >= TrackDescriptor.Status.Aced) ++numAced;
        }
    }

    public void 
    CountTrackStatus(out int numUnlocked, out int numCompleted, out int numAced) {
        numUnlocked = 0;
        numCompleted = 0;
        numAced = 0;
        
        for (int i = 0; i < tracks.Count; ++i) {
            TrackDescriptor trackDesc = tracks[i];
            if (trackDesc.status >= TrackDescriptor.Status.Unlocked) ++numUnlocked;
            if (trackDesc.status >= TrackDescriptor.Status.Completed) ++numCompleted;
            if (trackDesc.status >= TrackDescriptor.Status.Aced) ++numAced;
        }
    }
    
    /// <summary>
    /// With no progress file, tracks keep the status they were created with. Tracks missing from
    /// the file also keep theirs.
    /// </summary>
    public void 
    LoadProgress() {
        DebugSettings dbg = DebugSettings.instance;
        
        string savePath = GetProgressSavePath();

        if (File.Exists(savePath)) {
            MutableDictionary dict;
            // The useRawUserFiles flag selects plain JSON. Otherwise the file is decrypted through
            // ZipUtil, and GetProgressSavePath uses the matching extension.
            if (dbg.useRawUserFiles) {
                dict = new MutableDictionary(savePath);
            } else {
                dict = new MutableDictionary(ZipUtil.LoadJSONEncrypted(savePath));
            }

            if (dbg.unlockAllTracks) {
                unlocked = true;
            } else {
                unlocked = (bool)(dict["unlocked"]);
            }

            MutableDictionary tracksInfo = (MutableDictionary)dict["tracks"];
            for (int i = 0; i < tracks.Count; ++i) {
                TrackDescriptor trackDesc = tracks[i];
                
                MutableDictionary trackInfo = (MutableDictionary)tracksInfo[trackDesc.filename];
                if (trackInfo != null) {
                    int statusVal = (int)trackInfo["status"];
                    trackDesc.status = (TrackDescriptor.Status)statusVal;
                }
            }
        }
        
        // The debug unlock changes state in memory only. It is written to disk only if something
        // later calls Save.
        if (dbg.unlockAllTracks) {
            for (int i = 0; i < tracks.Count; ++i) {
                TrackDescriptor trackDesc = tracks[i];
                if (!trackDesc.unlocked) {
                    trackDesc.status = TrackDescriptor.Status.Unlocked;
                }
            }
        }
    }
    
    /// <summary>
    /// For the division "novice", the result is Progress/novice_progress.json with raw files on, or
    /// Progress/novice_progress.msm2 with them off.
    /// </summary>
    public string 
    GetProgressSavePath() {
        if (DebugSettings.instance.useRawUserFiles) {
            return GetSaveDirectoryPath() + "/" + filename + "_progress.json";
        } else {
            // Let's use a new extension for encrypted files in case other apps try to open it
            return GetSaveDirectoryPath() + "/" + filename + "_progress.msm2";
        }
    }
    
    public static string 
    GetSaveDirectoryPath() { 
		return Path.Combine(Paths.DocumentsPath, "Progress");
    }
    
    /// <summary>
    /// Cached on first use. For example, "novice" gives "division_novice".
    /// </summary>
    public string 
    identifier {
        get {
            if (identifierName == null) {
                identifierName = "division_" + filename;
            }
            return identifierName;
        }
    }
    
    /// <summary>
    /// Creates the Progress directory first. Any failure is logged rather than thrown, so callers
    /// cannot tell whether the save succeeded.
    /// </summary>
    public void 
    Save() {
        try {
            string dirPath = GetSaveDirectoryPath();
            Directory.CreateDirectory(dirPath);
    
            string savePath = GetProgressSavePath();
            
            if (DebugSettings.instance.useRawUserFiles) {
                (new MutableDictionary(AsDictionary())).SaveToFile(savePath);
            } else {
                ZipUtil.SaveJSONEncrypted(AsDictionary(), savePath);
            }
        } catch(Exception e) {
            Debug.LogException(e);
        }
    }
    
    public bool isPublic {
        get {
            return false;
        }
    }
    
    public void 
    FromDictionary(Dictionary<string, object> dict) {
    }
    
    /// <summary>
    /// Raises local progress to the higher of the local and incoming values. It returns true only
    /// when the local state is ahead of the incoming dictionary, meaning the incoming copy is
    /// stale. For example, a local status of 2 and an incoming status of 1 returns true, while a
    /// local status of 1 and an incoming status of 2 becomes 2 and returns false.
    /// </summary>
    public bool 
    Merge(Dictionary<string, object> dictionayToMerge) {
        MutableDictionary dict = new MutableDictionary(dictionayToMerge);
        
        bool madeChanges = false;
        
        bool otherUnlocked = (bool)dict["unlocked"];
        if (!unlocked && otherUnlocked) {
            unlocked = true;
        } else if (unlocked && !otherUnlocked) {
            madeChanges = true;
        }
        
        // Tracks with no entry in the incoming dictionary keep their local status.
        MutableDictionary tracksInfo = (MutableDictionary)dict["tracks"];
        for (int i = 0; i < tracks.Count; ++i) {
            TrackDescriptor trackDesc = tracks[i];
            
            MutableDictionary trackInfo = (MutableDictionary)tracksInfo[trackDesc.filename];
            if (trackInfo != null) {
                int statusVal = (int)trackDesc.status;
                int otherStatusVal = (int)trackInfo["status"];
                
                if (statusVal < otherStatusVal) {
                    trackDesc.status = (TrackDescriptor.Status)otherStatusVal;
                } else if (statusVal > otherStatusVal) {
                    madeChanges = true;
                }
            }
        }
    
        return madeChanges;
    }
    
    /// <summary>
    /// Produces {"unlocked": bool, "tracks": {filename: {"status": int}}}, which is the same shape
    /// that LoadProgress and Merge read.
    /// </summary>
    public Dictionary<string, object> 
    AsDictionary() {
        MutableDictionary dict = new MutableDictionary();
        
        dict["unlocked"] = unlocked;
        
        MutableDictionary tracksInfo = new MutableDictionary();
        for (int i = 0; i < tracks.Count; ++i) {
            TrackDescriptor trackDesc = tracks[i];
            
            MutableDictionary trackInfo = new MutableDictionary();
            trackInfo["status"] = (int)trackDesc.status;
            
            tracksInfo[trackDesc.filename] = trackInfo;
        }
        dict["tracks"] = tracksInfo;
        
        return dict.hashtable;
    }
    
    /// <summary>
    /// Any exception from the delete is swallowed.
    /// </summary>
    public void
    Wipe() {
        try {
            File.Delete(GetProgressSavePath());
        } catch {
            // Being paranoid, because it's not important if there's no progress file
        }
    }
}

/// <summary>
/// Singleton that owns the ordered list of divisions and applies the progression rules.
/// </summary>
public class Divisions 
{  
    /// <summary>
    /// Tells the caller what CheckDivisionUnlocked newly unlocked, such as for showing
    /// notifications.
    /// </summary>
    public struct Unlocks
    {
        public bool unlockedAce;
        public bool unlockedBonusTrack;
        public bool unlockedDivision;
    }
    
    public List<DivisionDescriptor> divisions;
    public DivisionDescriptor currentDivision;
    
    private static Divisions m_instance;
    private int? m_totalNumberOfTracks = null;
    
    private static string defaultDivisionName = "novice";

    public Divisions()
    {
    }

    /// <summary>
    /// Loads the default divisions on first access. If that load failed, the backing value stays
    /// null and 48 is returned instead.
    /// </summary>
    public int
    totalNumberOfTracks
    {
        get
        {
            if (m_totalNumberOfTracks == null)
            {
                LoadDefaults(false);
            }

            return m_totalNumberOfTracks ?? 48;
        }
    }

    public static Divisions
        instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new Divisions();
            }

            return m_instance;
        }
    }

    /// <summary>
    /// With wipeProgress, the progress files of the currently loaded divisions are deleted before
    /// reloading. This requires divisions to be non-null, and the reload then starts from fresh
    /// progress.
    /// </summary>
    public void 
    LoadDefaults(bool wipeProgress = false) {
        if (wipeProgress) {
            foreach (DivisionDescriptor divDesc in divisions) {
                divDesc.Wipe();
            }
        }

        LoadDivisions(defaultDivisionName);
    }

    /// <summary>
    /// Follows the nextDivFilename chain until the name is null or empty. Each division's index is
    /// its divisionNumber. If loading fails, the error is logged, the divisions loaded so far stay
    /// in the list, currentDivision keeps its previous value, and the achievement update is
    /// skipped.
    /// </summary>
    public void LoadDivisions(string firstDivisionFilename)
    {
        string divFilename = firstDivisionFilename;
        int divNumber = 0;
        divisions = new List<DivisionDescriptor>();

        try
        {
            m_totalNumberOfTracks = 0;

            while (divFilename != null && divFilename.Length > 0)
            {
                DivisionDescriptor div = new DivisionDescriptor(divFilename, divNumber);

                // The first division is always unlocked, and an unlocked division also gets its
                // first three tracks unlocked.
                if (divNumber == 0 || div.unlocked)
                {
                    // Unlocks the tracks in the division if it is unlocked
                    UnlockDivision(div);
                }

                if (DebugSettings.instance.unlockAllTracks)
                {
                    div.unlocked = true; // Don't save this to disk
                }

                divisions.Add(div);

                m_totalNumberOfTracks += div.tracks.Count;
                divFilename = div.nextDivFilename;
                ++divNumber;
            }

            if (divisions.Count > 0)
            {
                currentDivision = divisions[0];
            }
        }
        catch (Exception exception)
        {
            Debug.LogException(exception);
            m_totalNumberOfTracks = null;
            return;
        }
        GameAchievements.UpdateTrackAchievements();
    }
    
    /// <summary>
    /// Applies the rules to currentDivision.
    /// </summary>
    public Unlocks 
    CheckDivisionUnlocked(TrackDescriptor track, bool wonCurrentTrack, bool acedCurrentTrack, bool isRacing, bool isRacingAce) {
        DivisionDescriptor div = currentDivision;
        return CheckDivisionUnlocked(track, wonCurrentTrack, acedCurrentTrack, isRacing, isRacingAce, div);
    }
    
    /// <summary>
    /// Records the race result on track, then rechecks unlocks across the division. Acing moves a
    /// track straight to Aced even if it was never marked Completed. The division must have at
    /// least 12 tracks, because each bonus track is read by index without a bounds check.
    /// </summary>
    public  Unlocks 
    CheckDivisionUnlocked(TrackDescriptor track, bool wonCurrentTrack, bool acedCurrentTrack, bool isRacing, bool isRacingAce, DivisionDescriptor div) {
        // Assume no unlocks
        Unlocks unlocks = new Unlocks();
        unlocks.unlockedAce = false;
        unlocks.unlockedBonusTrack = false;
        unlocks.unlockedDivision = false;
        
        bool changed = false;

        if (track != null)
        {
            if (!track.completed && wonCurrentTrack)
            {
                track.status = TrackDescriptor.Status.Completed;
                changed = true;
            }
            
            if (!track.aced && acedCurrentTrack) {
                track.status = TrackDescriptor.Status.Aced;
                unlocks.unlockedAce = true;
                changed = true;
            }
        }
        
        // Sets i = 0, 1 and 2 cover indices 0 to 2 with bonus 3, indices 4 to 6 with bonus 7, and
        // indices 8 to 10 with bonus 11.
        for (int i = 0; i < 3; ++i) {
            int setStartIndex = 4*i;
            int setEndIndex = setStartIndex + 3;
            bool allCommonTracksComplete = true;
            bool allCommonTracksAced = true;
            
            for (int j = 0; j < 3; ++j) {
                int trackIndex = setStartIndex + j;
                if (trackIndex >= div.tracks.Count) {
                    break;
                }
                
                if (!div.tracks[trackIndex].completed) {
                    allCommonTracksComplete = false;
                }
                
                if (!div.tracks[trackIndex].aced) {
                    allCommonTracksAced = false;
                }
            }

            TrackDescriptor bonusTrack = div.tracks[setEndIndex];
            // Acing all three common tracks in a set unlocks that set's bonus track.
            if (allCommonTracksAced && !bonusTrack.unlocked) {
                bonusTrack.status = TrackDescriptor.Status.Unlocked;
                GameAchievements.UnlockedBonusTrack(bonusTrack);
                unlocks.unlockedBonusTrack = true;
                changed = true;
            }
            
            // Completing a set's three common tracks unlocks the next set's common tracks. For
            // example, completing tracks 0, 1 and 2 unlocks tracks 4, 5 and 6. The last set has no
            // next set, so i < 2.
            if (allCommonTracksComplete && i < 2) {
                int nextSetStartIndex = setStartIndex + 4;
                for (int nextSetIndex = 0; nextSetIndex < 3; ++nextSetIndex) {
                    int nextTrackIndex = nextSetStartIndex + nextSetIndex;
                    if (nextTrackIndex >= div.tracks.Count) {
                        break;
                    }
                    
                    if (!div.tracks[nextTrackIndex].unlocked) {
                        div.tracks[nextTrackIndex].status = TrackDescriptor.Status.Unlocked;
                        changed = true;
                    }
                }
            }
        }

        // Relies on divisionNumber being the division's index in the divisions list.
        if ((div.divisionNumber+1) < divisions.Count) {
            var debug = DebugSettings.instance;
            DivisionDescriptor nextDivision = divisions[div.divisionNumber+1];
            
            if (!nextDivision.unlocked || debug.alwaysUnlockNextDivision) {
                bool allCommonTracksComplete = true;
                
                for (int i = 0; i < div.tracks.Count; ++i) {
                    TrackDescriptor trackDesc = div.tracks[i];
                    if (trackDesc.bonusTrack) {
                        continue;
                    }
                    
                    if (!trackDesc.completed) {
                        allCommonTracksComplete = false;
                        break;
                    }
                }
                
                // The next division unlocks once every non-bonus track here is completed. With
                // alwaysUnlockNextDivision set, it is reported as unlocked and saved on every
                // call.
                if (allCommonTracksComplete || debug.alwaysUnlockNextDivision) {
                    UnlockDivision(nextDivision);
                    unlocks.unlockedDivision = true;
                    nextDivision.Save();
                }
            }
        }
        
        // The current division is saved only when a track status changed. The next division was
        // already saved above.
        if (changed) {
            div.Save();
        }
        return unlocks;
    }
    
    /// <summary>
    /// Sums the track counts of the loaded list and, unlike totalNumberOfTracks, never triggers a
    /// load.
    /// </summary>
    public int 
    NumTracks {
        get {
            int num = 0;
            foreach (DivisionDescriptor div in divisions) {
                num += div.tracks.Count;
            }
            return num;
        }
    }
    
    public int 
    NumDivisions {
        get {
            return divisions.Count;
        }
    }
    
    /// <summary>
    /// True when every non-bonus track in every division is completed. Bonus tracks are not
    /// required, and an empty list returns true.
    /// </summary>
    public bool 
    IsGameWon() {
        foreach (DivisionDescriptor div in divisions) {
            if (div.tracks.Exists(t => (!t.bonusTrack && !t.completed))) {
                return false;
            }
        }
    
        return true;
    }

    public void
    CountCompletedTracks(out int numCompleted, out int numAced) {
        numCompleted = numAced = 0;
        for (int i = 0; i < divisions.Count; ++i) {
            int thisNumComplete, thisNumAced;
            divisions[i].CountCompletedTracks(out thisNumComplete, out thisNumAced);
            numCompleted += thisNumComplete;
            numAced += thisNumAced;
        }
    }
    
    public void
    CountTrackStatus(out int numUnlocked, out int numCompleted, out int numAced) {
        numUnlocked = numCompleted = numAced = 0;
        for (int i = 0; i < divisions.Count; ++i) {
            int thisNumUnlocked, thisNumComplete, thisNumAced;
            divisions[i].CountTrackStatus(out thisNumUnlocked, out thisNumComplete, out thisNumAced);
            numUnlocked += thisNumUnlocked;
            numCompleted += thisNumComplete;
            numAced += thisNumAced;
        }
    }
    
    /// <summary>
    /// Marks the division unlocked and unlocks up to its first three tracks, which are the common
    /// tracks of its first set.
    /// </summary>
    private void UnlockDivision(DivisionDescriptor division) {
        division.unlocked = true;
        for (int i = 0; i < 3 &&
                        i < division.tracks.Count;
                        ++i) {
            TrackDescriptor track = division.tracks[i];
            if (!track.unlocked) {
                track.status = TrackDescriptor.Status.Unlocked;
            }
        }
    }
}
