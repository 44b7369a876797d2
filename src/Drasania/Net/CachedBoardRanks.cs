/*
 * Fetches and caches rank data for a set of boards and parses it with
 * BoardRankList.FromDictionary. The constructor seeds the request parameters with the board ids, a
 * null scores entry and BoardRank.PreciseRankLimit, with a 600-second staleness window and a
 * 5-second retry. SetBoardIds swaps the ids and marks the cache out of date only when the list
 * differs in length or at any position.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;


namespace Drasania.Net
{
    public class CachedBoardRanks : FileCached<BoardRankList>
    {
        private string[] boardIds;

        public CachedBoardRanks(JamManager jamManager, string[] boardIds)
            : base(FileCacheType.JSON, GetCacheFilepath(jamManager, boardIds), false, true, "getrankfromscore")
        {
            this.boardIds = boardIds;
            this.staleAfterSeconds = 600f;
            this.retryAfterSeconds = 5f;
            this.requestParameters["boardIds"] = boardIds;
            this.requestParameters["scores"] = null;
            this.requestParameters["preciseRankLimit"] = BoardRank.PreciseRankLimit;
        }

        public void SetBoardIds(string[] boardIds)
        {
            var changed = false;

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

        protected override BoardRankList CreateItemFromDictionary(IDictionary<string, object> responseData, IDictionary<string, object> additionalData)
        {
            // No board check is made here, so additionalData is ignored and any response is
            // accepted.
            var item = BoardRankList.FromDictionary(responseData);
            return item;
        }

        private static string GetCacheFilepath(JamManager jamManager, string[] boardIds)
        {
            // As with the board leaders, only the first id names the file. An empty array throws
            // IndexOutOfRangeException.
            var sanitizedName = Paths.RemoveInvalidCharacters(boardIds[0]);
            var cacheFilepath = Path.Combine(jamManager.userCacheDirectory, ("boardranks_" + sanitizedName + ".json"));
            return cacheFilepath;
        }

        public static void ClearCache()
        {
        }
    }
}
