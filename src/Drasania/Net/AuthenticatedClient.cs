/*
 * Sends authenticated server calls for follow relationships, stored user data, profile updates and
 * highscores, and reports each outcome through success and failure callbacks. Every call builds a
 * dictionary of request fields and sends it under a command name. In the response callback, a
 * failed status is passed to the failure callback with the server's errorMessage, or a
 * placeholder, before any parsing. A highscore with a blob may chain a second request to a URL
 * that the server supplies. Leaderboards built from responses are rewritten so that friends carry
 * their real names and the current user is shown as themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Drasania.Net
{
	public class AuthenticatedClient : Client
	{
		public DummyFriendManager gameCenterFriendManager;
		public DummyFriendManager googlePlayFriendManager;
		/// <summary>
		/// MakeHighscoresFromResponse reads this for every score, so it must be assigned before any
		/// leaderboard with entries is built here.
		/// </summary>
		public FollowManager followManager;

		/// <summary>
		/// The handler gets the user's id and password at construction, and the user property is
		/// set only here because its setter is private.
		/// </summary>
		public AuthenticatedClient(string game, string gameVersion, string platform, string protocolVersion, User user) {
			requestHandler = new TNRequestHandler(game, gameVersion, platform, protocolVersion, user.userId, user.password);
			this.user = user;
		}

		public User user {
			get;
			private set;
		}

		public void IsFollowing(Action<Dictionary<string, bool>> onSuccess, Action<ResponseStatus, string> onFailed, params string[] userIds)
		{
			var request = new Dictionary<string, object>();
			request["userIds"] = userIds;
			requestHandler.SendRequest("isfollowing", request, delegate (IDictionary<string, object> responseData, bool success, ResponseStatus status) {
				if (!success) {
					// A failed request never reaches parsing, and the placeholder text is passed
					// when the response has no errorMessage.
					var error = responseData.GetValue("errorMessage", "MISSING ERROR MESSAGE!");
					onFailed(status, error);
					return;
				}

				try {
					// A missing isFollowing entry gives an empty result rather than a failure.
					// Each value is cast to bool, so a non-boolean value throws, and the catch
					// reports it through onFailed with the status of the otherwise successful
					// request.
					var isFollowing = responseData.GetValue<Dictionary<string, object>>("isFollowing", null);
					var dict = new Dictionary<string, bool>();
					if (isFollowing != null) {
						foreach (var pair in isFollowing.Keys)
							dict[pair] = (bool)isFollowing[pair];
					}

					onSuccess(dict);
				}
				catch (Exception ex) {
					onFailed(status, ex.Message);
				}
			});
		}

		public void SetFollowing(Action<List<ProcessedUser>> onSuccess, Action<ResponseStatus, string> onFailed, params string[] userIds)
		{
			var request = new Dictionary<string, object>();
			request["userIds"] = userIds;
			requestHandler.SendRequest("setfollowing", request, delegate (IDictionary<string, object> responseData, bool success, ResponseStatus status) {
				if (!success) {
					var error = responseData.GetValue("errorMessage", "MISSING ERROR MESSAGE!");
					onFailed(status, error);
					return;
				}

				var processedUsers = new List<ProcessedUser>();
				try {
					// A missing processedUsers list gives onSuccess an empty list.
					var processed = responseData.GetValue<List<object>>("processedUsers", null);
					if (processed != null) {
						// Each element must be a Dictionary<string, object>. The foreach cast
						// throws otherwise, and the catch turns that into onFailed.
						foreach (Dictionary<string, object> pair in processed) {
							var processedUser = new ProcessedUser() {
								userId = pair.GetValue<string>("userId"),
								facebookId = pair.GetValue<string>("facebookId"),
								twitterId = pair.GetValue<string>("twitterId"),
								gameCenterId = pair.GetValue<string>("gameCenterId")
							};
							processedUsers.Add(processedUser);
						}
					}

					onSuccess(processedUsers);
				}
				catch (Exception ex) {
					onFailed(status, ex.Message);
				}
			});
		}

		public void SetUnfollowed(string userId, Action onSuccess, Action<ResponseStatus, string> onFailed)
		{
			var request = new Dictionary<string, object>();
			// This call takes a single id and sends it under userId, while the follow calls send
			// an array under userIds.
			request["userId"] = userId;
			requestHandler.SendRequest("setunfollowed", request, delegate(IDictionary<string, object> responseData, bool success, ResponseStatus status){
				if (!success) {
					string error = responseData.GetValue("errorMessage", "MISSING ERROR MESSAGE!");
					onFailed(status, error);
					return;
				}

				onSuccess();
			});
		}

		public delegate void RequestSucceededDelegate();

		public void SetUserData(Dictionary<string, string> data, Dictionary<string, bool> isPublic, RequestSucceededDelegate onSuccess, RequestFailedDelegate onFail)
		{
			var request = new Dictionary<string, object>();
			request["data"] = data;
			request["isPublic"] = isPublic;
			requestHandler.SendRequest("setuserdata", request, delegate(IDictionary<string, object> responseData, bool success, ResponseStatus status){
				if (!success) {
					var error = responseData.GetValue("errorMessage", "MISSING ERROR MESSAGE!");
					onFail(status, error);
					return;
				}

				onSuccess();
			});
		}

		public void SetUserData(RequestSucceededDelegate onSuccess, RequestFailedDelegate onFail, params Synchronizable[] synchronizables)
		{
			var data = new Dictionary<string, string>();
			var isPublic = new Dictionary<string, bool>();
			// Each synchronizable is stored as its dictionary serialized to JSON under its
			// identifier, with its visibility flag under the same key. When an identifier repeats,
			// the last synchronizable's values win.
			foreach (var s in synchronizables) {
				data[s.identifier] = JSON.Serialize(s.AsDictionary());
				isPublic[s.identifier] = s.isPublic;
			}

			SetUserData(data, isPublic, onSuccess, onFail);
		}

		public void GetUserData(Action<Synchronizable[]> onSuccess, Action<ResponseStatus, string> onFail, params Synchronizable[] synchronizables)
		{
			GetUserData(null, onSuccess, onFail, synchronizables);
		}

		public void GetUserData(string userId, Action<Synchronizable[]> onSuccess, Action<ResponseStatus, string> onFail, params Synchronizable[] synchronizables)
		{
			var request = new Dictionary<string, object>();
			request["keys"] = synchronizables.Select((s) => s.identifier).ToList();
			// The overload without a userId passes null here.
			request["userId"] = userId;
			requestHandler.SendRequest("getuserdata", request, delegate(IDictionary<string, object> responseData, bool success, ResponseStatus status) {
				if (!success) {
					var error = responseData.GetValue("errorMessage", "MISSING ERROR MESSAGE!");
					onFail(status, error);
					return;
				}

				// The synchronizables are filled in place, and the same array goes to onSuccess
				// even when reading data throws. Any synchronizable whose identifier is absent
				// from data keeps its current state.
				try {
					var data = responseData.GetRequiredValue<IDictionary<string, object>>("data");
					foreach (var synchronizable in synchronizables) {
						if (data.ContainsKey(synchronizable.identifier)) {
							string val = data.GetRequiredValue<string>(synchronizable.identifier);
							// A bad value for one synchronizable is logged with its raw JSON, and
							// the loop goes on to the rest.
							try {
								synchronizable.FromDictionary(JSON.DeserializeString(val));
							}
							catch (Exception ex) {
								UnityEngine.Debug.LogError("Failed to read synchronizable " + synchronizable.identifier + " from JSON:\n" + val);
								UnityEngine.Debug.LogException(ex);
							}
						}
					}
				}
				catch (Exception ex) {
					UnityEngine.Debug.LogException(ex);
				}

				onSuccess(synchronizables);
			});
		}

		public delegate void UserDataResponseDelegate(Dictionary<string, string> data);

		public void GetUserData(List<string> keys, UserDataResponseDelegate onSuccess, RequestFailedDelegate onFail)
		{
			var request = new Dictionary<string, object>();
			request["keys"] = keys;
			requestHandler.SendRequest("getuserdata", request, delegate (IDictionary<string, object> responseData, bool success, ResponseStatus status) {
				if (!success) {
					var error = responseData.GetValue("errorMessage", "MISSING ERROR MESSAGE!");
					onFail(status, error);
					return;
				}

				var result = new Dictionary<string, string>();
				try {
					// A missing data key throws, and the catch logs it; a value of another type is
					// dropped by the as cast. Either way onSuccess gets whatever was collected.
					// Null values become empty strings and other values their ToString text, so a
					// number 5 becomes "5".
					var data = responseData["data"] as Dictionary<string, object>;
					if (data != null) {
						foreach (var pair in data) {
							result.Add(pair.Key, (pair.Value ?? string.Empty).ToString());
						}
					}
				}
				catch (Exception ex) {
					UnityEngine.Debug.LogException(ex);
				}
				
				onSuccess(result);
			});
		}

		public void UpdateUser(string username, Action onSuccess, Action<ResponseStatus, string> onFail)
		{
			var request = new Dictionary<string, object>();
			request["username"] = username;
			requestHandler.SendRequest("updateuser", request, delegate(IDictionary<string, object> responseData, bool success, ResponseStatus status){
				if (!success) {
					var error = responseData.GetValue("errorMessage", "MISSING ERROR MESSAGE!");
					onFail(status, error);
					return;
				}

				onSuccess();
			});
		}

		public void GetFriendLeaderboard(string boardId, FriendLeaderboardResponseDelegate onSuccess, RequestFailedDelegate onFail)
		{
			var input = new Dictionary<string, object>();
			input["boardId"] = boardId;
			requestHandler.SendRequest("getfriendleaderboard", input, delegate(IDictionary<string, object> responseData, bool success, ResponseStatus status) {
				if (!success) {
					onFail(status, responseData.GetValue("errorMessage", "MISSING ERROR MESSAGE!"));
					return;
				}

				// Only BadResponseException becomes an INVALID_RESPONSE failure; any other
				// exception escapes the callback.
				Leaderboard l = null;
				try {
					l = MakeHighscoresFromResponse(boardId, responseData, "highscores");
				} catch (BadResponseException e) {
					UnityEngine.Debug.LogException(e);
					onFail(ResponseStatus.INVALID_RESPONSE, e.Message);
					return;
				}
				onSuccess(l);
			});
		}

		public void SetHighscore(IList<string> boardIds, IList<string> boardNames, long score, long? secondaryScore, IList<string> passedUserIds, IList<string> playedUserIds, Dictionary<string, string> properties, byte[] blobData, string uuid, RequestSucceededDelegate onSuccess, RequestFailedDelegate onFail, RequestSucceededDelegate onInvalidated = null)
		{
			// An empty passed list is treated like null, so passedUserIds is left out of the
			// request entirely.
			if (passedUserIds != null && passedUserIds.Count == 0)
				passedUserIds = null;

			var input = new Dictionary<string, object>();
			input["boardId"] = boardIds;
			input["boardName"] = boardNames;
			input["score"] = score;
			// Optional fields are added only when they are non-null.
			if (secondaryScore != null)
				input["secondaryScore"] = secondaryScore;
			if (passedUserIds != null)
				input["passedUserIds"] = passedUserIds;
			if (playedUserIds != null)
				input["playedUserId"] = playedUserIds;
			if (properties != null)
				input["properties"] = properties;

			// uploaded starts as false and is set to true on this same dictionary before it is
			// resent with the blob, so the second request repeats every field of the first.
			input["uploaded"] = false;
			input["UUID"] = uuid;
			// When this is true, the response's uploadUrl is never examined and onSuccess follows
			// directly.
			var blobless = blobData == null;
			input["blobless"] = blobless;

			requestHandler.SendRequest("sethighscore", input, delegate(IDictionary<string, object> responseData, bool success, ResponseStatus status)
			{
				if (!success)
				{
					var error = responseData.GetValue("errorMessage", "MISSING ERROR MESSAGE!");
					onFail(status, error);
					return;
				}

				var invalid = responseData.GetRequiredValue<bool>("invalid");

				// An invalidated score does not count as a failure. onInvalidated runs if one was
				// given, otherwise onSuccess, and no blob is uploaded.
				if (invalid) {
					var boardIdText = boardIds != null ? string.Join(", ", boardIds.ToArray()) : null;
					UnityEngine.Debug.LogWarning("This highscore has been invalidated, probably deleted by server admins. BoardIds=" + boardIdText);
					if (onInvalidated != null)
						onInvalidated();
					else
						onSuccess();
				} else {
					if (blobless) {
						onSuccess();
					} else {
						// When there is a blob but the response has no uploadUrl, the upload is
						// skipped and onSuccess still runs.
						var uploadUrl = responseData.GetValue("uploadUrl", (string)null);
						if (!string.IsNullOrEmpty(uploadUrl))
						{
							input["uploaded"] = true;
							// The upload URL is used as the command of a second request, with
							// blobData attached under the name blob. onSuccess waits for that
							// request, and its failure goes to onFail with its own status.
							requestHandler.SendRequest(uploadUrl, input, delegate(IDictionary<string, object> responseData2, bool success2, ResponseStatus status2) 
							{
								if (!success2)
								{
									var error = responseData2.GetValue("errorMessage", "MISSING ERROR MESSAGE!");
									onFail(status2, error);
									return;
								}

								onSuccess();
							}, "blob", blobData);
						}
						else
						{
							onSuccess();
						}
					}
				}
			});
		}

		/// <summary>
		/// Names are cleared first, so a score gets a name only from the follow manager or from the
		/// current-user check. The current user's own entry overrides any friend match: it shows
		/// user.name, or "You" when that is null, and never counts as a friend.
		/// </summary>
		protected override Leaderboard MakeHighscoresFromResponse(string boardId, IDictionary<string, object> dictionary, string key, string cursor = null)
		{
			var leaderboard = base.MakeHighscoresFromResponse(boardId, dictionary, key, cursor);
			foreach (var score in leaderboard) {
				score.name = null;
				score.isFriend = followManager.SetRealNameIfFriend(score.facebookId, score.twitterId, score.twitterHandle, ref score.name);

				if (score.userId == user.userId) {
					score.name = user.name ?? "You";
					score.isFriend = false;
				}
			}

			return leaderboard;
		}

		public IList<Rival> GetRivals(string boardId, int limit, Action<IList<Rival>> onSuccess, Action<ResponseStatus, string> onFailed)
		{
			// Passes this client on to Rival.GetRivals and returns whatever that returns.
			return Rival.GetRivals(this, boardId, limit, onSuccess, onFailed);
		}

		/// <summary>
		/// Holds one user's ids from a setfollowing response. Its setters are internal, so code
		/// outside the assembly can only read them.
		/// </summary>
		public class ProcessedUser
		{
			public string userId {
				get;
				internal set;
			}

			public string facebookId {
				get;
				internal set;
			}

			public string twitterId {
				get;
				internal set;
			}

			public string gameCenterId {
				get;
				internal set;
			}
		}
	}
}
