/*
 * Wraps the server's player-versus-player endpoints. Each public method builds a payload
 * dictionary, sends it under a "pvp/" path, and turns the response into a Challenge,
 * ChallengePage, Reward, list of Level or bare callback. ParseChallenge is shared by both listing
 * methods. In the listing, create and continue methods, failures reach onFail with the response's
 * errorMessage, or "MISSING ERROR MESSAGE!" when there is none, or the exception text when a
 * successful response fails to parse. Poll forwards to the shared client, while GetLevels sends
 * through a client of its own and returns it.
 */
using System;
using System.IO;
using System.Collections.Generic;

using UnityEngine;

namespace Drasania.Net {
public class ChallengeManager : Pollable {

	/// <summary>
	/// Filled by ClaimReward, each field from the required response key of the same name.
	/// </summary>
	public class Reward {
		public long oldLevel;
		public long newLevel;
		public double oldLevelProgress;
		public double newLevelProgress;
		public long experienceEarned;
	}

	/// <summary>
	/// Shared client for every request except GetLevels, and the one Poll forwards to.
	/// </summary>
	AuthenticatedClient client;

	public ChallengeManager (string game, string platform, string version, User user) {
		client = TurboNet.instance.InstantiateAuthenticatedClient ();
	}

	/// <summary>
	/// Requests the level list with an empty payload. Each entry needs an "id", while name,
	/// designer and filename may be absent. Entries that are null or not dictionaries are logged
	/// and skipped, so onSuccess can receive fewer levels than the server listed. Any exception
	/// while parsing is only logged, and neither callback then runs.
	/// </summary>
	public Pollable GetLevels (Action<List<Level>> onSuccess, Action<ResponseStatus> onFail) {
		var payload = new Dictionary<string, object>();
		// A fresh client rather than the field; it is returned as the Pollable for this request,
		// and ChallengeManager.Poll does not reach it.
		var client = TurboNet.instance.InstantiateAuthenticatedClient ();
		client.SendRequest ("pvp/getlevels", payload, (response, success, status) => {
			if (success) {
				if (onSuccess != null) {
					// Parsing happens only when onSuccess is set; otherwise a successful response
					// is ignored.
					try {
						var levelsResponse = response.GetRequiredValue<IList<object>> ("levels");
						var levelsParsed = new List<Level> (levelsResponse.Count);
						foreach (var lv in levelsResponse) {
							var level = lv as IDictionary<string, object>;
							if (level != null) {
								var id = level.GetRequiredValue<string> ("id"); 
								var name = level.GetValue<string> ("name");
								var designer = level.GetValue<string> ("designer");
								var filename = level.GetValue<string> ("filename");
								var nl = new Level (id, name, designer, filename);
								levelsParsed.Add (nl);
							} else {
								if (lv != null) {
									Debug.Log ("type mismatch");
								} else {
									Debug.Log ("list containing null");
								}
							}
						}
						onSuccess (levelsParsed);
					} catch (Exception e) {
						Debug.LogException (e);
					}
				}
			} else {
				if (onFail != null) {
					onFail (status);
				}
			}
		});
		return client;
	}

