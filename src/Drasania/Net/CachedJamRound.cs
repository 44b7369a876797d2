/*
 * Fetches and caches a jam round, either the current one or one chosen by id, and converts the
 * response into a JamRound with its levels. The response gives open and close times as offsets,
 * which are turned into absolute times from a request time. GetAdditionalData saves that request
 * time as ticks, and CreateItemFromDictionary restores it when additional data is supplied. After
 * an update, the downloaded attempt counts of each level are recorded in the private profile,
 * which is then saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Drasania.Net
{
    public class CachedJamRound : FileCached<JamRound>
    {
        /// <summary>
        /// Base time for openTime and closeTime. It is reassigned at the start of every
        /// CreateItemFromDictionary call.
        /// </summary>
        private DateTime requestTime;

        public CachedJamRound(string userCacheDirectory)
            : base(FileCacheType.JSON, Path.Combine(userCacheDirectory, "round.msm2"), true, true, "jam/getcurrentround")
        {
            this.staleAfterSeconds = 600f;
            this.retryAfterSeconds = 7f;
        }

        public CachedJamRound(string userCacheDirectory, string roundId)
            : base(FileCacheType.JSON, Path.Combine(userCacheDirectory, "round-" + Paths.RemoveInvalidCharacters(roundId) + ".msm2"), true, true, "jam/getround")
        {
            this.staleAfterSeconds = 600f;
            this.retryAfterSeconds = 7f;
            this.requestParameters.Add("roundId", roundId);
        }

        protected override JamRound CreateItemFromDictionary(IDictionary<string, object> responseData, IDictionary<string, object> additionalData)
        {
            // Without additional data the server time (where available) is used. Otherwise the
            // saved ticks are restored, so the stored offsets resolve against the original request
            // time and not the load time.
            if (additionalData == null) this.requestTime = TimeUtil.serverTimeIfAvailable;
            else this.requestTime = new DateTime(additionalData.GetRequiredValue<long>("requestTime"));

            var dictLevels = responseData.GetValue<IList<object>>("levels", new List<object>());
            var levels = new List<JamRound.Level>(dictLevels.Count);

            // The explicit cast in foreach throws InvalidCastException if a level entry is not a
            // string-keyed dictionary.
            foreach (IDictionary<string, object> dictLevel in dictLevels)
            {

                var properties = dictLevel.GetValue<Dictionary<string, object>>("properties", new Dictionary<string, object>());

                // laps is read from properties as a string that defaults to "2" and is parsed with
                // int.Parse, which throws on non-numeric text. The count fields default to 0,
                // while secondaryScore stays null when missing.
                var level = new JamRound.Level()
                {
                    id = dictLevel.GetRequiredValue<string>("id"),
                    name = dictLevel.GetRequiredValue<string>("name"),
                    designer = dictLevel.GetValue<string>("designer"),
                    boardId = new BoardId(dictLevel.GetRequiredValue<string>("boardId")),
                    gameMode = properties.GetValue<string>("gameMode"),
                    laps = int.Parse(properties.GetValue<string>("laps", "2")),
                    attempts = dictLevel.GetValue<long>("attempts") ?? 0L,
                    userAttempts = dictLevel.GetValue<long>("userAttempts") ?? 0L,
                    score = dictLevel.GetValue<long>("score") ?? 0L,
                    secondaryScore = dictLevel.GetValue<long>("secondaryScore"),
                };

                levels.Add(level);
            }

            // Both defaults equal 7 days in milliseconds (604,800,000): a missing opensInMilli
            // puts the opening a week before requestTime, and a missing closesInMilli puts the
            // close a week after. For example, opensInMilli = -3,600,000 with a 12:00 request
            // gives an openTime of 11:00.
            var openInMilliseconds = responseData.GetValue<long>("opensInMilli", -TimeSpan.FromDays(7).Ticks / TimeSpan.TicksPerMillisecond);
            var closeInMilliseconds = responseData.GetValue<long>("closesInMilli", TimeSpan.FromDays(7).Ticks / TimeSpan.TicksPerMillisecond);

            var round = new JamRound()
            {
                id = responseData.GetValue<string>("id"),
                name = responseData.GetValue<string>("name"),
                roundNumber = responseData.GetValue("roundNumber", 0L),
                previousRoundId = responseData.GetValue<string>("previousRoundId"),
                openTime = this.requestTime.AddMilliseconds(openInMilliseconds),
                closeTime = this.requestTime.AddMilliseconds(closeInMilliseconds),
                boardId = new BoardId(responseData.GetValue<string>("boardId")),
                attempts = responseData.GetValue<long>("attempts") ?? 0L,
                userAttempts = responseData.GetValue<long>("userAttempts") ?? 0L,
                players = responseData.GetValue<long>("players") ?? 0L,
                premiumRoundsLeft = responseData.GetValue<long>("premiumRoundsLeft") ?? 0L,
                starStreak = responseData.GetValue<long>("starStreak") ?? 0L,
                eventId = responseData.GetValue<string>("eventId"),
                levels = levels.ToArray(),
            };

            // Back-references are set after the round exists. The array from ToArray holds the
            // same Level objects, so these writes also show through round.levels.
            for (int i = 0; i < levels.Count; ++i) {
                levels[i].jamRound = round;
                levels[i].index = i;
            }

            return round;
        }

        protected override void OnUpdatedCached(JamRound round)
        {
            // Store the downloaded attempt counts in the profile right away
            foreach (var level in round.levels)
            {
                PrivateProfile.instance.attempts.DidDownloadAttempts(level.CreateTrackDescriptor());
            }
            // Saved once after all levels are recorded rather than once per level.
            PrivateProfile.instance.Save();
        }

        protected override Dictionary<string, object> GetAdditionalData()
        {
            var additionalData = new Dictionary<string, object>();
            additionalData["requestTime"] = this.requestTime.Ticks;
            return additionalData;
        }
    }
}
