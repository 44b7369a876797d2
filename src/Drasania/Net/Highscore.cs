/*
 * Holds leaderboard scores and fetches them through an authenticated client, keeping a static
 * cache keyed by board and user. The shorter GetHighscores overloads pass defaults into the full
 * one. It sends a "gethighscores" request and then returns whatever the cache holds for the
 * requested boards when its final loop runs. The response callback parses each entry, overwrites
 * its cache slot and passes the fresh list to onSuccess.
 */
using System;
using System.Collections.Generic;

namespace Drasania.Net
{
	public class Highscore : IComparable<Highscore>
	{
		/// <summary>
		/// Shared by every call and never cleared. Keys are boardId + "|" + userId, so a null
		/// userId gives a key like "b1|", kept apart from per-user entries.
		/// </summary>
		private static Dictionary<string, Highscore> cachedHighscores = new Dictionary<string, Highscore>();

		/// <summary>
		/// Used only by the response parser, which leaves name, username and the social ids null.
		/// </summary>
		private Highscore() {}

		public Highscore(string userId, string facebookId, string twitterId, string twitterHandle, string name, string username, long score, long? secondaryScore)
		{
			this.userId = userId;
			this.facebookId = facebookId;
			this.twitterId = twitterId;
			this.twitterHandle = twitterHandle;
			this.name = name;
			this.username = username;
			this.score = score;
			this.secondaryScore = secondaryScore;
		}
		
		// Parameters sent with each request
		public string boardId { get; private set; }
		public string userId { get; private set; }

		// Properties that come in the response
		public string name;
		public string username;
		public string facebookId { get; private set; }
		public string twitterId { get; private set; }
		public string twitterHandle { get; private set; }
		public long score { get; private set; }
		public long? secondaryScore { get; private set; }
		public long attempts { get; private set; }
		public bool isFriend;
		
		/// <summary>
		/// Orders by score, then by secondaryScore with a missing value counted as 0; for example,
		/// 10/null against 10/5 compares 0 with 5, so the first sorts lower.
		/// </summary>
		public int CompareTo(Highscore otherHighscore)
		{
			int cmp = score.CompareTo(otherHighscore.score);
			if (cmp == 0) {
				cmp = (secondaryScore ?? 0).CompareTo(otherHighscore.secondaryScore ?? 0);
			}
			return cmp;
		}

		/*
		// Sends off a request and returns any cached/locally stored highscores
		*/
		public static List<Highscore> GetHighscores(AuthenticatedClient client, List<string> boardIds, Action<List<Highscore>> onSuccess)
		{
			return GetHighscores(client, boardIds, onSuccess, null);
		}

		public static List<Highscore> GetHighscores(AuthenticatedClient client, List<string> boardIds, Action<List<Highscore>> onSuccess, Action<ResponseStatus, string> onFailed)
		{
			return GetHighscores(client, boardIds, null, onSuccess, onFailed);
		}

		public static List<Highscore> GetHighscores(AuthenticatedClient client, List<string> boardIds, string userId, Action<List<Highscore>> onSuccess, Action<ResponseStatus, string> onFailed)
		{
			// Parameters sent with each request
			IDictionary<string, object> parameters = new Dictionary<string, object>();
			parameters["boardIds"] = boardIds;
			// The shorter overloads pass null here, and the null is still stored under "userId".
			parameters["userId"] = userId;
			
			// Send request
			client.SendRequest("gethighscores", parameters, (IDictionary<string, object> responseData, bool success, ResponseStatus status) => {
				if (!success) {
					if (onFailed != null) {
						onFailed(status, responseData.GetValue<string>("errorMessage", "MISSING ERROR MESSAGE!"));
					}
				} else {
					List<object> highscoresData = responseData.GetRequiredValue<List<object>>("highscores");
					
					// Parse json into Highscore objects
					List<Highscore> highscores = new List<Highscore>();
					
					foreach (object data in highscoresData) {
						// Each entry must be a Dictionary<string, object>, or this cast throws
						// inside the callback.
						Dictionary<string, object> highscoreData = (Dictionary<string, object>)data;
						Highscore highscore = new Highscore {
							boardId = highscoreData.GetRequiredValue<string>("boardId"),
							userId = userId,
							score = highscoreData.GetValue<long>("score", 0L),
							secondaryScore = highscoreData.GetValue<long?>("secondaryScore", null),
							attempts = highscoreData.GetValue<long>("attempts", 0L),
						};

						// Cache highscores
						cachedHighscores[highscore.boardId + "|" + userId] = highscore;
						
						highscores.Add(highscore);
					}
					// onSuccess is called without a null check.
					onSuccess(highscores); // Call the callback with the results
				}
			});
			
			// Return cached highscores (if any)
			List<Highscore> cachedResults = new List<Highscore>();
			// Builds the same key as the cache write, so a board with no stored entry is simply
			// skipped.
			foreach (string boardId in boardIds) {
				if (cachedHighscores.ContainsKey(boardId + "|" + userId)) {
					cachedResults.Add(cachedHighscores[boardId + "|" + userId]);
				}
			}
			return cachedResults;
		}
	}
}