	/// <summary>
	/// Builds one Challenge from a list entry. challengeId, wins, draws, losses, level, boardId and
	/// modificationDate go through GetRequiredValue. The opponent fields and rewardId may be null,
	/// isCreator defaults to false, and opponentLevel and opponentLevelProgress fall back to 0. The
	/// status comes from the caller, not from the dictionary.
	/// </summary>
	Challenge ParseChallenge (IDictionary<string, object> challengeDictionary, Challenge.Status challengeStatus) {
		var challengeId = challengeDictionary.GetRequiredValue<string> ("challengeId");
		var opponentId = challengeDictionary.GetValue<string>("opponentId");
		var opponentFacebookId = challengeDictionary.GetValue<string>("opponentFacebookId");
		var opponentTwitterId = challengeDictionary.GetValue<string>("opponentTwitterId");
		var opponentTwitterHandle = challengeDictionary.GetValue<string>("opponentTwitterHandle");
		var opponentName = challengeDictionary.GetValue<string>("opponentName");
		var opponentUsername = challengeDictionary.GetValue<string>("opponentUsername");
		var opponentLevel = challengeDictionary.GetValue<long>("opponentLevel") ?? 0;
		var opponentLevelProgress = challengeDictionary.GetValue<double>("opponentLevelProgress") ?? 0;
		var wins = challengeDictionary.GetRequiredValue<long>("wins");
		var draws = challengeDictionary.GetRequiredValue<long>("draws");
		var losses = challengeDictionary.GetRequiredValue<long>("losses");
		var level = challengeDictionary.GetRequiredValue<string>("level");
		var boardId = challengeDictionary.GetRequiredValue<string>("boardId");
		var isCreator = challengeDictionary.GetValue<bool> ("isCreator", false);
		var rewardId = challengeDictionary.GetValue<string> ("rewardId");
		var opponent = new Challenge.User (opponentId, opponentFacebookId, opponentTwitterId, opponentTwitterHandle, opponentName, opponentUsername, opponentLevel, opponentLevelProgress);
		var challenge = new Challenge (challengeId, boardId, rewardId, opponent, challengeStatus, wins, draws, losses, level, isCreator);
		// modificationDate is not a constructor argument, so it is assigned onto the built object
		// afterwards.
		var modificationDate = challengeDictionary.GetRequiredValue<long>("modificationDate");
		challenge.modificationDate = modificationDate;

		return challenge;
	}

	/// <summary>
	/// Pages through the challenges against one opponent. Unlike GetChallenges, each entry carries
	/// its own status string.
	/// </summary>
	public void GetChallengesWithOpponent (Challenge.User opponent, string cursor, long pageSize, Action<ChallengePage> onSuccess, Action<ResponseStatus, string> onFail) { // Cursor optional, of course
		var payload = new Dictionary<string, object>();
		payload ["opponentId"] = opponent.userId;
		payload ["cursor"] = cursor;
		payload ["pageSize"] = pageSize;
		client.SendRequest ("pvp/getchallengesforopponent", payload, (response, success, status) => {
			if (success) {
				var challengePage = new ChallengePage ();
				try {
					var challenges = response.GetRequiredValue<IList<object>> ("challenges");
					challengePage.nextPageCursor = response.GetValue<string> ("nextPageCursor");
					challengePage.challenges = new List<Challenge> (challenges.Count);
					foreach (var item in challenges) {
						var challengeDictionary = item as IDictionary<string, object>;
						// Enum.Parse matches the enum name case-sensitively: "Active" gives
						// Challenge.Status.Active, but "active" or the empty default for a missing
						// status throws. That exception, like any other parse error, fails the
						// whole page through onFail instead of skipping the entry.
						var challengeStatusResponse = challengeDictionary.GetValue<string> ("status", string.Empty);
						var challengeStatus = (Challenge.Status)Enum.Parse(typeof(Challenge.Status), challengeStatusResponse);
						challengePage.challenges.Add (ParseChallenge (challengeDictionary, challengeStatus));
					}
				} catch (Exception e) {
					Debug.LogException (e);
					onFail (status, e.ToString ());
					return;
				}
				// onSuccess runs outside the try, so an exception thrown by the callback itself is
				// not turned into onFail.
				onSuccess (challengePage);
			} else {
				var errorMessage = response.GetValue<string> ("errorMessage", "MISSING ERROR MESSAGE!");
				onFail (status, errorMessage);
			}
		});
	}

	/// <summary>
	/// Lists the challenges in one status. The status is sent as its enum name and also stamped on
	/// every parsed challenge, so the entries need no status field. A null cursor is still sent as
	/// a key.
	/// </summary>
	public void GetChallenges (Challenge.Status challengeStatus, string cursor, long pageSize, Action<ChallengePage> onSuccess, Action<ResponseStatus, string> onFail) {
		var statusString = challengeStatus.ToString ();
		var payload = new Dictionary<string, object>();
		payload ["status"] = statusString;
		payload ["cursor"] = cursor;
		payload ["pageSize"] = pageSize;
		client.SendRequest ("pvp/getchallenges", payload, (response, success, status) => {
			if (success) {
				var challengePage = new ChallengePage ();
				try {
					var challenges = response.GetRequiredValue<IList<object>> ("challenges");
					challengePage.nextPageCursor = response.GetValue<string> ("nextPageCursor");
					challengePage.challenges = new List<Challenge> (challenges.Count);
					foreach (var item in challenges) {
						var challengeDictionary = item as IDictionary<string, object>;
						challengePage.challenges.Add (ParseChallenge (challengeDictionary, challengeStatus));
					}
				} catch (Exception e) {
					Debug.LogException (e);
					onFail (status, e.ToString ());
					return;
				}
				onSuccess (challengePage);
			} else {
				var errorMessage = response.GetValue<string> ("errorMessage", "MISSING ERROR MESSAGE!");
				onFail (status, errorMessage);
			}
		});
	}

