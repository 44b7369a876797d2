/*
 * Event holds one event as the server describes it: its id, whether it exists, optional start and
 * end times, text and file-URL maps, and a list of file names. CachedEvent fetches either the
 * current event or one event by id, keeps the JSON response in an encrypted cache file, and builds
 * an Event from it. The server sends start and end as millisecond offsets from the request. So
 * requestTime is written into the cache beside the response and read back, which keeps a loaded
 * copy's dates tied to when it was fetched.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Drasania.Net
{
	public class Event : CachedItem<Event>
	{
		public string id;

		public bool exists;
		public DateTime? startDate;
		public DateTime? endDate;

		public Dictionary<string, string> texts = new Dictionary<string, string>();
		public Dictionary<string, string> fileUrls = new Dictionary<string, string>();
		public List<string> files = new List<string>();

		/// <summary>
		/// Compares the id and the three collections by content; exists, startDate and endDate take
		/// no part.
		/// </summary>
		public override bool Equals(Event other)
		{
			var isIdEqual = id == other.id;
			var dictionaryEqual = texts.IsContentEqual(other.texts);
			var fileUrlsEqual = fileUrls.IsContentEqual(other.fileUrls);
			var filesEqual = files.IsContentEqual(other.files);

			return isIdEqual && dictionaryEqual && fileUrlsEqual && filesEqual;
		}
	}

	public class CachedEvent : FileCached<Event>
	{
		/// <summary>
		/// EventManager increments this each time it applies an update from the server.
		/// </summary>
		public int updateCount = 0;

		// stored in cache
		private DateTime requestTime;

		public CachedEvent (string userCacheDirectory) : 
			base(
				type: FileCacheType.JSON, 
				filepath: Path.Combine (userCacheDirectory, "current.msm2"),
				encrypted: true,
				authenticated: false,
                servletPath: "getcurrentevent")
		{
			// 600 seconds, so a cached copy goes stale after ten minutes.
			staleAfterSeconds = 600f;

			// faster retry, because if the first download fails then you have to wait a long time with no event graphics
			retryAfterSeconds = 7f;
		}

		public CachedEvent (string userCacheDirectory, string eventId) : 
			base(
				type: FileCacheType.JSON, 
				filepath: Path.Combine (userCacheDirectory, "event-" + Paths.RemoveInvalidCharacters(eventId) + ".msm2"),
				encrypted: true,
				authenticated: false,
                servletPath: "getevent")
		{
			staleAfterSeconds = 600f;

			// faster retry, because if the first download fails then you have to wait a long time with no event graphics
			retryAfterSeconds = 7f;

			requestParameters.Add("eventId", eventId);
		}

		protected override Event CreateItemFromDictionary (IDictionary<string, object> responseData, IDictionary<string, object> additionalData)
		{
			// Saved cache version had no additionalData
			if (additionalData == null) {
				// Use server time for caches without a requestTime
				requestTime = TimeUtil.serverTimeIfAvailable;
			} else {
				// Ticks as written by GetAdditionalData.
				requestTime = new DateTime (additionalData.GetRequiredValue<long> ("requestTime"));
			}

			// Both offsets are optional, and a missing one leaves the matching date null.
			var startsInMilli = responseData.GetValue<long> ("startsInMilli");
			var endsInMilli = responseData.GetValue<long> ("endsInMilli");
			
			// A missing exists counts as false, and every item in files must be a string or Cast
			// throws. For example, requestTime 12:00:00 with startsInMilli 90000 gives a startDate
			// of 12:01:30.
			return new Event () {
				id = responseData.GetValue<string>("id"),
				exists = responseData.GetValue<bool>("exists") ?? false,

				texts = responseData.GetValue<Dictionary<string, object>> ("texts", new Dictionary<string, object> ())
					.ToDictionary(k => k.Key, k => k.Value.ToString()),
				fileUrls = responseData.GetValue<Dictionary<string, object>> ("fileUrls", new Dictionary<string, object> ())
					.ToDictionary(k => k.Key, k => k.Value.ToString()),
				files = responseData.GetValue<List<object>> ("files", new List<object>()).Cast<string>().ToList(),
				startDate = startsInMilli.HasValue ? requestTime.AddMilliseconds(startsInMilli.Value) : (DateTime?) null,
				endDate = endsInMilli.HasValue ? requestTime.AddMilliseconds(endsInMilli.Value) : (DateTime?) null,
			};
		}

		protected override void OnUpdatedCached (Event e)
		{

		}

		protected override Dictionary<string, object> GetAdditionalData ()
		{
			Dictionary<string, object> additionalData = new Dictionary<string, object>();
			// Saved with the response so that CreateItemFromDictionary can rebuild the same dates
			// when the cache is loaded.
			additionalData["requestTime"] = requestTime.Ticks;

			return additionalData;
		}
	}
}
