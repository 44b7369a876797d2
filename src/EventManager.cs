/*
 * Tracks events fetched through CachedEvent, downloads each event's image files, and packs its
 * atlas images into one texture with a sprite list. Three dictionaries share one key per tracked
 * event: its id, or "current" for the current event while that has no existing event. Poll drives
 * the work: it refreshes each cache, applies updates that listener callbacks queued, and moves
 * downloads forward one WWW request at a time. Atlas sources are deleted once packed into
 * atlas.png and atlas.json, so later loads read the atlas from those two files. Scene changes
 * decide when atlas GameObjects are destroyed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Drasania.Net;
using UnityEngine;

public class EventManager : Pollable
{
	/// <summary>
	/// One pending file. The head of downloadQueue is the one the active WWW fetches, and the same
	/// instance stays in its event's EventData.downloads until it is written to path.
	/// </summary>
	class FileDownload {
		public string eventId;
		public string name;
		public string url;
		public string path;

		public FileDownload(string eventId, string name, string url, string path)
		{
			this.eventId = eventId;
			this.name = name;
			this.url = url;
			this.path = path;
		}
	}

	/// <summary>
	/// Per-event runtime state, kept under the same key as the event's CachedEvent and listener.
	/// </summary>
	class EventData {
		public UIAtlas atlas;

		public enum SceneChangeAction {
			/// <summary>
			/// Unity will destroy the atlas when a new scene is loaded
			/// </summary>
			UnitysDefault,
			/// <summary>
			/// Keeps the atlas in the next scene
			/// </summary>
			DontDestroy,
			/// <summary>
			/// Destroys the kept atlas in the next-next scene
			/// </summary>
			Destroy,
		}
		/// <summary>
		/// OnLoadNewScene runs the cycle: DontDestroy survives one scene load and becomes Destroy,
		/// which is destroyed at the following load. UnitysDefault just drops the reference.
		/// </summary>
		public SceneChangeAction atlasSceneChangeAction;

		/// <summary>
		/// Textures built by GetTexture, keyed by file name; cleared on each scene load.
		/// </summary>
		public Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();
		/// <summary>
		/// Downloads queued for this event and not yet written; the event only counts as fully
		/// loaded when this list is empty.
		/// </summary>
		public List<FileDownload> downloads = new List<FileDownload>();
	}

	/// <summary>
	/// Minimum gap before moving one failed download back to downloadQueue, so a server outage
	/// costs about one request every ten seconds.
	/// </summary>
	const float retryDownloadAfterSeconds = 10f;

	/// <summary>
	/// Key for the current event while it has no existing event; AddEvent and UpdateEvent swap it
	/// for the real id once one exists.
	/// </summary>
	const string currentEventKey = "current";

	/// <summary>
	/// Keys must stay identical across these three dictionaries, because Poll and the removal code
	/// index one dictionary with keys taken from another.
	/// </summary>
	private Dictionary<string, CachedEvent> cachedEvents = new Dictionary<string, CachedEvent>();
	private Dictionary<string, FileCacheListener> fileCacheListeners = new Dictionary<string, FileCacheListener>();
	private Dictionary<string, EventData> eventDataDict = new Dictionary<string, EventData>();

	/// <summary>
	/// Listener callbacks fill this during Poll's loop over cachedEvents, and it is drained after
	/// that loop. UpdateEvent re-keys cachedEvents, and changing a dictionary while iterating it
	/// throws.
	/// </summary>
	private List<CachedEvent> updatedEvents = new List<CachedEvent>();

	const string atlasFilename = "atlas.png";
	const string atlasJsonFilename = "atlas.json";

	private string[] atlasTextures;
	private string[] standaloneTextures;

	/// <summary>
	/// Only the head is in flight; it is dequeued when its WWW ends, so requests run in the order
	/// they were queued.
	/// </summary>
	private Queue<FileDownload> downloadQueue = new Queue<FileDownload>();	
	/// <summary>
	/// Downloads that errored or were queued as retries; Poll moves them back to downloadQueue one
	/// at a time.
	/// </summary>
	private Queue<FileDownload> failedDownloadsQueue = new Queue<FileDownload>();
	/// <summary>
	/// MinValue lets the next failed download move back at once; setting it to now holds retries
	/// off.
	/// </summary>
	private DateTime lastRedownloadTime = DateTime.MinValue;
	/// <summary>
	/// The single request in flight, always for downloadQueue's head, or null when idle.
	/// </summary>
	private WWW www;

	/// <summary>
	/// Atlases replaced by UpdateEvent, destroyed later by DestroyUnusedAtlases rather than at
	/// once.
	/// </summary>
	private List<UIAtlas> atlasesToDestroy = new List<UIAtlas>();

	public EventManager(string[] atlasTextures, string[] standaloneTextures)
	{
		this.atlasTextures = atlasTextures;
		this.standaloneTextures = standaloneTextures;

		// The current event is tracked from construction, so hasCurrentEvent and Poll can use
		// cachedCurrentEvent straight away.
		cachedCurrentEvent = new CachedEvent (cacheDirectory);
		AddEvent (currentEventKey, cachedCurrentEvent);
	}

	public CachedEvent cachedCurrentEvent {
		get;
		private set;
	}
	public bool hasCurrentEvent {
		get {
			var eventData = cachedCurrentEvent.Get();
			// False when Get gives null or the cached event has exists false.
			return eventData != null && eventData.exists;
		}
	}

	/// <summary>
	/// Creates the folder on every read, so callers can write into it directly.
	/// </summary>
	private static string cacheDirectory {
		get {
			var directory = Path.Combine (Paths.AppTemporaryDataPath, "Events");
			Directory.CreateDirectory (directory);
			return directory;
		}
	}

	private static string GetEventDirectory (string eventId)
	{
		// The quality text comes first, so each texture quality keeps its own files: quality q
		// with id "abc" gives folder "q-abc". Switching quality makes every file check look in a
		// different folder.
		var subDirectoryName = Platform.GetTextureQualityText() + '-' + Paths.RemoveInvalidCharacters(eventId);
		var directory = Path.Combine (cacheDirectory, subDirectoryName);
		Directory.CreateDirectory (directory);
		return directory;
	}

	private static string GetTextureCacheId (string eventId, string name)
	{
		return "eventId" + eventId + "|name" + name;
	}

	/// <summary>
	/// Returns the tracked cache for an id, or starts tracking a new one; a null or empty id gives
	/// null. The current event is keyed by its real id once it exists, so asking for that id
	/// returns cachedCurrentEvent rather than a second cache.
	/// </summary>
	public CachedEvent GetEvent (string eventId)
	{
		if (string.IsNullOrEmpty (eventId)) {
			return null;
		}

		CachedEvent cachedEvent;

		if (cachedEvents.TryGetValue (eventId, out cachedEvent)) {
			return cachedEvent;
		}

		cachedEvent = new CachedEvent (cacheDirectory, eventId);
		AddEvent (eventId, cachedEvent);

		return cachedEvent;
	}

	/// <summary>
	/// When no atlas object is held, this calls GetAtlas. That may create the atlas object or start
	/// downloads, so this check has side effects.
	/// </summary>
	public bool IsAllEventDataLoaded (Event evnt)
	{
		if (evnt == null || !evnt.exists) {
			return false;
		}

		EventData data = null;

		if (!eventDataDict.TryGetValue (evnt.id, out data) || data.downloads.Count > 0) {
			return false;
		}

		return data.atlas != null || GetAtlas (evnt) != null;
	}

	private void AddEvent (string id, CachedEvent cachedEvent)
	{
		// A current event loaded from disk with an existing event is keyed by its id at once, as
		// UpdateEvent would do, so GetEvent for that id finds it.
		if (id == currentEventKey && cachedEvent.HasItem()) {
			Event e = cachedEvent.Get();
			if (e.exists) {
				id = e.id;
			}
		}

		// Dictionary.Add throws if the id is already tracked, so only ids not yet in cachedEvents
		// may reach here.
		cachedEvents.Add (id, cachedEvent);
		eventDataDict.Add (id, new EventData ());

		// Files already on disk from an earlier run are kept; only missing ones are queued.
		if (cachedEvent.HasItem()) {
			DownloadMissingFiles (cachedEvent.Get (), false);
		}

		// The callback only records updated events, and UpdateEvent runs later from Poll. Retrying
		// is silent; any other non-success status is logged.
		fileCacheListeners.Add (id, new FileCacheListener(delegate (FileCacheFileStatus fileStatus, FileCacheStatus status, string errorMessage) {
			switch (status) {
			case FileCacheStatus.Retrying: {
				break;
			}
			case FileCacheStatus.Success: {
				if (fileStatus == FileCacheFileStatus.Updated) {
					updatedEvents.Add (cachedEvent);
				}
				break;
			}
			default: {
				Debug.LogWarning ("Event download failed! Status: " + status + "\nMessage: " + errorMessage);
				break;
			}
			}
		}));
	}

	/// <summary>
	/// Stops tracking every event except the current one and those whose existing event id is in
	/// exceptEventIds; a null list keeps only the current event. Returns whether any entry was
	/// removed.
	/// </summary>
	public bool ClearOldCachedEvents (string[] exceptEventIds = null)
	{
		List<string> removeKeys = new List<string>();

		foreach(KeyValuePair<string, CachedEvent> entry in cachedEvents) {
			var key = entry.Key;
			var evnt = entry.Value;

			// always keep the current event
			if (evnt == cachedCurrentEvent) {
				continue;
			}

			if (exceptEventIds != null) {
				var eventData = evnt.Get();

				// keep the excepted events
				if (eventData != null && eventData.exists && exceptEventIds.Contains (eventData.id)) {
					continue;
				}
			}

			removeKeys.Add (key);
			// Also dropped from pending updates, so Poll never runs UpdateEvent for an entry that
			// is no longer tracked.
			updatedEvents.Remove (evnt);
		}

		bool removedAnyEvents = false;

		// Removal happens in a second pass because entries can't be removed from cachedEvents
		// while it is being enumerated.
		foreach (string key in removeKeys) {
			EventData eventData = eventDataDict [key];

			if (eventData.atlas != null) {
				UnityEngine.Object.Destroy (eventData.atlas.gameObject);
			}

			cachedEvents.Remove (key);
			fileCacheListeners.Remove (key);
			eventDataDict.Remove (key);

			removedAnyEvents = true;
		}

		DestroyUnusedAtlases ();

		return removedAnyEvents;
	}

	/// <summary>
	/// Runs after the server sent a changed event. If the new id isn't tracked yet, the cache's old
	/// key is found by reference. The entry then moves to the new id, or to "current" for the
	/// current event without an event, or is dropped. Example: a current cache keyed "e1" now
	/// reports no event, so eventId is null, oldEventId is "e1", and all three entries move to
	/// "current".
	/// </summary>
	private void UpdateEvent (CachedEvent cachedEvent)
	{
		cachedEvent.updateCount++;

		Event evnt = cachedEvent.Get ();

		string eventId = evnt != null && evnt.exists ? evnt.id : null;
		string oldEventId = eventId;

		bool eventWasAlreadyTracked = eventId != null && cachedEvents.ContainsKey (eventId);

		if (!eventWasAlreadyTracked) {
			foreach (var entry in cachedEvents) {
				if (cachedEvent == entry.Value) {
					oldEventId = entry.Key;
					break;
				}
			}
		}

		EventData eventData = eventDataDict [oldEventId];

		if (eventData.atlas != null) {
			// The old atlas may still be on screen, so DestroyUnusedAtlases destroys it later.
			atlasesToDestroy.Add (eventData.atlas);
		}

		eventData.atlas = null;
		eventData.textures.Clear ();
		eventData.downloads.Clear ();

		if (eventId == null && cachedEvent == cachedCurrentEvent) {
			eventId = currentEventKey;
		}

		if (eventId != oldEventId) {
			FileCacheListener fcl = fileCacheListeners [oldEventId];

			cachedEvents.Remove (oldEventId);
			eventDataDict.Remove (oldEventId);
			fileCacheListeners.Remove (oldEventId);

			if (eventId != null) {
				cachedEvents.Add (eventId, cachedEvent);
				eventDataDict.Add (eventId, eventData);
				fileCacheListeners.Add (eventId, fcl);
			}
		}
		// if eventId is still null then the event no longer exists

		if (eventId != null) {
			// Old files are wiped and every recognised file is fetched again with overwrite, so no
			// image from the earlier version of the event is reused.
			Paths.DeleteFilesInFolder (GetEventDirectory (eventId));
			DownloadFiles (evnt, true, true, true, false);
		}
	}

	/// <summary>
	/// When the atlas files are missing, the missing atlas sources are queued along with missing
	/// standalone files. If nothing ends up pending for the event, the sources must already be on
	/// disk, so the atlas is built now.
	/// </summary>
	public void DownloadMissingFiles (Event evnt, bool isRetry)
	{
		if (evnt == null || !evnt.exists) {
			return;
		}

		EventData eventData = eventDataDict [evnt.id];
		bool hasAtlasFile = HasAtlasFile(evnt);

		DownloadFiles (evnt, !hasAtlasFile, true, false, isRetry);

		if (!hasAtlasFile && eventData.downloads.Count == 0) {
			BuildAtlas (evnt);
		}
	}

	/// <summary>
	/// Only names listed in atlasTextures or standaloneTextures are fetched; the flags choose which
	/// group, and existing files are skipped unless overwriteExisting is set.
	/// </summary>
	private void DownloadFiles (Event evnt, bool downloadAtlas, bool downloadStandalone, bool overwriteExisting, bool isRetry)
	{
		if (evnt == null || !evnt.exists) {
			return;
		}

		string directory = GetEventDirectory (evnt.id);

		for (int i = 0; i < evnt.files.Count; i++) {
			string name = evnt.files[i];

			bool isAtlasTexture = atlasTextures.Contains(name);
			bool isStandaloneTexture = standaloneTextures.Contains(name);

			// Ignore any file we don't recognize
			if (!isAtlasTexture && !isStandaloneTexture) {
				continue;
			}

			// Skip atlas and non-atlas downloads if we don't need them
			if (isAtlasTexture && !downloadAtlas) {
				continue;
			}
			if (isStandaloneTexture && !downloadStandalone) {
				continue;
			}

			// Never overwrite existing files, unless overwriteExisting is specified
			if (!overwriteExisting) {
				string path = Path.Combine(directory, name);
				if (File.Exists(path)) {
					continue;
				}
			}

			DownloadFile (evnt, name, isRetry);
		}
	}

	private void DownloadFile (Event evnt, string name, bool isRetry)
	{
		string eventDirectory = GetEventDirectory (evnt.id);
		string path = Path.Combine (eventDirectory, name);
		string textureQuality = Platform.GetTextureQualityText();

		string url;

		// File URLs are keyed by name, a dash, then the quality text, such as "jam_logo-" plus the
		// quality. A file with no such entry is not queued.
		if (evnt.fileUrls.TryGetValue (name + "-" + textureQuality, out url)) {
			AddDownload (new FileDownload (evnt.id, name, url, path), isRetry);
		}
	}

	private void AddDownload (FileDownload download, bool isRetry)
	{
		// Each event and name pair is queued at most once across both queues, so repeated calls
		// while files are missing add nothing.
		if (downloadQueue.Any (d => d.eventId == download.eventId && d.name == download.name)) {
			return;
		}

		if (failedDownloadsQueue.Any (d => d.eventId == download.eventId && d.name == download.name)) {
			return;
		}

		EventData eventData = eventDataDict [download.eventId];

		// Retries start in the failed queue and wait for Poll's throttle instead of running at
		// once.
		if (isRetry) {
			failedDownloadsQueue.Enqueue (download);
		} else {
			downloadQueue.Enqueue (download);
		}

		eventData.downloads.Add (download);
	}

	public void Poll()
	{
		if (cachedCurrentEvent.HasItem()) {
			var currentEvent = cachedCurrentEvent.Get();
			// An event that is past its end date by server time is marked out of date, so the
			// cache fetches the next current event.
			if (currentEvent.exists && currentEvent.endDate != null && currentEvent.endDate != null && TimeUtil.serverTimeIfAvailable > currentEvent.endDate.Value)
			{
				cachedCurrentEvent.MarkOutOfDate();
			}
		}

		foreach (KeyValuePair<string, CachedEvent> entry in cachedEvents) {
			FileCacheListener fileCacheListener = fileCacheListeners[entry.Key];

			// Refresh is handed the listener, whose Poll then delivers the status callbacks that
			// can fill updatedEvents.
			entry.Value.Refresh (fileCacheListener);
			entry.Value.Poll ();
			fileCacheListener.Poll ();
		}

		for (int i = 0; i < updatedEvents.Count; i++) {
			UpdateEvent (updatedEvents [i]);
		}
		updatedEvents.Clear ();

		UpdateWWW ();

		// At most one failed download moves back per retryDownloadAfterSeconds.
		if (failedDownloadsQueue.Count > 0 && !TimeUtil.IsUpToDate (DateTime.UtcNow, lastRedownloadTime, retryDownloadAfterSeconds)) {
			// Make sure we don't hammer the server with a million downloads if it goes down
			lastRedownloadTime = DateTime.UtcNow;

			var download = failedDownloadsQueue.Dequeue();
			downloadQueue.Enqueue (download);
		}
	}

	private void UpdateWWW ()
	{
		try {
			if (www != null) {
				// error is checked before isDone, so a finished request that has an error counts
				// as failed.
				string error = www.error;
				bool done = www.isDone;

				if (error != null) {
					Debug.LogWarning (error);

					// The failed head moves to the failed queue, and the next call starts the
					// following download.
					FileDownload download = downloadQueue.Dequeue();

					failedDownloadsQueue.Enqueue (download);
					www = null;
				} else if (done) {
					FileDownload download = downloadQueue.Dequeue();

					// A success resets the throttle, so the next failed download may retry at
					// once.
					lastRedownloadTime = DateTime.MinValue;

					FinishedFileDownload (download);
					www = null;
				}
			} else if (downloadQueue.Count > 0) {
				www = new WWW (downloadQueue.Peek().url);
			}
		} catch (Exception e) {
			// The head stays queued, so the next call starts a fresh request for it.
			www = null;

			BugReportUtil.SendReport ("EventManager_DownloadResource", "Failed to download resource", e);
		}
	}

	private void FinishedFileDownload (FileDownload download)
	{
		// Must run before www is cleared, since it reads the bytes of the finished request.
		File.WriteAllBytes (download.path, www.bytes);

		Event evnt = GetEvent (download.eventId).Get ();
		EventData eventData = eventDataDict [download.eventId];

		eventData.downloads.Remove (download);

		// When the event's last pending file lands and there are no atlas files, the sources are
		// packed now.
		if (eventData.downloads.Count == 0 && !HasAtlasFile (evnt)) {
			if (!BuildAtlas (evnt)) {
				if (failedDownloadsQueue.Count == 0) {
					/* We won't mark it as a recent failure, because the file didn't fail to download, the atlas failed to create
					 * However, we should still only try to redownload once, so we mark this particular failure time */
					lastRedownloadTime = DateTime.UtcNow;
				}

				// BuildAtlas deleted any source it couldn't read, so this queues just those again,
				// as retries.
				DownloadMissingFiles (evnt, true);
			}
		}
	}

	private bool HasAtlasFile (Event evnt)
	{
		string directory = GetEventDirectory (evnt.id);
		string imagePath = Path.Combine (directory, atlasFilename);
		string jsonPath = Path.Combine (directory, atlasJsonFilename);

		return File.Exists(imagePath) && File.Exists(jsonPath);
	}

	private bool HasAllStandaloneTextures (Event evnt)
	{
		string directory = GetEventDirectory (evnt.id);

		for (int i = 0; i < standaloneTextures.Length; i++) {
			string path = Path.Combine (directory, standaloneTextures[i]);

			if (!File.Exists(path)) {
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Loads every atlas source of the event that is listed in files and packs them into one
	/// texture no larger than maxSize. It then writes atlas.png and a JSON list of normalised
	/// sprite rects, and deletes the sources. Returns false when a source fails to load or any step
	/// throws.
	/// </summary>
	private bool BuildAtlas (Event evnt)
	{
		List<Texture2D> textures = new List<Texture2D> ();
		Texture2D atlasTex = null;
		try {
			// A device reporting 8192 packs into at most 4096; one reporting 512 still asks for
			// 1024.
			int maxSize = Mathf.Clamp (SystemInfo.maxTextureSize, 1024, 4096);
			string directory = GetEventDirectory (evnt.id);
			string imagePath = Path.Combine (directory, atlasFilename);
			string jsonPath = Path.Combine (directory, atlasJsonFilename);

			// No harm if the file doesn't exist
			Paths.DeleteSafely (imagePath);
			// With both old atlas files gone, a build that fails leaves HasAtlasFile false, so the
			// build is tried again later.
			Paths.DeleteSafely (jsonPath);

			MutableDictionary.Array sprites = new MutableDictionary.Array ();
			bool errorLoadingAnyImages = false;

			foreach (string name in evnt.files) {
				if (!atlasTextures.Contains (name)) {
					continue;
				}

				// A listed source missing from disk makes ReadAllBytes throw, and the catch
				// returns false.
				string path = Paths.Combine (directory, name);
				var tex = new Texture2D (1, 1, TextureFormat.ARGB32, false);

				if (tex.LoadImage (File.ReadAllBytes (path))) {
					textures.Add (tex);

					MutableDictionary sprite = new MutableDictionary ();

					sprite ["name"] = name;

					sprites.Add (sprite);
				} else {
					Debug.LogError ("Failed to load image " + path);
					UnityEngine.Object.Destroy (tex);
					// Deleting the unreadable source lets DownloadMissingFiles fetch it again,
					// since that path never re-fetches existing files.
					Paths.DeleteSafely (path);
					errorLoadingAnyImages = true;
				}
			}

			if (errorLoadingAnyImages) {
				return false;
			}

			atlasTex = new Texture2D (1, 1, TextureFormat.ARGB32, false);
			// Index i of rects matches index i of sprites, because both lists only grow together
			// on a successful load.
			Rect[] rects = atlasTex.PackTextures (textures.ToArray (), 1, maxSize, false);

			for (int i = 0; i < rects.Length; i++) {
				MutableDictionary sprite = (MutableDictionary)sprites [i];
				Rect rect = rects [i];

				sprite ["x"] = rect.x;
				// PackTextures gives rects measured from the bottom; this flips them to the top: y
				// 0.5 with height 0.25 becomes 1 − 0.5 − 0.25 = 0.25.
				sprite ["y"] = 1f - rect.y - rect.height;
				sprite ["w"] = rect.width;
				sprite ["h"] = rect.height;
			}

			File.WriteAllBytes (imagePath, atlasTex.EncodeToPNG ());

			MutableDictionary atlas = new MutableDictionary ();

			atlas ["sprites"] = sprites;

			atlas.SaveToFile (jsonPath);

			DeleteAtlasSourceImages (evnt);

			return true;
		} catch (Exception e) {
			Debug.LogException (e);

			return false;
		} finally {
			// The source and packed textures are only needed to write the files, so they are
			// destroyed whatever the outcome.
			for (int i = 0; i < textures.Count; i++) {
				UnityEngine.Object.Destroy (textures [i]);
			}
			if (atlasTex != null) {
				UnityEngine.Object.Destroy (atlasTex);
			}
		}
	}

	private void DeleteAtlasSourceImages (Event evnt)
	{
		string directory = GetEventDirectory (evnt.id);

		for (int i = 0; i < atlasTextures.Length; i++) {
			string path = Paths.Combine (directory, atlasTextures [i]);

			Paths.DeleteSafely (path);
		}
	}

	/// <summary>
	/// Returns null when the file is missing or unreadable. Both cases queue downloads; an
	/// unreadable file is deleted first and fetched again as a retry.
	/// </summary>
	private Texture2D BuildTexture (Event evnt, string name)
	{
		string directory = GetEventDirectory (evnt.id);
		string path = Path.Combine (directory, name);

		if (!File.Exists(path)) {
			DownloadMissingFiles (evnt, false);
			return null;
		}

		var tex = new Texture2D (1, 1, TextureFormat.ARGB32, false);
		try {
			if (!tex.LoadImage (File.ReadAllBytes (path))) {
				throw new Exception("Failed to load image " + path);
			}
		} catch (Exception e) {
			Debug.LogException (e);
			Paths.DeleteSafely (path);
			DownloadMissingFiles (evnt, true);
			return null;
		}

		return tex;
	}

	public Texture2D GetTexture (Event evnt, string name)
	{
		if (evnt == null || !evnt.exists) {
			return null;
		}

		EventData eventData = null;

		if (!eventDataDict.TryGetValue (evnt.id, out eventData)) {
			return null;
		}

		Texture2D texture = null;

		// Built textures are reused until the next scene load or DiscardAllTextures clears the
		// map.
		if (eventData.textures.TryGetValue (name, out texture)) {
			return texture;
		}

		if ((texture = BuildTexture (evnt, name)) != null) {
			eventData.textures.Add (name, texture);
		}

		return texture;
	}

	/// <summary>
	/// The event's atlas, made on first use from the atlas files BuildAtlas saved and kept until
	/// the scene changes (see OnLoadNewScene). Returns null for an unknown event, and while the atlas
	/// files are missing, in which case their download (or the build) is started; callers are
	/// expected to ask again later. Unreadable atlas files are deleted and made again.
	/// </summary>
	public UIAtlas GetAtlas (Event evnt)
	{
		if (evnt == null || !evnt.exists) {
			return null;
		}

		EventData eventData = null;

		if (!eventDataDict.TryGetValue (evnt.id, out eventData)) {
			return null;
		}

		if (eventData.atlas != null) {
			return eventData.atlas;
		}

		if (!HasAtlasFile (evnt)) {
			DownloadMissingFiles (evnt, false);
			return null;
		}

		string directory = GetEventDirectory (evnt.id);
		string imagePath = Path.Combine (directory, atlasFilename);
		string jsonPath = Path.Combine (directory, atlasJsonFilename);

		try {
			var tex = new Texture2D (1, 1, TextureFormat.ARGB32, false);
			if (!tex.LoadImage (File.ReadAllBytes (imagePath))) {
				throw new Exception("Failed to load image " + imagePath);
			}

			// Reads the sprite list BuildAtlas wrote, whose rects are fractions of the atlas.
			MutableDictionary atlasInfo = new MutableDictionary (jsonPath);
			MutableDictionary.Array sprites = (MutableDictionary.Array)atlasInfo ["sprites"];
			List<UISpriteData> spriteList = new List<UISpriteData> ();

			for (int i = 0; i < sprites.Count; i++) {
				MutableDictionary sprite = (MutableDictionary)sprites [i];
				UISpriteData spriteData = new UISpriteData ();

				// The saved rects are fractions of the atlas measured from the top, as sprite data
				// is, but sprite data is in pixels: x 0.25 on a 1024 wide atlas is pixel 256.
				spriteData.name = sprite ["name"];
				spriteData.x = Mathf.RoundToInt ((float)sprite ["x"] * tex.width);
				spriteData.y = Mathf.RoundToInt ((float)sprite ["y"] * tex.height);
				spriteData.width = Mathf.RoundToInt ((float)sprite ["w"] * tex.width);
				spriteData.height = Mathf.RoundToInt ((float)sprite ["h"] * tex.height);

				spriteList.Add (spriteData);
			}

			Material material = new Material (Shader.Find ("Unlit/Transparent Colored"));
			material.mainTexture = tex;

			// A scene object of its own, so that it goes with the scene unless KeepAtlasInNextScene
			// is asked for.
			GameObject atlasObject = new GameObject ("EventAtlas " + evnt.id);
			UIAtlas atlas = atlasObject.AddComponent<UIAtlas> ();
			atlas.spriteMaterial = material;
			atlas.spriteList = spriteList;

			eventData.atlas = atlas;
			eventData.atlasSceneChangeAction = EventData.SceneChangeAction.UnitysDefault;

			return atlas;
		} catch (Exception e) {
			Debug.LogException (e);

			// Without the atlas files the sources are fetched again and the atlas is rebuilt.
			Paths.DeleteSafely (imagePath);
			Paths.DeleteSafely (jsonPath);
			DownloadMissingFiles (evnt, true);

			return null;
		}
	}

	public UIAtlas GetCurrentAtlas ()
	{
		var currentEvent = cachedCurrentEvent.Get ();

		return GetAtlas (currentEvent);
	}

	/// <summary>
	/// Only marks an atlas that already exists, so call it after GetAtlas has returned one and
	/// before the scene changes.
	/// </summary>
	public void KeepAtlasInNextScene (Event evnt)
	{
		if (evnt == null || !evnt.exists) {
			return;
		}

		EventData eventData = null;

		if (!eventDataDict.TryGetValue (evnt.id, out eventData)) {
			return;
		}

		if (eventData.atlas != null) {
			eventData.atlasSceneChangeAction = EventData.SceneChangeAction.DontDestroy;
		}
	}

	/// <summary>
	/// Call on each scene load. Destroys atlases that updates replaced, steps each held atlas
	/// through its scene-change cycle, and drops cached textures.
	/// </summary>
	public void OnLoadNewScene ()
	{
		DestroyUnusedAtlases ();

		foreach (KeyValuePair<string, CachedEvent> entry in cachedEvents) {
			CachedEvent cachedEvent = entry.Value;
			Event evnt = cachedEvent.Get ();

			if (evnt == null || !evnt.exists) {
				continue;
			}

			// Existing events are keyed by their id, so this lookup matches.
			EventData eventData = eventDataDict [evnt.id];

			if (eventData.atlas != null) {
				if (eventData.atlasSceneChangeAction == EventData.SceneChangeAction.DontDestroy) {
					// Detaching keeps the object past this load; it is destroyed at the next one.
					UnityEngine.Object.DontDestroyOnLoad (eventData.atlas.gameObject);
					eventData.atlasSceneChangeAction = EventData.SceneChangeAction.Destroy;
				} else {
					if (eventData.atlasSceneChangeAction == EventData.SceneChangeAction.Destroy) {
						UnityEngine.Object.Destroy (eventData.atlas.gameObject);
						eventData.atlasSceneChangeAction = EventData.SceneChangeAction.UnitysDefault;
					}

					eventData.atlas = null;
				}
			}

			eventData.textures.Clear ();
		}
	}

	/// <summary>
	/// Destroys every held atlas now, whatever its scene-change state, and forgets built textures;
	/// later GetAtlas and GetTexture calls rebuild them from disk.
	/// </summary>
	public void DiscardAllTextures()
	{
		foreach (KeyValuePair<string, CachedEvent> entry in cachedEvents) {
			CachedEvent cachedEvent = entry.Value;
			Event evnt = cachedEvent.Get ();

			if (evnt == null || !evnt.exists) {
				continue;
			}

			EventData eventData = eventDataDict [evnt.id];

			if (eventData.atlas != null) {
				UnityEngine.Object.Destroy (eventData.atlas.gameObject);
				eventData.atlasSceneChangeAction = EventData.SceneChangeAction.UnitysDefault;
				eventData.atlas = null;
			}

			eventData.textures.Clear ();
		}
	}

	/// <summary>
	/// Empties atlasesToDestroy, so each replaced atlas is destroyed once.
	/// </summary>
	private void DestroyUnusedAtlases ()
	{
		for (int i = 0; i < atlasesToDestroy.Count; i++) {
			UnityEngine.Object.Destroy (atlasesToDestroy[i].gameObject);
		}

		atlasesToDestroy.Clear ();
	}
}
