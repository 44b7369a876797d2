/*
 * Gives the game a callback interface to the game server. Each method fills an input dictionary
 * and hands it, with a servlet name, to a TNRequestHandler, then maps the response onto success or
 * failure delegates. Failure text comes from the response's errorMessage, defaulting to "MISSING
 * ERROR MESSAGE!". The three leaderboard calls share MakeHighscoresFromResponse, whose parse
 * failures they report as INVALID_RESPONSE. Blob and level downloads go through SendJSONWWWRequest
 * and return raw bytes. Poll forwards to the handler.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace Drasania.Net {
/// <summary>
/// Contains methods to provide interface to the game server API
/// </summary>
public class Client : Pollable {

	public delegate void FriendLeaderboardResponseDelegate (Leaderboard highscores);
	public delegate void BlobFailedResponseDelegate (string errorMessage);
	public delegate void PagedLeaderboardResponseDelegate (Leaderboard highscores);
	public delegate void BlobResponseDelegate (byte [] blob);
	public delegate void RequestFailedDelegate (ResponseStatus status, string errorMessage);

	/// <summary>
	/// Page size sent by GetLeaderboard; the friend and following leaderboards send none.
	/// </summary>
	protected static readonly int leaderboardPageSize = 20;

	protected TNRequestHandler requestHandler;
	/// <summary>
	/// Leaves requestHandler null, so a subclass using this constructor has to assign it before any
	/// request or Poll.
	/// </summary>
	protected Client () {
	}

	public Client (string game, string version, string platform, string protocolVersion) {
		requestHandler = new TNRequestHandler (game, version, platform, protocolVersion, null, null);
	}

	public void SendRequest (string servletPath, IDictionary<string, object> parameters, TNRequestHandler.TNResponseDelegate onFinished) {
		requestHandler.SendRequest (servletPath, parameters, onFinished);
	}

	/// <summary>
	/// Passes a blob name and bytes to the handler along with the parameters;
	/// ChallengeManager.UpdateChallenge uses this shape with the name "blob".
	/// </summary>
	public void SendRequest (string servletPath, IDictionary<string, object> parameters, TNRequestHandler.TNResponseDelegate onFinish, string blobName, byte[] blobData) {
		requestHandler.SendRequest (servletPath, parameters, onFinish, blobName, blobData);
	}

	/// <summary>
	/// Fails unless the transport succeeded and the status is SUCCESS; both callbacks are optional.
	/// </summary>
	public void GetBetaPermission(string task, Action<long> onSuccess = null, Action onFailed = null) {
		IDictionary<string, object> input = new Dictionary<string, object>();
		
		input["task"] = task;
		requestHandler.SendRequest("getbetapermission", input, (responseData, success, status) => {
			if (!success || status != ResponseStatus.SUCCESS) {
				if (onFailed != null) {
					onFailed();
				}
			} else {
				if (onSuccess != null) {
					long timeLeft = 0;
					// A missing or malformed "timeleft" is only logged, and onSuccess still runs
					// with 0.
					try {
						timeLeft = responseData.GetRequiredValue<long>("timeleft");
					} catch (Exception e) {
						Debug.LogException (e);
					}
					onSuccess(timeLeft);
				}
			}
		});
	}

	public class UserData {
		public string userId      { get; internal set; }
		public string facebookId  { get; internal set; }
		public string twitterId   { get; internal set; }
		public string firstName   { get; internal set; }
		public string lastName    { get; internal set; }
		public string name        { get; internal set; }
		public string username    { get; internal set; }
		public string twitterHandle { get; internal set; }
		public string gender      { get; internal set; }

		// jam
		public long jamAttempts { get; internal set; }
		public long jamStarStreak { get; internal set; }
		public long jamLongestStarStreak { get; internal set; }
		public double jamWorldPlayerRanking { get; internal set; }
	}

	public void GetUser (string userId, string username, Action<UserData> onSuccess, Action<ResponseStatus, string> onFailed = null) {
		var input = new Dictionary<string, object> ();
		// Both keys are sent as given, including nulls.
		input["userId"] = userId;
		input["username"] = username;
		requestHandler.SendRequest ("getuser", input, (IDictionary<string, object> responseData, bool success, ResponseStatus status) => {
			if(!success || status != ResponseStatus.SUCCESS) {
				if(onFailed != null) {
					onFailed(status, responseData.GetValue<string>("errorMessage", "MISSING ERROR MESSAGE!"));
				}
			}
			else {
				// A successful response without userId is reported as "No user found". username is
				// required, so if it is absent the catch passes the exception message to onFailed.
				// The other text fields may be null, and the jam counters default to 0.
				try {
					var responseUserId = responseData.GetValue<string>("userId");
					if(responseUserId != null) {
						var u = new UserData();
						u.userId = responseUserId;
						u.facebookId = responseData.GetValue<string>("facebookId");
						u.twitterId = responseData.GetValue<string>("twitterId");
						u.firstName = responseData.GetValue<string>("firstName");
						u.lastName = responseData.GetValue<string>("lastName");
						u.name = responseData.GetValue<string>("name");
						u.username = responseData.GetRequiredValue<string>("username");
						u.twitterHandle = responseData.GetValue<string>("twitterHandle");
						u.gender = responseData.GetValue<string>("gender");

						// jam
						u.jamAttempts = responseData.GetValue<long>("jamAttempts") ?? 0;
						u.jamStarStreak = responseData.GetValue<long>("jamStarStreak") ?? 0;
						u.jamLongestStarStreak = responseData.GetValue<long>("jamLongestStarStreak") ?? 0;
						u.jamWorldPlayerRanking = responseData.GetValue<double>("jamWorldPlayerRanking") ?? 0;

						onSuccess(u);
					}
					else {
						if(onFailed != null) {
							onFailed(status, "No user found");
						}
					}
				}
				catch(Exception e) {
					if(onFailed != null) {
						onFailed(status, e.Message);
					}
				}
			}
		});
	}

	public void GetFriendLeaderboard (string boardId, IList<string> facebookIds, IList<string> twitterIds, IList<string> gameCenterIds, IList<string> googlePlayIds, FriendLeaderboardResponseDelegate onSuccess, RequestFailedDelegate onFail) {

		// Empty id lists become null, so one test below covers both empty and missing lists.
		if(facebookIds != null && facebookIds.Count == 0) {
			facebookIds = null;
		}
		if(twitterIds != null && twitterIds.Count == 0) {
			twitterIds = null;
		}
		if(gameCenterIds != null && gameCenterIds.Count == 0) {
			gameCenterIds = null;
		}
		if(googlePlayIds != null && googlePlayIds.Count == 0) {
			googlePlayIds = null;
		}

		// With no ids of any kind, no request is sent and onSuccess receives an empty Leaderboard
		// before this method returns. For example, an empty facebookIds list with the other three
		// null ends here.
		if(facebookIds == null && twitterIds == null && gameCenterIds == null && googlePlayIds == null) {
			onSuccess(new Leaderboard(boardId));
			return;
		}

		IDictionary<string, object> input = new Dictionary<string, object>();
		
		input["boardId"] = boardId;
		input["facebookIds"] = facebookIds;
		input["twitterIds"] = twitterIds;
		input["gameCenterIds"] = gameCenterIds;
		input["googlePlayIds"] = googlePlayIds;
		
		requestHandler.SendRequest("getfriendleaderboard", input, (responseData, success, status) => {
			if (!success) {
				onFail(status, responseData.GetValue<string>("errorMessage", "MISSING ERROR MESSAGE!"));
			}
			else {
				Leaderboard l = null;
				
				try {
					l = MakeHighscoresFromResponse(boardId, responseData, "highscores");
				} catch (BadResponseException e) {
					Debug.LogException(e);
					onFail(ResponseStatus.INVALID_RESPONSE, e.Message);
					return;
				}
				onSuccess (l);
			}
		});
		
	}

	/// <summary>
	/// Fetches one page of leaderboardPageSize (20) entries. The cursor key is left out entirely
	/// when cursor is null.
	/// </summary>
	public void GetLeaderboard (string boardId, PagedLeaderboardResponseDelegate onSuccess, RequestFailedDelegate onFail, string cursor = null) {
		IDictionary<string, object> input = new Dictionary<string, object>();
		
		input["boardId"] = boardId;
		input["pageSize"] = leaderboardPageSize;
		if (cursor != null) {
			input["cursor"] = cursor;
		}
		
		requestHandler.SendRequest("getleaderboardpage", input, (responseData, success, status) => {

			if (!success) {
				onFail(status, responseData.GetValue<string>("errorMessage", "MISSING ERROR MESSAGE!"));
			}
			else {
				Leaderboard l = null;
				string nextCursor = null;
				
				try {
					// nextPageCursor ends up as the returned Leaderboard's cursor, so the caller
					// can pass it back in for the following page.
					nextCursor = responseData.GetValue<string>("nextPageCursor");
					l = MakeHighscoresFromResponse(boardId, responseData, "highscores", nextCursor);
					
				} catch (BadResponseException e) {
					Debug.LogException(e);
					onFail(ResponseStatus.INVALID_RESPONSE, e.Message);
					return;
				}
				onSuccess (l);
			}
		});
	}

	/// <summary>
	/// Parsed like the friend leaderboard, without paging; only the board id is sent.
	/// </summary>
	public void GetFollowingLeaderboard (string boardId, PagedLeaderboardResponseDelegate onSuccess, RequestFailedDelegate onFail) {
		IDictionary<string, object> input = new Dictionary<string, object>();
		
		input["boardId"] = boardId;
		
		requestHandler.SendRequest("getfollowingleaderboard", input, (responseData, success, status) => {
			
			if (!success) {
				onFail(status, responseData.GetValue<string>("errorMessage", "MISSING ERROR MESSAGE!"));
			}
			else {
				Leaderboard l = null;
				
				try {
					l = MakeHighscoresFromResponse(boardId, responseData, "highscores");
				} catch (BadResponseException e) {
					Debug.LogException(e);
					onFail(ResponseStatus.INVALID_RESPONSE, e.Message);
					return;
				}
				onSuccess (l);
			}
		});
	}

	/// <summary>
	/// The response is taken as raw bytes, and a failure yields only the transport's error text.
	/// </summary>
	public void RequestBlob(string boardId, string userId, BlobResponseDelegate onSuccess, BlobFailedResponseDelegate onFail) {
		IDictionary<string, object> input = new Dictionary<string, object>();
		
		input["boardId"] = boardId;
		input["userId"] = userId;
		
		requestHandler.SendJSONWWWRequest("gethighscoreblob", input, (IWWW www, bool success) => {
			if(!success) {
				onFail(www.error);
			} else {
				onSuccess(www.bytes);
			}
		});
	}

	public void DownloadLevel (string levelId, Action<byte[]> onSuccess, Action<string> onFail) {
		IDictionary<string, object> input = new Dictionary<string, object>();
		
		input["levelId"] = levelId;
		
		requestHandler.SendJSONWWWRequest("downloadlevel", input, (IWWW www, bool success) => {
			if(success) {
				onSuccess(www.bytes);
			} else {
				onFail(www.error);
			}
		});
	}

	/// <summary>
	/// Reads the list under key and builds one Highscore per entry, with userId and score required
	/// and the other fields optional. Any exception, such as a missing key from the indexer or a
	/// null list when the value is not a list, is rethrown as BadResponseException with ": key = "
	/// and the key appended, e.g. ": key = highscores". lastFetched is set only after every entry
	/// has parsed.
	/// </summary>
	protected virtual Leaderboard MakeHighscoresFromResponse (string boardId, IDictionary<string, object> dictionary, string key, string cursor = null) {
		var lb = new Leaderboard(boardId);
		lb.cursor = cursor;
		try {
			var list = dictionary [key] as IList<object>;
			for (var i = 0; i < list.Count; i++) {
				var result = list [i] as IDictionary<string, object>;
				var userId = result.GetRequiredValue<string> ("userId");
				var score = new Highscore (userId, result.GetValue<string> ("facebookId"), result.GetValue<string> ("twitterId"), result.GetValue<string> ("twitterHandle"), result.GetValue<string> ("name"), result.GetValue<string> ("username"), result.GetRequiredValue<long> ("score"), result.GetValue<long>("secondaryScore"));
				lb.AddScore (score);
			}
		} catch (Exception e) {
			throw new BadResponseException(e.Message + ": key = " + key, key);
		}
		lb.lastFetched = DateTime.UtcNow;

		return lb;
	}

	public void GetBestScoreGlobal(string boardId, Action<BestScoreGlobal> onSuccess, Action<ResponseStatus, string> onFailed) {
		// Hands this client to BestScoreGlobal, which does the request itself.
		BestScoreGlobal.GetBestScoreGlobal(this, boardId, onSuccess, onFailed);
	}

	/// <summary>
	/// Forwards to the handler; subclasses may override it.
	/// </summary>
	public virtual void Poll () {
		requestHandler.Poll ();
	}
}
}
