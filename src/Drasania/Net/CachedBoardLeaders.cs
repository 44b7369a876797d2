/*
 * Fetches and caches the best score per board for a set of boards, keyed by board in a
 * BoardLeaders dictionary. The constructor records the ids as a request parameter, with a
 * 600-second staleness window and a 5-second retry. SetBoardIds replaces the ids and marks the
 * cache out of date only when the list actually differs. Two results are equal when their
 * dictionaries hold the same contents.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;


namespace Drasania.Net
{
    public class BoardLeaders : CachedItem<BoardLeaders>
    {
        public Dictionary<string, BoardLeader> dict = new Dictionary<string, BoardLeader>();

        public override bool Equals(BoardLeaders other)
        {
            return this.dict.IsContentEqual(other.dict);
        }
    }

    public class CachedBoardLeaders : FileCached<BoardLeaders>
    {
        private string[] boardIds;

        public CachedBoardLeaders(JamManager jamManager, string[] boardIds)
            : base(FileCacheType.JSON, GetCacheFilepath(jamManager, boardIds), false, true, "getbestscores")
        {
            this.boardIds = boardIds;
            this.staleAfterSeconds = 600f;
            this.retryAfterSeconds = 5f;
            this.requestParameters["boardIds"] = boardIds;
        }

        public void SetBoardIds(string[] boardIds)
        {
            var changed = false;

            // Comparison is by position, so the same ids in a different order count as a change. A
            // null argument throws here on Length.
            if (boardIds.Length != this.boardIds.Length)
            {
                changed = true;
            }
            else
            {
                for (int i = 0; i < boardIds.Length; ++i)
                {
                    if (boardIds[i] != this.boardIds[i])
                    {
                        changed = true;
                        break;
                    }
                }
            }

            if (changed)
            {
                MarkOutOfDate();
                this.boardIds = boardIds;
                this.requestParameters["boardIds"] = boardIds;
            }
        }

        protected override BoardLeaders CreateItemFromDictionary(IDictionary<string, object> responseData, IDictionary<string, object> additionalData)
        {
            var result = new BoardLeaders();
            var bestScores = (IList)responseData.GetRequiredValue<IList>("bestScores");

            for (int i = 0; i < bestScores.Count; ++i) {
                var dict = bestScores[i] as IDictionary<string, object>;
                var bestScore = new BestScoreGlobal(dict);
                // If two entries name the same board, the later one overwrites the earlier one.
                result.dict[bestScore.board] = new BoardLeader(bestScore);
            }

            return result;
        }

        private static string GetCacheFilepath(JamManager jamManager, string[] boardIds)
        {
            // Only the first id names the file, so the array must be non-empty: ["a","b"] gives
            // boardleaders_a.json. SetBoardIds never changes this path, because it is fixed in the
            // constructor.
            var sanitizedName = Paths.RemoveInvalidCharacters(boardIds[0]);
            var cacheFilepath = Path.Combine(jamManager.userCacheDirectory, ("boardleaders_" + sanitizedName + ".json"));
            return cacheFilepath;
        }

        public static void ClearCache()
        {
        }
    }
}
