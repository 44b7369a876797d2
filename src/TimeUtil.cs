/*
 * Keeps an estimate of server time built from one server reading plus local elapsed time.
 * PollServerTime is meant to be called repeatedly. It sends a "getservertime" request when no sync
 * has happened yet, when the last sync is over two minutes old, or 30 seconds after a failed
 * request, and it pumps the client while a request is pending. SyncServerTime takes server epoch
 * milliseconds and pairs them with the realtime clock. Load restores a saved reading so that time
 * spent closed can be added before the next sync.
 */
using UnityEngine;
using System.Collections;
using Drasania.Net;
using System;
using System.Collections.Generic;

using Hashtable = System.Collections.Hashtable;
using HashtableArray = System.Collections.ArrayList;

public static class TimeUtil {
	const float ServerTimeRefreshSeconds = 60 * 2;
	const float ServerTimeRetrySeconds = 30;

	public static DateTime? lastServerTime { get; private set; }
	/// <summary>
	/// After a sync, this is the server reading plus realtime elapsed since. After only Load, it
	/// also adds the closed duration. Otherwise it uses the local UTC clock.
	/// </summary>
	public static DateTime serverTimeIfAvailable {
		get {
			if (lastServerTime.HasValue) {
				var sinceSync = Time.realtimeSinceStartup - realtimeAtServerSync;
				if (didSyncServerTime) {
					return lastServerTime.Value.AddSeconds(sinceSync);
				} else if(millisecondsWhileClosed.HasValue) {
					return lastServerTime.Value.AddSeconds(sinceSync).AddMilliseconds(millisecondsWhileClosed.Value);
				}
			}
			return DateTime.UtcNow;
		}
	}
	/// <summary>
	/// Stays null until SyncServerTime has run in this session, so callers can tell a real sync
	/// from an estimate.
	/// </summary>
	public static DateTime? serverTimeAccurate {
		get {
			if (didSyncServerTime) {
				float sinceSync = Time.realtimeSinceStartup - realtimeAtServerSync;
				return lastServerTime.Value.AddSeconds(sinceSync);
			} else {
				return null;
			}
		}
	}

	/// <summary>
	/// Time.realtimeSinceStartup at the moment lastServerTime was taken, used to advance it.
	/// </summary>
	internal static float realtimeAtServerSync = 0;

	static Drasania.Net.Client client = null;
	static Drasania.Net.TNRequestHandler.TNResponseDelegate pk;
	static long serverMillisecondsOffsetLastSave = 0;
	static bool didSyncServerTime = false;
	static double? millisecondsWhileClosed = null;

	internal static readonly DateTime baseTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	/// <summary>
	/// True only when now is in [lastUptime, lastUptime + staleAfterSeconds). For example, with a
	/// 30-second window from 12:00:00, 12:00:29 passes but 12:00:30 fails, and a now earlier than
	/// lastUptime also fails.
	/// </summary>
	public static bool IsUpToDate(DateTime now, DateTime lastUptime, float staleAfterSeconds) {
		return now < lastUptime.AddSeconds(staleAfterSeconds) && now >= lastUptime;
	}

	public static void SyncServerTime(long ms) {
		lastSyncFailed = false;
		lastServerTime = baseTime.AddMilliseconds(ms);
		realtimeAtServerSync = Time.realtimeSinceStartup;
		didSyncServerTime = true;
		// Writes to disk on the first sync, or when the reading moved over 20 s since the last
		// save. For example, 1,000,000 then 1,015,000 skips the save.
		if (serverMillisecondsOffsetLastSave == 0 || ms - serverMillisecondsOffsetLastSave > 20000) {
			serverMillisecondsOffsetLastSave = ms;
			Save();
		}
	}

	static bool isRequestingServerTime = false;
	static DateTime lastSyncRetryTime = DateTime.MinValue;
	static bool lastSyncFailed = false;
	public static void PollServerTime() {
		if (isRequestingServerTime) {
			client.Poll();
		} else {
			if (lastSyncFailed) {
				if (!IsUpToDate(DateTime.UtcNow, lastSyncRetryTime, ServerTimeRetrySeconds)) {
					RequestServerTime();
				}
			} else {
				float sinceSync = Time.realtimeSinceStartup - realtimeAtServerSync;
				if (sinceSync > ServerTimeRefreshSeconds || !didSyncServerTime) {
					RequestServerTime();
				}
			}
		}
	}

	static void RequestServerTime() {
		lastSyncRetryTime = DateTime.UtcNow;
		isRequestingServerTime = true;
		client = client ?? MonoSingleton<TurboNet>.instance.InstantiateClient();
		var ser = new Dictionary<string, object>(); 
		
		// Only clears the pending flag and records failure, so PollServerTime waits 30 s from
		// lastSyncRetryTime before asking again.
		client.SendRequest("getservertime", ser, (IDictionary<string, object> responseData, bool success, Drasania.Net.ResponseStatus status) => {
			isRequestingServerTime = false;
			if (!success) {
				lastSyncFailed = true;
			}
		});
	}

	static string savePath {
		get {
			return DebugSettings.instance.useRawUserFiles
				? Paths.Combine(Paths.DocumentsPath, "tu.json")
				: Paths.Combine(Paths.DocumentsPath, "tu.msm2");
		}
	}
	/// <summary>
	/// Needs lastServerTime set. It stores the local and server ticks together so Load can measure
	/// how long the app was closed.
	/// </summary>
	static void Save() {
		var ms = new MutableDictionary();
		ms["localTick"] = DateTime.UtcNow.Ticks;
		ms["serverTick"] = lastServerTime.Value.Ticks;
		if (DebugSettings.instance.useRawUserFiles) {
			ms.SaveToFile(savePath);
		} else {
			ZipUtil.SaveJSONEncrypted(ms.hashtable, savePath);
		}
	}
	public static void Load() {
		MutableDictionary ms = null;
		if (System.IO.File.Exists(savePath)) {
			try {
				if (DebugSettings.instance.useRawUserFiles) {
					ms = new MutableDictionary(savePath);
				} else {
					ms = new MutableDictionary(ZipUtil.LoadJSONEncrypted(savePath));
				}
			} catch (Exception e) {
				Debug.LogException(e);
			}
		}
		// A missing or unreadable file leaves the in-memory state unchanged.
		if (ms == null) {
			return;
		}
		try {
			var localTime = new DateTime((long)ms["localTick"]);
			lastServerTime = new DateTime((long)ms["serverTick"]);
			var utcNow = DateTime.UtcNow;
			// If the local clock is now behind the saved local time, the closed span is unknown.
			// Clearing it makes serverTimeIfAvailable return UtcNow until a sync.
			if (localTime < utcNow) {
				millisecondsWhileClosed = (utcNow - localTime).TotalMilliseconds;
				// Restarts the elapsed count from now, because the closed span already covers the
				// time before this session.
				realtimeAtServerSync = Time.realtimeSinceStartup;
			} else {
				millisecondsWhileClosed = null;
				realtimeAtServerSync = 0;
			}
		} catch (Exception e) {
			Debug.LogException(e);
		}
	}
}
