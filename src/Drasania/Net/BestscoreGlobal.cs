/*
 * Fetches global best scores for leaderboards from the server and turns each reply dictionary into
 * a BestScoreGlobal whose properties are read-only from outside. GetBestScoreGlobal asks for one
 * board and builds the object from the whole response. GetBestScores asks for several boards and
 * builds one object per entry in the response's bestScores list. Both helpers report failure
 * through onFailed with the status and an error message, and skip either callback when it is null.
 */
using System;
using System.Collections.Generic;

namespace Drasania.Net
{
	public class BestScoreGlobal
	{
		/// <summary>
		/// Only userId and board are read with GetRequiredValue. Every other field goes through
		/// GetValue with a fallback of null, or 0 for score, so a missing secondaryScore stays null
		/// instead of looking like a zero score.
		/// </summary>
		public BestScoreGlobal(IDictionary<string, object> highscore)
		{
			facebookId = highscore.GetValue("facebookId", (string)null);
			
			twitterId = highscore.GetValue("twitterId", (string)null);
			twitterHandle = highscore.GetValue("twitterHandle", (string)null);
			userId = highscore.GetRequiredValue<string>("userId");
			opponentId = highscore.GetValue("opponentId", (string)null);
			name = highscore.GetValue("name", (string)null);
			username = highscore.GetValue("username", (string)null);
			firstName = highscore.GetValue("firstName", (string)null);
			lastName = highscore.GetValue("lastName", (string)null);
			board = highscore.GetRequiredValue<string>("board");
			score = highscore.GetValue("score", (long)0);
			secondaryScore = highscore.GetValue<long?>("secondaryScore", null);
		}

		public string facebookId { get; private set; }
		public string twitterId { get; private set; }
		public string twitterHandle { get; private set; }
		public string userId { get; private set; }
		public string opponentId { get; private set; }
		public string name { get; private set; }
		public string username { get; private set; }
		public string firstName { get; private set; }
		public string lastName { get; private set; }
		public string board { get; private set; } 
		public long score { get; private set; }
		public long? secondaryScore { get; private set; }
		

		public static void GetBestScoreGlobal(Client client, string boardId, Action<BestScoreGlobal> onSuccess, Action<ResponseStatus, string> onFailed)
		{
			var requestData = new Dictionary<string, object>() {
				{ "boardId", boardId }
			};
			
			client.SendRequest("getbestscoreglobal", requestData, (responseData, success, status) =>
			{
				// A failed reply returns before any object is built, so onSuccess is never called
				// for a failed request.
				if (success == false) 
				{
					if (onFailed != null)
						onFailed(status, responseData.GetValue("errorMessage", "MISSING ERROR MESSAGE!"));
					return;
				}
				
				BestScoreGlobal bestScore = new BestScoreGlobal(responseData);
				
				if (onSuccess != null)
					onSuccess(bestScore);
			});
		}
		
		
		public static void GetBestScores(Client client, string[] boardIds, Action<List<BestScoreGlobal>> onSuccess, Action<ResponseStatus, string> onFailed)
		{
			var requestData = new Dictionary<string, object>() {
				{ "boardIds", boardIds }
			};
			
			client.SendRequest("getbestscores", requestData, (responseData, success, status) => 
			{
				if (success == false) 
				{
					if (onFailed != null)
						onFailed(status, responseData.GetValue("errorMessage", "MISSING ERROR MESSAGE!"));
					return;
				}
				
				// The result follows the order of the server's bestScores list and has one entry
				// per element of it, not one per requested boardId.
				var bestScores = new List<BestScoreGlobal>();
				
				var shallowBestScores = responseData.GetRequiredValue<System.Collections.IList>("bestScores");
				for (int i = 0; i < shallowBestScores.Count; i++)
				{
					IDictionary<string, object> shallowBestScore = shallowBestScores[i] as IDictionary<string, object>;
					BestScoreGlobal bestScore = new BestScoreGlobal(shallowBestScore);
					bestScores.Add(bestScore);
				}
				
				if (onSuccess != null)
					onSuccess(bestScores);
			});
		}
	}
}
