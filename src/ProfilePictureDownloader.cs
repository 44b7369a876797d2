/*
 * Downloads Facebook profile pictures with a bounded number of WWW requests in flight, backed by
 * PNG files on disk and a small in-memory texture list shared by all instances. Download only
 * queues a Request. Each Poll moves queued requests into free slots, where FetchFacebookPicture
 * either returns a texture from memory at once or starts a WWW to the disk file or the Graph
 * picture URL. PollRequest then finishes each request through RequestSuccessful or RequestFailed,
 * which invoke its callbacks.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Drasania.Net;
using UnityEngine;

public class ProfilePictureDownloader : Pollable
{
	/// <summary>
	/// Caps how many requests Poll keeps in ongoingRequests, each with a WWW running.
	/// </summary>
	private int maxSimultaneousRequests = 2;
	
	private Queue<Request> waitingRequests = new Queue<Request>();
	private List<Request> ongoingRequests = new List<Request>();
	
	private class Request
	{
		public Action<Texture2D> onSuccess = null;
		public Action<string> onFailed = null;
		public string facebookId = null;
		public string twitterId = null;
		public WWW www = null;
		
		public Request(string facebookId, string twitterId, Action<Texture2D> onSuccess, Action<string> onFailed)
		{
			this.facebookId = facebookId;
			this.twitterId = twitterId;
			this.onSuccess = onSuccess;
			this.onFailed = onFailed;
		}

		/// <summary>
		/// True while the WWW reads the cached PNG from disk rather than the network; PollRequest
		/// uses it to skip the disk fallback and the rewrite of the file.
		/// </summary>
		public bool isDownloadingLocalFile
		{
			get
			{
				return www != null && www.url.StartsWith("file://");
			}
		}

		/// <summary>
		/// Key for both the memory cache and the file name, prefixed so equal Facebook and Twitter
		/// IDs can't collide; the Facebook ID wins when both are set, e.g. facebookId "123" gives
		/// "fb123".
		/// </summary>
		public string GetId()
		{
			if (facebookId != null)
			{
				return "fb" + facebookId;
			}
			else if (twitterId != null)
			{
				return "tw" + twitterId;
			}
			return null;
		}

		public void DownloadPicture(string url)
		{
			www = new WWW(url);
		}

		public string GetPicturePath()
		{
			return Path.GetFullPath(Path.Combine(Paths.SocialPicturesPath, GetId() + ".png"));
		}
	}
	
	private static readonly float timeLimitOnStorageCache = (float)TimeSpan.FromDays(2).TotalSeconds;
	/// <summary>
	/// Static, so all downloader instances share it; entries are appended in arrival order, which
	/// makes index 0 the oldest.
	/// </summary>
	private static List<KeyValuePair<string, Texture2D>> cachedPictures = new List<KeyValuePair<string, Texture2D>>();
	private static readonly int maxCachedPics = 50;
	
	public void Download(Profile profile, Action<Texture2D> onSuccess, Action<string> onFailed = null)
	{
		Download(profile.facebookId, profile.twitterId, onSuccess, onFailed);
	}

	public void Download(string facebookId, string twitterId, Action<Texture2D> onSuccess, Action<string> onFailed = null)
	{
		Request request = new Request(facebookId, twitterId, onSuccess, onFailed);
		waitingRequests.Enqueue(request);
	}

	bool IsPictureUpToDate(string localPath)
	{
		return File.Exists(localPath) &&
			TimeUtil.IsUpToDate(DateTime.Now, File.GetLastWriteTime(localPath), timeLimitOnStorageCache);
	}

	Texture2D FetchFacebookPicture(Request request)
	{
		string pictureId = request.GetId();
		string picturePath = request.GetPicturePath();
		if (IsPictureUpToDate(picturePath))
		{
			KeyValuePair<string, Texture2D> result = cachedPictures.Find(obj => obj.Key == pictureId);
			if (result.Equals(default(KeyValuePair<string, Texture2D>)))
			{
				request.DownloadPicture("file://" + picturePath);
			}
			else
			{
				return result.Value;
			}
		}
		else
		{
			int width, height;
			GetPictureSize(out width, out height);
			request.DownloadPicture(
				"http://graph.facebook.com/" +
				request.facebookId +
				"/picture?" +
				"width=" + width +
				"&height=" + height);
		}
		return null;
	}

	void GetPictureSize(out int width, out int height)
	{
		if (Platform.device.wantedQuality == 2)
		{
			width = 180;
			height = 180;
		}
		else if (Platform.device.wantedQuality == 1)
		{
			width = 130;
			height = 130;
		}
		else
		{
			width = 90;
			height = 90;
		}
	}

	Texture2D FetchTwitterPicture(Request request)
	{
		string pictureId = request.GetId();
		string picturePath = request.GetPicturePath();
		if (IsPictureUpToDate(picturePath))
		{
			KeyValuePair<string, Texture2D> result = cachedPictures.Find(obj => obj.Key == pictureId);
			if (result.Equals(default(KeyValuePair<string, Texture2D>)))
			{
				request.DownloadPicture("file://" + picturePath);
			}
			else
			{
				return result.Value;
			}
		}
		return null;
	}

	public void Poll()
	{
		// Starts at the current ongoing count so only free slots are filled; every dequeued
		// request uses one iteration even when it finishes at once, so with 1 ongoing and a limit
		// of 2 at most one request is dequeued per Poll.
		for (int i = ongoingRequests.Count; i < maxSimultaneousRequests; i++)
		{
			if (waitingRequests.Count <= 0)
			{
				break;
			}
			
			Request request = waitingRequests.Dequeue();

			Texture2D result = null;
			if (request.facebookId != null)
			{
				result = FetchFacebookPicture(request);
			}
			else
			{
				RequestFailed(request, "No Facebook or Twitter ID.");
				continue;
			}

			if (result == null)
			{
				// Remote download or fetch from cache asynchronously
				ongoingRequests.Add(request);
			}
			else
			{
				RequestSuccessful(request, result);
			}
		}

		for (int i = 0; i < ongoingRequests.Count; i++)
		{
			PollRequest(ongoingRequests[i]);
		}
	}

	private void PollRequest(Request request)
	{
		WWW www = request.www;
		if (www == null || !www.isDone)
		{
			return;
		}

		// A redirect starts a new WWW at the Location header on the same request, which is then
		// polled again from the start.
		if (www.responseHeaders.ContainsKey("STATUS") && www.responseHeaders["STATUS"] == "HTTP/1.1 302 Found")
		{
			request.DownloadPicture(www.responseHeaders["LOCATION"]);
			return;
		}

		// On error a remote download falls back to any existing disk file, even a stale one; a
		// failed disk read, or no file at all, ends the request.
		if (www.error != null)
		{
			string path = request.GetPicturePath();
			if (request.isDownloadingLocalFile || !File.Exists(path))
			{
				RequestFailed(request, www.error);
			}
			else
			{
				request.DownloadPicture("file://" + path);
			}
			return;
		}

		Texture2D profilePicture = www.texture;
		if (profilePicture == null || profilePicture.width == 8)
		{
			// 8 x 8 is the size of the content image you see when there is not Facebook picture in facebook
			RequestFailed(request, "Image not found on server");
			return;
		}
		
		cachedPictures.Add(new KeyValuePair<string, Texture2D>(request.GetId(), profilePicture));
		// At 51 entries the oldest, index 0, is dropped, keeping at most 50.
		if (cachedPictures.Count > maxCachedPics)
		{
			cachedPictures.RemoveAt(0);
		}
		
		// Only network results are written; rewriting the file also renews its write time, which
		// restarts the two-day freshness window.
		if (!request.isDownloadingLocalFile)
		{
			string path = request.GetPicturePath();
			if (File.Exists(path))
			{
				File.Delete(path);
			}
			using (FileStream fs = File.OpenWrite(path))
			{
				byte[] data = profilePicture.EncodeToPNG();
				fs.Write(data, 0, data.Length);
			}
		}

		RequestSuccessful(request, profilePicture);
	}

	void RequestSuccessful(Request request, Texture2D texture)
	{
		ongoingRequests.Remove(request);
		if (request.onSuccess != null)
		{
			request.onSuccess(texture);
		}
	}

	void RequestFailed(Request request, string errorMessage)
	{
		ongoingRequests.Remove(request);
		if (request.onFailed != null)
		{
			request.onFailed(errorMessage);
		}
	}
	
	/// <summary>
	/// Shows newTexture in place of oldSprite through a UITexture on the same GameObject, or, for a
	/// null texture, hides that UITexture and shows the sprite again.
	/// </summary>
	public static void SetPicture( Texture2D newTexture, UISprite oldSprite ) 
	{
		int depth = 0;
		Material oldMaterial = null;
		var newSprite = oldSprite.GetComponent<UITexture>();

		if (newTexture == null)
		{
			if (newSprite != null)
			{
				newSprite.enabled = false;
			}
			oldSprite.enabled = true;
		}
		else
		{
			oldSprite.enabled = false;
			int width = oldSprite.width;
			int height = oldSprite.height;
			oldMaterial = oldSprite.material;
			depth = oldSprite.depth;

			// The UITexture is built once, copying the sprite's size and depth; its material is a
			// copy, so setting mainTexture leaves the sprite's material untouched. Later calls
			// only swap mainTexture.
			if (newSprite == null)
			{
				newSprite = oldSprite.gameObject.AddComponent<UITexture>();
				newSprite.width = width;
				newSprite.height = height;
				newSprite.material = new Material(oldMaterial);
				newSprite.depth = depth;
			}
			
			newSprite.material.mainTexture = newTexture;
			newSprite.enabled = true;
		}
	}
}
