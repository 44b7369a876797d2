using UnityEngine;
using System;
using System.Collections.Generic;

namespace Drasania.Net
{
	/// <summary>
	/// Represent a user's the board ranks, a combination of score (the user's score), 
	/// rank (position of the user's score among all others) and numberOfScores (the 
	/// total size the list)
	/// </summary>
	public struct BoardRank : IEquatable<BoardRank>
	{
		/// <summary>
		/// The BoardRank will simply not have a rank if the numbe of scores is greater 
		/// than the precise rank limit. Instead return a simple "N/A" for simplicity.
		/// </summary>
		public override string ToString()
		{
			// Both values must be present to show a rank. For example, rank 4 of 1234 scores
			// prints "5 / 1,234".
			if (numberOfScores.HasValue && rank.HasValue)		
				return string.Format("{0:n0} / {1:n0}", rank.Value + 1, numberOfScores); // Rank is stored as "array index"-stype (starts at 0, not 1)
			else
				return "N/A";
		}
		

		public string boardId;
		public long? score;
		public long? rank;
		public long? numberOfScores;
		
		/// <summary>
		/// Sent as "preciseRankLimit" with every rank request; changing it alters what every later
		/// request asks the server for.
		/// </summary>
		public static int PreciseRankLimit = 100;
		
		public static void GetBoardRanks(AuthenticatedClient client, string[] boardIds, Action<BoardRankList> onSuccess, Action<ResponseStatus, string> onFailed)
		{
			var requestData = new Dictionary<string, object>() {
				{ "boardIds", boardIds },
				{ "scores", null },
				{ "preciseRankLimit", PreciseRankLimit },
			};
			
			client.SendRequest("getrankfromscore", requestData, (responseData, success, status) =>
			{
				if (success == false) 
				{
					if (onFailed != null)
						onFailed(status, responseData.GetValue("errorMessage", "MISSING ERROR MESSAGE!"));
					return;
				}
				
				
				BoardRankList boardRankList = null;
				
				// A malformed response is reported through onFailed with the exception text, using
				// the status of a request that otherwise succeeded.
				try
				{					
					boardRankList = BoardRankList.FromDictionary(responseData);
				}
				catch (Exception ex)
				{
					if (onFailed != null)
						onFailed(status, ex.ToString());
					return;
				}
				
				if (onSuccess != null)
					onSuccess(boardRankList);
			});
		}
		
		
		public bool Equals(BoardRank other)
		{
			return boardId == other.boardId && 
				score == other.score && 
				rank == other.rank && 
				numberOfScores == other.numberOfScores;
		}
	}
}
