/*
 * Keeps one server response cached on disk and in memory and refreshes it through a network
 * client. FileCached reads its file lazily on the first Get or HasItem. Refresh either answers
 * from the cache, reports a pending retry, or sends a request, and while a request is in flight
 * later callers only join its listener list. A FileCacheListener just records the outcome it is
 * handed and passes it to its callback on its next Poll, which also polls the cached item and so
 * drives the request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MiniJSON;
using UnityEngine;

namespace Drasania.Net
{

public class FileCacheListener : Pollable {
	public delegate void OnRefreshFinished(FileCacheFileStatus fileStatus, FileCacheStatus status, string errorMessage);

	OnRefreshFinished onRefreshFinished;
	internal IFileCached cachedItem;

	bool finished;
	FileCacheStatus status;
	FileCacheFileStatus fileStatus;
	string errorMessage;

	public FileCacheListener(OnRefreshFinished onRefreshFinished) {
		this.onRefreshFinished = onRefreshFinished;
		Clear();
	}
	
	internal void RefreshFinished(FileCacheFileStatus fileStatus, FileCacheStatus status, string errorMessage) {
		finished = true;
		this.status = status;
		this.fileStatus = fileStatus;
		this.errorMessage = errorMessage;
	}
	
	internal void Clear() {
		finished = false;
		status = FileCacheStatus.Success;
		fileStatus = FileCacheFileStatus.NoFile;
		errorMessage = null;
	}
	
	/// <summary>
	/// Polling the listener also advances its item's request. Once a result is delivered, the
	/// listener is detached and reset, so each refresh reports once.
	/// </summary>
	public void Poll() {
		if (cachedItem != null) {
			cachedItem.Poll();
		}
		
		if (finished) {
			cachedItem = null;
			
			if (onRefreshFinished != null) {
				onRefreshFinished.Invoke(fileStatus, status, errorMessage);
			}
			
			Clear();
		}
	}
}

/// <summary>
/// Equality decides whether a fresh response counts as Cached (same as the held item) or Updated.
/// </summary>
public abstract class CachedItem<T> : IEquatable<T> {
	public abstract bool Equals(T other);
}

public abstract class FileCached<Item> : IFileCached, Pollable where Item:CachedItem<Item> {
	
	protected float staleAfterSeconds;
	protected float retryAfterSeconds;

	Item item;
	
	FileCacheFileStatus fileStatus;
	
	Client client;

	protected Dictionary<string, object> requestParameters;
	bool lastRequestSucceeded = true;

	List<FileCacheListener> listeners;
	
	
	bool authenticated;
	bool encrypted;
	string filepath;
	string servletPath;
	bool didTryToLoadFile;
	/// <summary>
	/// Set by MarkOutOfDate and cleared by the next successful response; while it is set,
	/// isUpToDate is false whatever the save time.
	/// </summary>
	bool markedOutOfDate;
	
	
	public FileCached(FileCacheType type, string filepath, bool encrypted, bool authenticated, string servletPath) {
		this.encrypted = encrypted;
		this.filepath = filepath;
		this.servletPath = servletPath;
		this.authenticated = authenticated;
		
		retryAfterSeconds = 10;
		lastRequestTime = DateTime.MinValue;
		lastSaveTime = DateTime.MinValue;
		
		requestParameters = new Dictionary<string, object>();
		listeners = new List<FileCacheListener>();
	}

	public bool isUpToDate {
		get {
			return !markedOutOfDate && TimeUtil.IsUpToDate(DateTime.UtcNow, lastSaveTime, staleAfterSeconds);
		}
	}
	
	public DateTime lastRequestTime {
		get;
		private set;
	}
	
	public DateTime lastSaveTime {
		get;
		private set;
	}
	
	public bool HasItem() {
		TryToLoadFile();
		return item!=null;
	}
	
	public Item Get() {
		TryToLoadFile();
		return item;
	}
	
	public void MarkOutOfDate() {
		markedOutOfDate = true;
	}
	
	/// <summary>
	/// Checks in order: a request already in flight is joined; a fresh cache answers Success; after
	/// a failed request, a call within retryAfterSeconds of it answers Retrying; otherwise a
	/// request is sent. Direct answers go only to the given listener.
	/// </summary>
	public void Refresh(FileCacheListener listener = null) {
		if (client!=null) {
			RefreshNow(listener);
		} else if (isUpToDate) {
			NotifyListener(listener, FileCacheStatus.Success, null);
		} else if (!lastRequestSucceeded) {
			if (TimeUtil.IsUpToDate(DateTime.UtcNow, lastRequestTime, retryAfterSeconds)) {
				NotifyListener(listener, FileCacheStatus.Retrying, null);
			} else {
				RefreshNow(listener);
			}
		} else {
			RefreshNow(listener);
		}
	}

	public void RefreshNow(FileCacheListener listener = null) {
		// A listener attached to another item is moved here, so at most one item notifies it; a
		// listener already attached here is not added again.
		if (listener!=null && listener.cachedItem!=this) {
			if (listener.cachedItem != null) {
				listener.cachedItem.RemoveListener(listener);
			}
			listeners.Add(listener);
			listener.cachedItem = this;
			listener.Clear();
		}
		if (client!=null) {
			return;
		}
		
		InstantiateClient();
		client.SendRequest(servletPath, requestParameters, new TNRequestHandler.TNResponseDelegate(OnRequestFinished));
		lastRequestTime = DateTime.UtcNow;
	}
	
	public void Poll() {
		if (client!=null) {
			client.Poll();
		}
	}
	
	private void OnRequestFinished(IDictionary<string, object> responseData, bool success, ResponseStatus responseStatus) {
		// Cleared first so every outcome, even a thrown exception, leaves no request marked in
		// flight and the next Refresh can send again.
		client = null;
		
		string errorMessage = null;
		if (success) {
			try {
				// Parsing and saving both run before item is replaced, so if either throws, the
				// old item stays and the catch sends the exception text to the failure path.
				Item newItem = CreateItemFromDictionary(responseData, null);
				SaveDictionary(responseData);
				
				if (newItem == null) {
					fileStatus = FileCacheFileStatus.NoFile;
				} else if (item!=null && newItem.Equals(item)) {
					fileStatus = FileCacheFileStatus.Cached;
				} else {
					fileStatus = FileCacheFileStatus.Updated;
				}
				
				item = newItem;
				markedOutOfDate = false;
				lastRequestSucceeded = true;
				
				OnUpdatedCached(newItem);
				
				NotifyListeners(FileCacheStatus.Success, null);
				// Listeners have already recorded Updated; lowering it to Cached makes a later
				// answer from the cache report Cached.
				if (fileStatus == FileCacheFileStatus.Updated) {
					fileStatus = FileCacheFileStatus.Cached;
				}
				
				return;
			} catch (Exception e) {
				Debug.LogException(e);
				errorMessage = e.ToString();
			}
		} else if (responseStatus == ResponseStatus.WWW_ERROR) {
			lastRequestSucceeded = false;
			NotifyListeners(FileCacheStatus.ConnectionFailed, null);
			return;
		}
		
		lastRequestSucceeded = false;
		
		// Message sources in order: the exception, the response's errorMessage key, its error key,
		// then a fixed fallback.
		if (errorMessage == null) {
			errorMessage = responseData.GetValue<string>("errorMessage", null);
		}
		if (errorMessage == null) {
			errorMessage = responseData.GetValue<string>("error", null);
		}
		if (errorMessage == null) {
			errorMessage = "Unknown error";
		}
		Debug.LogWarning("Failed to refresh cached file servletPath=" + servletPath + "\nfilepath=" + filepath + "\nresponseStatus=" + responseStatus + "\nerrorMessage=" + errorMessage);
		NotifyListeners(FileCacheStatus.Failure, errorMessage);
	}
	
	void SaveDictionary(IDictionary<string, object> requestData) {
		lastSaveTime = DateTime.UtcNow;
		
		var contents = new Dictionary<string, object>();
		// The file holds the raw response under request, the save time in ticks under date and
		// subclass data under additional. LoadDictionary reads these back, so the file's age
		// survives restarts.
		contents["request"] = requestData;
		contents["date"] = lastSaveTime.Ticks;
		contents["additional"] = GetAdditionalData();
		
		string directory = Path.GetDirectoryName(filepath);
		Directory.CreateDirectory(directory);
		if (encrypted) {
			ZipUtil.SaveJSONEncrypted(contents, filepath);
		} else {
			JSON.SaveToFile(filepath, contents);
		}
	}
		
	void LoadDictionary() {
		Dictionary<string, object> dict;
		if (encrypted) {
			dict = ZipUtil.LoadJSONEncrypted(filepath);
		} else {
			dict = JSON.LoadFromFile(filepath);
		}
		
		var requestData = dict.GetRequiredValue<Dictionary<string, object>>("request");
		var additionalData = dict.GetValue<Dictionary<string, object>>("additional", null);
		Item newItem = CreateItemFromDictionary(requestData, additionalData);
		
		if (newItem == null) {
			fileStatus = FileCacheFileStatus.NoFile;
		} else {
			fileStatus = FileCacheFileStatus.Cached;
		}
		
		long dateLong = dict.GetRequiredValue<long>("date");
		var lastUpdateDate = new DateTime(dateLong);
		
		lastSaveTime = lastUpdateDate;
		item = newItem;
	}
	
	void TryToLoadFile() {
		// The file is read at most once per instance, and not at all once an item has arrived from
		// the server.
		if (item != null || didTryToLoadFile) {
			return;
		}
		
		try {
			if (File.Exists(filepath)) {
				LoadDictionary();
			}
		} catch (Exception e) {
			Debug.LogError("Failed to load cached file " + filepath);
			Debug.LogException(e);
			// Any exception while reading deletes the file; the attempt still counts as made.
			Paths.DeleteSafely(filepath);
		}
		
		didTryToLoadFile = true;
	}

	protected abstract Item CreateItemFromDictionary(IDictionary<string, object> responseData, IDictionary<string, object> additionalData);
	
	protected virtual void OnUpdatedCached(Item item) {
	}
	
	protected virtual Dictionary<string, object> GetAdditionalData() {
		return null;
	}
	
	void InstantiateClient() {
		if (authenticated) {
			client = TurboNet.instance.InstantiateAuthenticatedClient();
		} else {
			client = TurboNet.instance.InstantiateClient();
		}
	}
	
	void NotifyListener(FileCacheListener listener, FileCacheStatus status, string errorMessage) {
		if (listener != null) {
			listener.RefreshFinished(fileStatus, status, errorMessage);
		}
	}
	
	void NotifyListeners(FileCacheStatus status, string errorMessage) {
		// The list is copied and cleared before notifying, so each registration gets one outcome
		// and a listener must go through Refresh again to hear the next.
		var listeners = this.listeners.ToArray();
		this.listeners.Clear();
		
		for (int i=0; i<listeners.Length; i++) {
			var listener = listeners[i];
			listener.RefreshFinished(fileStatus, status, errorMessage);
		}
	}
	
	public void RemoveListener(FileCacheListener listener) {
		listeners.Remove(listener);
	}
}

}