	/// <summary>
	/// Only challengeId and boardId come from the response. The rest of the Challenge is built
	/// locally: the opponent object passed in, the requested level, Active status, a 0-0-0 record,
	/// no rewardId and isCreator true.
	/// </summary>
	public void CreateChallenge (Challenge.User opponent, string level, Action<Challenge> onSuccess, Action<ResponseStatus, string> onFail) {
		var payload = new Dictionary<string, object>();
		payload ["opponent"] = opponent.userId;
		payload ["level"] = level;
		client.SendRequest ("pvp/createchallenge", payload, (response, success, status) => {
			if (success) {
				Challenge challenge = null;
				try {
					var challengeId = response.GetRequiredValue<string> ("challengeId");
					var boardId = response.GetRequiredValue<string> ("boardId");
					challenge = new Challenge (challengeId, boardId, null, opponent, Challenge.Status.Active, 0, 0, 0, level, true);
				} catch (Exception e) {
					Debug.LogException (e);
					var errorString = e.ToString ();
					onFail (status, errorString);
					return;
				}
				onSuccess (challenge);
			} else {
				var errorMessage = response.GetValue<string> ("errorMessage", "MISSING ERROR MESSAGE!");
				onFail (status, errorMessage);
			}
		});
	}

	/// <summary>
	/// Starts a follow-up challenge. The response supplies only challengeId, so the new Challenge
	/// copies the earlier opponent and win, draw and loss counts, takes the new level, is Active
	/// with isCreator true, and has null boardId and rewardId.
	/// </summary>
	public void ContinueChallenge (Challenge previousChallenge, string level, Action<Challenge> onSuccess, Action<ResponseStatus, string> onFail) {
		var payload = new Dictionary<string, object>();
		payload ["previousChallengeId"] = previousChallenge.id;
		payload ["level"] = level;
		client.SendRequest ("pvp/continuechallenge", payload, (response, success, status) => {
			if (success) {
				Challenge challenge = null;
				try {
					var challengeId = response.GetRequiredValue<string> ("challengeId");
					challenge = new Challenge (challengeId, null, null, previousChallenge.opponent, Challenge.Status.Active, previousChallenge.wins, previousChallenge.draws, previousChallenge.losses, level, true);
				} catch (Exception e) {
					Debug.LogException (e);
					var errorString = e.ToString ();
					onFail (status, errorString);
					return;
				}
				onSuccess (challenge);
			} else {
				var errorMessage = response.GetValue<string> ("errorMessage", "MISSING ERROR MESSAGE!");
				onFail (status, errorMessage);
			}
		});
	}

	public void FinishChallenge (string challengeId, Action<string> onSuccess, Client.RequestFailedDelegate onFail) {
		var payload = new Dictionary<string, object>();
		payload ["challengeId"] = challengeId;
		client.SendRequest ("pvp/finishchallenge", payload, (response, success, status) => {
			if (success) {
				if (onSuccess != null) {
					// rewardId is optional in the response, so onSuccess may receive null.
					var rewardId = response.GetValue<string> ("rewardId");
					onSuccess (rewardId);
				}
			} else {
				onFail (status, response.GetValue<string>("errorMessage", "MISSING ERROR MESSAGE!"));
			}
		});
	}

	/// <summary>
	/// On success the response body is not read; only the optional onSuccess runs.
	/// </summary>
	public void DeclineChallenge (string challengeId, Action onSuccess, Client.RequestFailedDelegate onFail) {
		var payload = new Dictionary<string, object>();
		payload ["challengeId"] = challengeId;
		client.SendRequest ("pvp/declinechallenge", payload, (response, success, status) => {
			if (success) {
				if (onSuccess != null) {
					onSuccess ();
				}
			} else {
				onFail (status, response.GetValue<string>("errorMessage", "MISSING ERROR MESSAGE!"));
			}
		});
	}

