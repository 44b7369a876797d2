/*
 * Fetches and caches the scores just above and just below a reference score on one board, as two
 * lists in a MultipleHighscores. The constructor sends the board id, the number of better and
 * worse entries wanted and a null reference score, with a 600-second staleness window and no retry
 * delay. CreateItemFromDictionary rejects data whose saved board id differs from this object's,
 * then maps each entry of betterScores and worseScores the same way. GetAdditionalData saves the
 * board id and both counts with the data.
 */
using System.Collections.Generic;
using System.IO;

namespace Drasania.Net
{
    public class CachedMultipleHighscores : FileCached<MultipleHighscores>
    {
        private string boardId;
        private int betterCount;
        private int worseCount;
        private long? m_referenceScore = null;

        public long? referenceScore {
            get {
                return m_referenceScore;
            }
            set {
                // Setting the property updates both the field and the referenceScore request
                // parameter in one step. The constructor's null assignment makes sure the key
                // exists.
                requestParameters["referenceScore"] = m_referenceScore = value;
            }
        }

        public CachedMultipleHighscores(JamManager jamManager, string boardId, int betterCount, int worseCount)
            : base(FileCacheType.JSON, GetCacheFilepath(jamManager, boardId), false, true, "getmultiplehighscores")
        {
            this.boardId = boardId;
            this.betterCount = betterCount;
            this.worseCount = worseCount;
            this.staleAfterSeconds = 600f;
            this.retryAfterSeconds = 0;
            this.requestParameters["boardId"] = boardId;
            this.requestParameters["betterCount"] = betterCount;
            this.requestParameters["worseCount"] = worseCount;
            this.referenceScore = null;
        }

        protected override MultipleHighscores CreateItemFromDictionary(IDictionary<string, object> responseData, IDictionary<string, object> additionalData)
        {
            // Only boardId is checked. The saved betterCount and worseCount are not compared, so
            // data fetched with other counts is still accepted.
            if (additionalData != null)
            {
                var queryBoardId = additionalData["boardId"] as string;
                if (queryBoardId != this.boardId)
                {
                    // this can happen if a user has multiple objects while rapidly changing views
                    return null;
                }
            }

            var item = new MultipleHighscores();
            // Both lists start empty, so the result holds non-null lists even when a response
            // array has no entries.
            item.betterScores = new List<MultipleHighscores.Score>();
            item.worseScores = new List<MultipleHighscores.Score>();
            var betterScores = responseData.GetValue<List<object>>("betterScores");

            foreach (var iBetterScore in betterScores)
            {
                var dBetterScore = iBetterScore as Dictionary<string, object>;
                // Entries keep the server's order. Missing strings come back as plain GetValue
                // results, while score and attempts default to 0 and secondaryScore to null.
                var score = new MultipleHighscores.Score()
                {
                    facebookId = dBetterScore.GetValue<string>("facebookId"),
                    twitterId = dBetterScore.GetValue<string>("twitterId"),
                    twitterHandle = dBetterScore.GetValue<string>("twitterHandle"),
                    userId = dBetterScore.GetValue<string>("userId"),
                    opponentUserId = dBetterScore.GetValue<string>("opponentUserId"),
                    name = dBetterScore.GetValue<string>("name"),
                    username = dBetterScore.GetValue<string>("username"),
                    firstName = dBetterScore.GetValue<string>("firstName"),
                    lastName = dBetterScore.GetValue<string>("lastName"),
                    score = dBetterScore.GetValue("score", 0L),
                    secondaryScore = dBetterScore.GetValue<long?>("secondaryScore", null),
                    attempts = dBetterScore.GetValue("attempts", 0L)
                };

                item.betterScores.Add(score);
            }

            var worseScores = responseData.GetValue<List<object>>("worseScores");

            foreach (var iWorseScore in worseScores)
            {
                var dWorseScore = iWorseScore as Dictionary<string, object>;
                // Same mapping as for the better scores, so a field added to Score must be set in
                // both initializers.
                var score = new MultipleHighscores.Score()
                {
                    facebookId = dWorseScore.GetValue<string>("facebookId"),
                    twitterId = dWorseScore.GetValue<string>("twitterId"),
                    twitterHandle = dWorseScore.GetValue<string>("twitterHandle"),
                    userId = dWorseScore.GetValue<string>("userId"),
                    opponentUserId = dWorseScore.GetValue<string>("opponentUserId"),
                    name = dWorseScore.GetValue<string>("name"),
                    username = dWorseScore.GetValue<string>("username"),
                    firstName = dWorseScore.GetValue<string>("firstName"),
                    lastName = dWorseScore.GetValue<string>("lastName"),
                    score = dWorseScore.GetValue("score", 0L),
                    secondaryScore = dWorseScore.GetValue<long?>("secondaryScore", null),
                    attempts = dWorseScore.GetValue("attempts", 0L),
                };

                item.worseScores.Add(score);
            }

            return item;
        }

        protected override Dictionary<string, object> GetAdditionalData()
        {
            var additionalData = new Dictionary<string, object>();
            additionalData["boardId"] = this.boardId;
            additionalData["betterCount"] = this.betterCount;
            additionalData["worseCount"] = this.worseCount;
            return additionalData;
        }

        private static string GetCacheFilepath(JamManager jamManager, string boardId)
        {
            // For boardId "forest" the cache file is
            // userCacheDirectory/multiplehighscores_forest.json. The counts and the reference
            // score are not part of the name, so one file per board serves every combination.
            var sanitizedName = Paths.RemoveInvalidCharacters(boardId);
            var cacheFilepath = Path.Combine(jamManager.userCacheDirectory, ("multiplehighscores_" + sanitizedName + ".json"));
            return cacheFilepath;
        }

        public static void ClearCache()
        {
        }
    }
}
