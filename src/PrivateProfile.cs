/*
 * Keeps the player's private progress, rewards, rating-prompt state and event sign-up in a
 * singleton that lives across scenes. Init loads the save file and registers with the
 * Synchronizer. Changes go through UpdateModificationDateAndSave, which stamps a modification date
 * and rewrites the whole file. AsDictionary writes two versioned sections plus any unrecognized
 * top-level keys, and Load reads them back. Merge folds a server copy in field by field, mostly
 * keeping the larger or earlier value, and reports a conflict where local data is ahead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Drasania.Net;

public class PrivateProfile: MonoSingleton<PrivateProfile>, Synchronizable
{
	public bool isNewUser { get; private set; }
	public int versionRated { get; private set; }

	/// <summary>
	/// Raises versionRated to at least the built-in constant. Calling it again once that value is
	/// reached changes nothing and does not save.
	/// </summary>
	public void CheckThisVersionAsRated() {
		int prevVersionRated = this.versionRated;
		this.versionRated = Mathf.Max(this.versionRated, 16973824);
		if (prevVersionRated != this.versionRated) {
			// Clear it if we have a new version, so that we
			// show it during the next win ourselves. But make
			// sure we don't show it twice in a row.
			this.rateUsShownNumberOfTimes = 0;
			UpdateModificationDateAndSave();
		}
	}

	/// <summary>
	/// Times the rate prompt has been shown; it is reset to zero when the rated version rises.
	/// </summary>
	public int rateUsShownNumberOfTimes { get; private set; }

	public void IncreaseTimesRateButtonHasBeenShown() {
		this.rateUsShownNumberOfTimes += 1;
		UpdateModificationDateAndSave();
	}

	/// <summary>
	/// Starts as the construction time; Load and Merge only ever move it earlier.
	/// </summary>
	public DateTime firstInstallDate = DateTime.Now;
	/// <summary>
	/// Stamped on each change and compared with the server copy's date in Merge. Load leaves it at
	/// DateTime.MinValue when no stored date exists.
	/// </summary>
	private DateTime modificationDate;

	private bool m_gameCompleted = false;
	/// <summary>
	/// Every assignment saves the file, even when the value is unchanged.
	/// </summary>
	public bool gameCompleted {
		get {
			return this.m_gameCompleted;
		}
		set {
			this.m_gameCompleted = value;
			UpdateModificationDateAndSave();
		}
	}
	public bool hasRedbullHelmetEquipped = false;
	public bool hasGoldenFrameEquipped = false;

	public bool gotFacebookRockets = false;
	public bool gotTwitterRockets = false;
	public bool gotGameCenterRockets = false;
	public bool gotGooglePlayRockets = false;

	public long numPlayedJamRounds = 0;
	public long? lastPlayedJamRound;
	public long totalJamAttempts = 0;

	public long premiumRoundsBought = 0;
	public long premiumRoundsFree = 0;

	public string eventEmail;
	public string lastOptedEvent;

	public Attempts attempts {
		get {
			return m_attempts;
		}
	}
	
	private Attempts m_attempts = new Attempts ();

	/// <summary>
	/// Only the keys matter. HasSeen checks key presence, so the stored value (1 from DidSee, true
	/// from Merge) makes no difference.
	/// </summary>
	private MutableDictionary hasSeenDict = new MutableDictionary ();
	
	/// <summary>
	/// Top-level save keys other than the two version sections, kept so that AsDictionary writes
	/// them back unchanged.
	/// </summary>
	private Dictionary<string, object> unknownData = new Dictionary<string, object> ();

	public bool HasSeen (string what)
	{
		return hasSeenDict.HasKey(what);
	}

	/// <summary>
	/// Saves on every call, even if the key was already present.
	/// </summary>
	public void DidSee (string what)
	{
		this.hasSeenDict[what] = 1;
		UpdateModificationDateAndSave ();
	}

	/// <summary>
	/// Load runs before registering, so the profile already holds its stored data when it is added
	/// to the Synchronizer.
	/// </summary>
	protected override void Init ()
	{
		Load ();
		MonoSingleton<Synchronizer>.instance.AddSynchronizeable (this);
		DontDestroyOnLoad (gameObject);
	}

	/// <summary>
	/// Skips unregistering when no Synchronizer instance exists.
	/// </summary>
	protected override void OnDestroy ()
	{
		if(MonoSingleton<Synchronizer>.hasInstance) {
			MonoSingleton<Synchronizer>.instance.RemoveSynchronizeable(this);
		}
		base.OnDestroy ();
	}

	/// <summary>
	/// Reads the save file into the fields. Any exception, for example from casting a stored value,
	/// stops reading at that point; fields already set keep their values, and the error is logged.
	/// </summary>
	private void Load ()
	{
		// Reset first, so a missing file or a missing stored date leaves the oldest possible
		// stamp.
		this.modificationDate = DateTime.MinValue;

		bool resaveNeeded = false;
		try {
			string path = GetSaveFilePath ();
			if (System.IO.File.Exists (path)) {
				Dictionary<string, object> data = LoadSaveData ();

				foreach (KeyValuePair<string, object> kv in data) {
					if (kv.Key == SAVE_FILE_VERSION1) {
						MutableDictionary v1Data = new MutableDictionary ((Dictionary<string, object>)kv.Value);

						if (v1Data.HasKey("firstInstallDate")) {
							long firstInstallDateRaw = (long)v1Data["firstInstallDate"];
							var d = new DateTime(firstInstallDateRaw);
							// Keeps the earlier of the stored date and the construction time.
							if (d < this.firstInstallDate) {
								this.firstInstallDate = d;
							}
						} else {
							// Saves lacking the install date are rewritten after loading, so the
							// date is stored from then on.
							resaveNeeded = true;
						}
						
						if (v1Data.HasKey("modification date")) {
							long modificationDateRaw = (long)v1Data["modification date"];
							this.modificationDate = new DateTime(modificationDateRaw);
						}

						if (v1Data.HasKey("attempts")) {
							this.attempts.ApplyDictionary((MutableDictionary)v1Data["attempts"]);
						}

						if (v1Data.HasKey("has seen")) {
							// A null stored section is replaced by an empty dictionary so that
							// HasSeen and DidSee keep working.
							this.hasSeenDict = (MutableDictionary)v1Data["has seen"] ?? new MutableDictionary();
						}


						this.m_gameCompleted = (bool)v1Data["game completed"];
						
						this.hasRedbullHelmetEquipped = (bool)v1Data["redbull helmet equipped"];
						this.hasGoldenFrameEquipped = (bool)v1Data["golden frame equipped"];

						this.gotFacebookRockets = (bool) v1Data["got facebook rockets"];
						this.gotTwitterRockets = (bool) v1Data["got twitter rockets"];
						this.gotGameCenterRockets = (bool) v1Data["got gamecenter rockets"];
						this.gotGooglePlayRockets = (bool) v1Data["got googleplay rockets"];
						
					} else if(kv.Key == SAVE_FILE_VERSION2) {
						MutableDictionary v2Data = new MutableDictionary ((Dictionary<string, object>)kv.Value);

						this.numPlayedJamRounds = (long) v2Data["num played jam rounds"];
						this.lastPlayedJamRound = (long?)v2Data["last played jam round"];
						this.totalJamAttempts = (long)v2Data["jam attempts"];

						this.versionRated = (int) v2Data["has rated version"];
						this.rateUsShownNumberOfTimes = (int) v2Data["num times rate-us has been shown"];

						this.premiumRoundsBought = (long) v2Data["premium bought"];
						this.premiumRoundsFree = (long) v2Data["premium free"];

						this.eventEmail = (string) v2Data["event email"];
						this.lastOptedEvent = (string) v2Data["last opted event"];
					} else {
						// We don't know this key, but keep it around
						// anyway so it won't be lost once we save the file
						// again.
						unknownData[kv.Key] = kv.Value;
					}
				}
			} else {
				// Only a missing file marks a new user; Merge clears the flag.
				this.isNewUser = true;
			}
		} catch (Exception exception) {
			Debug.LogError ("Failed to load player profile.");
			Debug.LogException (exception);
		}
		// Runs even if reading threw, since it sits outside the try.
		if (resaveNeeded) {
			Save ();
		}
	}
	
	
	public static string GetSaveDirectoryPath ()
	{
		return System.IO.Path.Combine (Paths.DocumentsPath, "Progress");
	}


	/// <summary>
	/// The debug setting picks a plain JSON file or the encrypted one. These are separate files, so
	/// toggling the setting switches which save is used.
	/// </summary>
	public static string GetSaveFilePath ()
	{
		var useRawFile = DebugSettings.instance.useRawUserFiles;
		return System.IO.Path.Combine (GetSaveDirectoryPath (), useRawFile ? "private_profile.json" : "private_profile.msm2");
	}

	/// <summary>
	/// Uses the same format choice as GetSaveFilePath, so the two must stay in agreement.
	/// </summary>
	public static Dictionary<string, object> LoadSaveData ()
	{
		var path = GetSaveFilePath();
		var useRawFile = DebugSettings.instance.useRawUserFiles;
		return useRawFile ? JSON.LoadFromFile(path) : ZipUtil.LoadJSONEncrypted(path);
	}


	const string SAVE_FILE_VERSION1 = "version1";
	const string SAVE_FILE_VERSION2 = "version2";


	/// <summary>
	/// TimeSpan.Days drops the partial day: 1 day and 23 hours counts as 1.
	/// </summary>
	public int GetDaysSinceFirstInstall ()
	{
		return (DateTime.Now - this.firstInstallDate).Days;
	}

	/// <summary>
	/// Uses server time when available, so the stamp can be compared with the server copy's date in
	/// Merge.
	/// </summary>
	public void UpdateModificationDateAndSave ()
	{
		modificationDate = TimeUtil.serverTimeIfAvailable;
		Save ();
	}

	/// <summary>
	/// Counts a round only once. It must be newer than the last counted round (or none yet) and
	/// have at least one level with a positive score. Example: with last at 5, round 6 with one
	/// scored level sets last to 6, adds one and saves; round 6 again is ignored.
	/// </summary>
	public void UpdateLastPlayedJamRound(Drasania.Net.JamRound round) {
		if (lastPlayedJamRound == null || round.roundNumber > lastPlayedJamRound) {
			for (int i = 0; i < round.levels.Length; ++i) {
				if (round.levels[i].GetScore() > 0) {
					lastPlayedJamRound = round.roundNumber;
					++numPlayedJamRounds;
					UpdateModificationDateAndSave();
					return;
				}
			}
		}
	}

	/// <summary>
	/// Identifier reported through the Synchronizable interface; isPublic marks this data as
	/// private.
	/// </summary>
	public string identifier { get { return "private-profile"; } }

	public bool isPublic { get { return false; } }
	
	/// <summary>
	/// Builds the full save: dates as tick counts, has-seen as a copy of its table, then the
	/// unknown keys. Those never include the two version keys, because Load and Merge both filter
	/// them out, so they cannot overwrite the sections.
	/// </summary>
	public Dictionary<string, object> AsDictionary ()
	{
		Dictionary<string, object> v1 = new Dictionary<string, object> ();
		v1["modification date"] = modificationDate.Ticks;
		
		v1["game completed"] = this.m_gameCompleted;
		v1["redbull helmet equipped"] = hasRedbullHelmetEquipped;
		v1["golden frame equipped"] = hasGoldenFrameEquipped;

		v1["attempts"] = this.attempts.ToDictionary ();

		v1["has seen"] = new Dictionary<string, object>(hasSeenDict.hashtable);

		v1["firstInstallDate"] = this.firstInstallDate.Ticks;

		v1["got facebook rockets"] = gotFacebookRockets;
		v1["got twitter rockets"] = gotTwitterRockets;
		v1["got gamecenter rockets"] = gotGameCenterRockets;
		v1["got googleplay rockets"] = gotGooglePlayRockets;

		Dictionary<string, object> v2 = new Dictionary<string, object> () {
			{"num played jam rounds", this.numPlayedJamRounds},
			{"last played jam round", this.lastPlayedJamRound},
			{"jam attempts", this.totalJamAttempts	},
			{"has rated version", this.versionRated},
			{"num times rate-us has been shown", this.rateUsShownNumberOfTimes},
			{"premium bought", this.premiumRoundsBought},
			{"premium free", this.premiumRoundsFree},
			{"event email", this.eventEmail},
			{"last opted event", this.lastOptedEvent},
		};

		Dictionary<string, object> data = new Dictionary<string, object> ();
		data[SAVE_FILE_VERSION1] = v1;
		data[SAVE_FILE_VERSION2] = v2;
		foreach (var kv in unknownData) {
			data[kv.Key] = kv.Value;
		}
		return data;
	}

	public void FromDictionary (Dictionary<string, object> dict)
	{}

	/// <summary>
	/// Creates the directory if needed, then writes the whole dictionary in the format the debug
	/// flag selects.
	/// </summary>
	public void Save ()
	{
		System.IO.Directory.CreateDirectory (GetSaveDirectoryPath ());

		var useRawFile = DebugSettings.instance.useRawUserFiles;
		if (useRawFile) {
			new MutableDictionary (AsDictionary ()).SaveToFile (GetSaveFilePath ());
		} else {
			ZipUtil.SaveJSONEncrypted (AsDictionary (), GetSaveFilePath ());
		}
	}

	/// <summary>
	/// Folds a server copy into this profile and returns true when some local value is ahead of the
	/// server's. The version1 section is required and version2 is optional.
	/// </summary>
	public bool Merge (Dictionary<string, object> server)
	{
		bool conflict = false;
		this.isNewUser = false;

		Dictionary<string, object> v1 = server.GetRequiredValue<Dictionary<string,object>>(SAVE_FILE_VERSION1);
		MutableDictionary d = new MutableDictionary (v1);
		// A missing server date defaults to DateTime.MaxValue, the latest possible time.
		long modificationDateRaw = d["modification date"].WithDefault (DateTime.MaxValue.Ticks);
		var modificationDateOnServer = new DateTime(modificationDateRaw);
		// Equipment flags follow whichever copy is newer. A newer local copy with a different date
		// counts as a conflict.
		if (!SyncUtil.IsLocalNewerThanServer (this.modificationDate, modificationDateOnServer)) {
			this.hasRedbullHelmetEquipped = (bool) d["redbull helmet equipped"];
			this.hasGoldenFrameEquipped = (bool) d["golden frame equipped"];
		} else if (this.modificationDate != modificationDateOnServer) {
			conflict = true;
		}

		// Has-seen is merged as a union: every server key is added locally and nothing is removed.
		MutableDictionary hasSeenMerge = (MutableDictionary)d["has seen"];
		if (hasSeenMerge != null) {
			foreach (var key in hasSeenMerge.Keys) {
				this.hasSeenDict[key] = true;
			}
		}

		// A missing server date defaults to now, and the earlier of the two dates is kept.
		long firstInstallDateRaw = d["firstInstallDate"].WithDefault(DateTime.Now.Ticks);
		var firstInstallDateOnServer = new DateTime(firstInstallDateRaw);
		if (firstInstallDateOnServer < this.firstInstallDate) {
			this.firstInstallDate = firstInstallDateOnServer;
		}

		// Completion is never undone by a merge, and setting it through the property saves the
		// file.
		if ((bool)d["game completed"]) {
			gameCompleted = true;
		}

		// Reward flags are ORed, so a reward earned on either copy is kept.
		this.gotFacebookRockets = this.gotFacebookRockets || (bool) d["got facebook rockets"];
		this.gotTwitterRockets = this.gotTwitterRockets || (bool) d["got twitter rockets"];
		this.gotGameCenterRockets = this.gotGameCenterRockets || (bool) d["got gamecenter rockets"];
		this.gotGooglePlayRockets = this.gotGooglePlayRockets || (bool) d["got googleplay rockets"];

		Dictionary<string, object> v2 = server.GetValue<Dictionary<string, object>>(SAVE_FILE_VERSION2, null);
		if (v2 != null) {
			d = new MutableDictionary(v2);
			// Each counter below keeps the larger value. If the local value is larger it stays and
			// a conflict is flagged; otherwise the server value is taken. For example, local 7 and
			// server 5 keeps 7 and returns true.
			long numPlayedJamRoundsOnServer = (long)d["num played jam rounds"];
			long? lastPlayedJamRoundOnServer = (long?)d["last played jam round"];
			long totalJamAttemptsOnServer = (long) d["jam attempts"];
			long premiumRoundsBoughtOnServer = (long) d["premium bought"];
			long premiumRoundsFreeOnServer = (long) d["premium free"];
			string eventEmailOnServer = (string) d["event email"];
			string lastOptedEventOnServer = (string) d["last opted event"];

			// The local jam round count takes the server value when the server's count is
			// higher.
			if (numPlayedJamRounds > numPlayedJamRoundsOnServer) {
				conflict = true;
			} else {
				numPlayedJamRounds = numPlayedJamRoundsOnServer;
			}
			// A local last round is kept, and flagged as a conflict, when the server has none or
			// an older one. Otherwise the server's round is taken, including when both are null.
			if (this.lastPlayedJamRound != null) {
				if (lastPlayedJamRoundOnServer == null || this.lastPlayedJamRound > lastPlayedJamRoundOnServer) {
					conflict = true;
				} else {
					lastPlayedJamRound = lastPlayedJamRoundOnServer;
				}
			} else {
				lastPlayedJamRound = lastPlayedJamRoundOnServer;
			}


			// Missing rate-us values default to 0.
			var versionRatedOnServer = d["has rated version"].WithDefault(0);
			var rateUsShownNumberOfTimesOnServer = d["num times rate-us has been shown"].WithDefault(0);
			if (versionRatedOnServer > this.versionRated) {
				// The version number have been increased. Use
				// exact number of times shown to ensure we don't
				// neither show it twice in a row, nor never.
				this.versionRated = versionRatedOnServer;
				this.rateUsShownNumberOfTimes = rateUsShownNumberOfTimesOnServer;
			} else {
				// No version change; So use max number.
				this.rateUsShownNumberOfTimes = Mathf.Max(this.rateUsShownNumberOfTimes, rateUsShownNumberOfTimesOnServer);
			}

			if (totalJamAttempts > totalJamAttemptsOnServer) {
				conflict = true;
			} else {
				totalJamAttempts = totalJamAttemptsOnServer;
			}

			if (premiumRoundsBought > premiumRoundsBoughtOnServer) {
				conflict = true;
			} else {
				premiumRoundsBought = premiumRoundsBoughtOnServer;
			}

			if (premiumRoundsFree > premiumRoundsFreeOnServer) {
				conflict = true;
			} else {
				premiumRoundsFree = premiumRoundsFreeOnServer;
			}

			// Event email and last opted event come from the server only when the server copy is
			// not older and the value is non-empty, so an empty server value never clears a local
			// one.
			if (!SyncUtil.IsLocalNewerThanServer(modificationDate, modificationDateOnServer)) {
				if (!string.IsNullOrEmpty(eventEmailOnServer)) {
					eventEmail = eventEmailOnServer;
				}
				if (!string.IsNullOrEmpty(lastOptedEventOnServer)) {
					lastOptedEvent = lastOptedEventOnServer;
				}
			}
		}

		// Unknown server sections replace local ones with the same key.
		foreach (var kv in server) {
			if (kv.Key != SAVE_FILE_VERSION1 && kv.Key != SAVE_FILE_VERSION2) {
				unknownData[kv.Key] = kv.Value;
			}
		}

		return conflict;
	}

	/// <summary>
	/// Deletes the save file and reloads, which then finds no file and marks the user as new. Any
	/// exception is silently ignored.
	/// </summary>
	public void Wipe() {
		try {
			System.IO.File.Delete(GetSaveFilePath());
			Load ();
		} catch {}
	}
}
