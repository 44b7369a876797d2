/*
 * Loads the list of users that the given user follows, through the "getfollowing" request, one
 * page of up to 50 at a time, and keeps asking with the cursor the server returns until a response
 * has none. Pages build up in a separate list that replaces followedUsers only after the last page
 * parses, so readers keep the previous complete list while a refresh runs. Refresh starts the
 * process, and Poll must be called repeatedly after that: it drives the client's requests and
 * re-sends the current page after a network error once the retry delay has passed. Any other
 * failure, or an unreadable response, abandons the refresh and leaves the old list in place.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Drasania.Net
{
	public class Followings
	{
		/// <summary>
		/// One entry built from one element of "followedUsers". userId, level and
		/// experienceProgress are required; the other fields may be null.
		/// </summary>
		public class FollowedUser
		{
			public string userId;
			public string name;
			public string username;
			public string facebookId;
			public string twitterId;
			public string twitterHandle;
			public string gender;
			public long level;
			public double experienceProgress;
		}
		
		public User user;
		/// <summary>
		/// Becomes true after the first complete refresh and stays true; AbortRefresh does not
		/// reset it.
		/// </summary>
		public bool isLoaded { get; private set; }
		public bool isRefreshing { get; private set; }
		public List<FollowedUser> followedUsers = new List<FollowedUser>();
		
		private AuthenticatedClient client;
		/// <summary>
		/// Entries gathered across pages during a refresh; null outside one.
		/// </summary>
		private List<FollowedUser> newFollowedUsers;
		
		private bool retryRequest;
		/// <summary>
		/// Cursor of the page currently requested, kept so that a retry re-sends the same page. It
		/// is null for the first page.
		/// </summary>
		private string nextPageCursor;
		private FollowManager followManager;
		
		private DateTime lastRetry = DateTime.MinValue;
		private const float retrySeconds = 3f;
		private const int pageSize = 50;
		
		public Followings(User user, FollowManager followManager, string filepath)
		{
			this.user = user;
			this.followManager = followManager;
			isRefreshing = false;
			isLoaded = false;
		}
		
		/// <summary>
		/// Linear search that returns the first entry with a matching userId, or null.
		/// </summary>
		public FollowedUser GetUser(string userId)
		{
			for (int i = 0; i < followedUsers.Count; i++)
			{
				if (followedUsers[i].userId == userId)
				{
					return followedUsers[i];
				}
			}
			return null;
		}

		public void Refresh()
		{
			// A second call during a refresh is ignored, so the page chain never runs twice at
			// once.
			if (isRefreshing)
			{
				return;
			}
			
			newFollowedUsers = new List<FollowedUser>();

			// Each refresh gets a new authenticated client for this user. Poll drives this client.
			client = MonoSingleton<TurboNet>.instance.InstantiateAuthenticatedClient(user);
			RequestNextPage(null);
			
			isRefreshing = true;
		}

		public void Poll()
		{
			if (client != null)
			{
				// Runs after a WWW_ERROR. Once the check against retrySeconds no longer counts
				// lastRetry as current, the stored cursor's page is requested again.
				if (retryRequest && !TimeUtil.IsUpToDate(DateTime.UtcNow, lastRetry, retrySeconds))
				{
					retryRequest = false;
					RequestNextPage(nextPageCursor);
				}
				client.Poll();
			}
		}
		
		private void RequestNextPage(string cursor)
		{
			nextPageCursor = cursor;
			
			Dictionary<string, object> parameters = new Dictionary<string, object>()
			{
				{"pageSize", pageSize},
				{"cursor", cursor},
			};
			
			client.SendRequest("getfollowing", parameters, delegate(IDictionary<string, object> responseData, bool success, ResponseStatus status) {
				if (success)
				{
					try
					{
						List<object> followedUsersData = responseData.GetRequiredValue<List<object>>("followedUsers");
						// This local shadows the field. A missing cursor marks the last page.
						string nextPageCursor = responseData.GetValue<string>("nextPageCursor");
						
						for (int i = 0; i < followedUsersData.Count; i++)
						{
							Dictionary<string, object> userMap = followedUsersData[i] as Dictionary<string, object>;
							FollowedUser user = new FollowedUser();
							user.userId = userMap.GetRequiredValue<string>("userId");
							user.name = userMap.GetValue<string>("name");
							user.username = userMap.GetValue<string>("username");
							user.facebookId = userMap.GetValue<string>("facebookId");
							user.twitterId = userMap.GetValue<string>("twitterId");
							user.twitterHandle = userMap.GetValue<string>("twitterHandle");
							user.gender = userMap.GetValue<string>("gender");
							user.level = userMap.GetRequiredValue<long>("level");
							user.experienceProgress = userMap.GetRequiredValue<double>("experienceProgress");
							
							// Skip users without a username.
							if (user.username == null)
								continue;
							
							// Set real user name for friends.
							followManager.SetRealNameIfFriend(user.facebookId, user.twitterId, user.twitterHandle, ref user.name);
							
							newFollowedUsers.Add(user);
						}
						
						// On the last page the collected list replaces the visible one as a whole.
						if (nextPageCursor == null)
						{
							followedUsers = newFollowedUsers;
							newFollowedUsers = null;
							isLoaded = true;
							isRefreshing = false;
						}
						else
						{
							RequestNextPage(nextPageCursor);
						}
					}
					catch (Exception exception)
					{
						// A parse error on any page discards every page gathered so far.
						Debug.LogException(exception);
						Debug.LogError("Failed to read response from \"getfollowing\":\n" + JSON.Serialize(responseData));
						AbortRefresh();
					}
				}
				else
				{
					// Only a network-level error is retried, through Poll; any other failed status
					// ends the refresh.
					if (status == ResponseStatus.WWW_ERROR)
					{
						lastRetry = DateTime.UtcNow;
						retryRequest = true;
					}
					else
					{
						AbortRefresh();
					}
				}
			});
		}
		
		/// <summary>
		/// Clearing client makes Poll do nothing; followedUsers and isLoaded stay as they were.
		/// </summary>
		private void AbortRefresh()
		{
			client = null;
			isRefreshing = false;
			newFollowedUsers = null;
		}
	}
}
