/*
 * Holds board ranks parsed from a server reply laid out as parallel lists. FromDictionary reads
 * position i of the scores, ranks and numberOfScores lists for the i-th boardId. GetRankByBoardId
 * returns the first match, or a default BoardRank with every field null when no board matches.
 */
using System.Collections;
using System.Collections.Generic;

namespace Drasania.Net
{
	/// <summary>
	/// Represents a list of BoardRank instances.
	/// </summary>
	public class BoardRankList : CachedItem<BoardRankList>
	{
		public BoardRankList()
		{
			ranks = new List<BoardRank>();
		}

		public List<BoardRank> ranks { get; private set; }

		public BoardRank GetRankByBoardId(string boardId)
		{
			for (int i = 0; i < ranks.Count; i++) {
				if (ranks[i].boardId == boardId)
					return ranks[i];
			}

			return new BoardRank();
		}
		
	// Setup as a dictionary. { boardIds: [] , scores: [], ranks: [], numberOfScores: [] }
		public static BoardRankList FromDictionary(IDictionary<string, object> dict)
		{
			var boardIds = dict.GetValue<IList>("boardIds", null);
			var scores = dict.GetValue<IList>("scores", null);
			var ranks = dict.GetValue<IList>("ranks", null);
			var numberOfScores = dict.GetValue<IList>("numberOfScores", null);


			var boardRankList = new BoardRankList();
			var boardRanks = boardRankList.ranks;

			for (int i = 0; i < boardIds.Count; i++)
			{
				// Values are cast with as long?, so an entry that is not a boxed long, such as a
				// null, becomes null instead of throwing.
				var boardRank = new BoardRank() {
					boardId = boardIds[i] as string,
					score = scores[i] as long?,
					rank = ranks[i] as long?,
					numberOfScores = numberOfScores[i] as long?
				};
				
				boardRanks.Add(boardRank);
			}

			return boardRankList;
		}

		public override bool Equals(BoardRankList other)
		{
			return this.ranks.IsContentEqual(other.ranks);
		}
	}
}