	public void ClaimReward (string rewardId, Action<Reward> onSuccess, Client.RequestFailedDelegate onFail) {
		var payload = new Dictionary<string, object>();
		payload ["rewardId"] = rewardId;
		client.SendRequest ("pvp/claimreward", payload, (response, success, status) => {
			if (success) {
				// Nothing is read unless onSuccess is set.
				if (onSuccess != null) {
					var reward = new Reward ();
					reward.oldLevel = response.GetRequiredValue<long>("oldLevel");
					reward.newLevel = response.GetRequiredValue<long>("newLevel");
					reward.oldLevelProgress = response.GetRequiredValue<double>("oldLevelProgress");
					reward.newLevelProgress = response.GetRequiredValue<double>("newLevelProgress");
					reward.experienceEarned = response.GetRequiredValue<long>("experienceEarned");
					onSuccess (reward);
				}
			} else {
				onFail (status, response.GetValue<string>("errorMessage", "MISSING ERROR MESSAGE!"));
			}
		});
	}

	/// <summary>
	/// Reads the whole file at blobPath into memory before any request, so a missing or unreadable
	/// file throws here, in the caller. It then sends the update with endTheChallenge false.
	/// </summary>
	public void UpdateChallenge (string challengeId, string blobPath, long score, long? secondaryScore, Action onSuccess, Client.RequestFailedDelegate onFailure) {
		var blobData = File.ReadAllBytes (blobPath);

		UpdateChallenge (challengeId, score, secondaryScore, false, blobData, onSuccess, onFailure);
	}

	/// <summary>
	/// Runs as two steps. The first request carries the id, scores and end flag but no blob. If its
	/// response holds a non-empty uploadUrl, the payload is sent again to that URL as the servlet
	/// path, with blobData attached under "blob", and success is reported only once that second
	/// request succeeds. Without an uploadUrl the blob is never sent, and onSuccess runs at once.
	/// </summary>
	public void UpdateChallenge (string challengeId, long score, long? secondaryScore, bool endTheChallenge, byte[] blobData, Action onSuccess, Client.RequestFailedDelegate onFail) {
		var input = new Dictionary<string, object>();
		input ["challengeId"] = challengeId;
		input ["score"] = score;
		// A null secondaryScore is still sent as a key with a null value.
		input ["secondaryScore"] = secondaryScore;
		input ["endTheChallenge"] = endTheChallenge;
		client.SendRequest ("pvp/updatechallenge", input, (responseData, success, status) => {
			if(success) {
				try {
					var uploadUrl = responseData.GetValue<string>("uploadUrl");
					if(!string.IsNullOrEmpty(uploadUrl)) {
						// Added to the same dictionary object already handed to the first request,
						// then passed to the second.
						input["uploaded"] = true; 
						client.SendRequest (uploadUrl, input, (responseData2, success2, status2) => {
							if(!success2) {
								if(onFail != null) {
									onFail(status2, responseData2.GetValue<string>("errorMessage", "MISSING ERROR MESSAGE!"));
								}
							} else {
								if(onSuccess != null) {
									onSuccess();
								}
							}
						}, "blob", blobData);
					} else {
						if(onSuccess != null) {
							onSuccess();
						}
					}
				}
				catch {
					if(onFail != null) {
						onFail(status, responseData.GetValue<string>("errorMessage", "MISSING ERROR MESSAGE!"));
					}
				}
			} else {
				if(onFail != null) {
					onFail(status, responseData.GetValue<string>("errorMessage", "MISSING ERROR MESSAGE!"));
				}
			}
		});
	}

	/// <summary>
	/// Both callbacks are optional here.
	/// </summary>
	public void DeleteChallenge (string challengeId, Action onSuccess, Client.RequestFailedDelegate onFail) {
		var payload = new Dictionary<string, object>();
		payload ["challengeId"] = challengeId;
		client.SendRequest ("pvp/deletechallenge", payload, (response, success, status) => {
			if (success) {
				if (onSuccess != null) {
					onSuccess ();
				}
			} else {
				var errorMessage = response.GetValue<string> ("errorMessage", "MISSING ERROR MESSAGE!");
				if (onFail != null) {
					onFail (status, errorMessage);
				}
			}
		});
	}

	/// <summary>
	/// Forwards only to the shared field client.
	/// </summary>
	public void Poll () {
		client.Poll ();
	}
}
}
