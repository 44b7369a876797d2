/*
 * Fetches and caches a single highscore entry for one board (user identities, name fields, score,
 * secondary score and attempt count), stored as a JSON file named after the board. The constructor
 * puts the board id and a null reference score into the request parameters, and sets a 600-second
 * staleness window with no retry delay. The referenceScore setter keeps that parameter in step.
 * CreateItemFromDictionary builds a BetterHighscore from a response dictionary. GetAdditionalData
 * supplies the board id that it checks whenever additional data comes back.
 */
using System.Collections.Generic;
using System.IO;

namespace Drasania.Net
{
    public class CachedBetterHighscore : FileCached<BetterHighscore>
    {
        private string boardId;
        private long? m_referenceScore = null;

        public long? referenceScore {
            get {
                return m_referenceScore;
            }
            set {
                // Chained assignment writes the value to the backing field and the request
                // parameter at once, so setting null still leaves the key present with a null
                // value.
                requestParameters["referenceScore"] = m_referenceScore = value;
            }
        }

        public CachedBetterHighscore(JamManager jamManager, string boardId)
            : base(FileCacheType.JSON, GetCacheFilepath(jamManager, boardId), false, true, "getbetterhighscore")
        {
            this.boardId = boardId;
            this.staleAfterSeconds = 600f;
            this.retryAfterSeconds = 0;
            this.requestParameters["boardId"] = boardId;
            // Going through the property rather than the field puts the referenceScore key into
            // the request parameters from the start.
            this.referenceScore = null;
        }

        protected override BetterHighscore CreateItemFromDictionary(IDictionary<string, object> responseData, IDictionary<string, object> additionalData)
        {
            // With no additional data the board check is skipped and the response is accepted as
            // it is.
            if (additionalData != null)
            {
                var queryBoardId = additionalData["boardId"] as string;
                if (queryBoardId != this.boardId)
                {
                    // this can happen if a user has multiple CachedBetterHighscores objects while rapidly changing views,
                    // in which case one object's request could act on another object's cached state object.
                    return null;
                }
            }

            // Missing string keys come back as plain GetValue results, while score and attempts
            // fall back to 0 and secondaryScore to null.
            var item = new BetterHighscore()
            {
                facebookId = responseData.GetValue<string>("facebookId"),
                twitterId = responseData.GetValue<string>("twitterId"),
                twitterHandle = responseData.GetValue<string>("twitterHandle"),
                userId = responseData.GetValue<string>("userId"),
                opponentUserId = responseData.GetValue<string>("opponentUserId"),
                name = responseData.GetValue<string>("name"),
                username = responseData.GetValue<string>("username"),
                firstName = responseData.GetValue<string>("firstName"),
                lastName = responseData.GetValue<string>("lastName"),
                score = responseData.GetValue("score", 0L),
                secondaryScore = responseData.GetValue<long?>("secondaryScore", null),
                attempts = responseData.GetValue("attempts", 0L)
            };

            return item;
        }

        protected override Dictionary<string, object> GetAdditionalData()
        {
            var additionalData = new Dictionary<string, object>();
            additionalData["boardId"] = this.boardId;
            return additionalData;
        }

        private static string GetCacheFilepath(JamManager jamManager, string boardId)
        {
            // For boardId "forest" the file is userCacheDirectory/betterhighscore_forest.json,
            // provided RemoveInvalidCharacters leaves the id unchanged.
            var sanitizedName = Paths.RemoveInvalidCharacters(boardId);
            var cacheFilepath = Path.Combine(jamManager.userCacheDirectory, ("betterhighscore_" + sanitizedName + ".json"));
            return cacheFilepath;
        }

        public static void ClearCache()
        {
        }
    }
}
