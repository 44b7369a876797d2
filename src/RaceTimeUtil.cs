/*
 * Converts race times in seconds to integer scores and back, and formats either as m:ss.fff;
 * missing or non-positive values count as invalid.
 */
using System;

public class RaceTimeUtil {
        /// <summary>
        /// Scores count microseconds: one second of race time is a score of 1,000,000.
        /// </summary>
        private static readonly long timeScoreFactor = 1000000;

        /// <summary>
        /// Formats time in "m:ss.fff" format or use invalidScoreText if score is not valid
        /// </summary>
        public static string FormatTime(float? time, string invalidScoreText = "N/A") {
            return FormatScore(TimeToScore(time), invalidScoreText);
        }

        /// <summary>
        /// Formats score in "m:ss.fff" format or use invalidScoreText if score is not valid
        /// </summary>
        public static string FormatScore(long? score, string invalidScoreText = "N/A") {
            if (score == null || (score != null && score <= 0)) return invalidScoreText;

            // cs is 1000, so dividing a score by it yields whole milliseconds; e.g. 83,456,000
            // gives 83456 ms, 83 s and "1:23.456".
            var cs = Convert.ToInt32(RaceTimeUtil.timeScoreFactor / 1000);

            var ms = Convert.ToInt32((score / cs));
            var s = ms / 1000;
            
            int timeFraction = Convert.ToInt32(ms % 1000);
            int minutes = Convert.ToInt32(s / 60);
            int seconds = Convert.ToInt32(s % 60);

            return String.Format("{0}:{1:D2}.{2:D3}", minutes, seconds, timeFraction);
        }

        public static bool IsValid(float? time) {
            return time != null
                && !float.IsNaN(time.Value)
                && time != null && time > 0;
        }

        public static bool IsValid(long? score) {
            return score != null && score > 0 && score < long.MaxValue;
        }

        public static long? TimeToScore(float? time)
        {
            if (IsValid(time))
            {
                // Convert.ToInt64 rounds to nearest, so 1.5 s becomes 1,500,000; NaN, zero or
                // negative times map to null instead.
                return Convert.ToInt64((time*RaceTimeUtil.timeScoreFactor));
            }
            else
            {
                return null;
            }
        }
        
        public static float? ScoreToTime(long? score) {
            if (IsValid(score)) {
                // Division happens in float, so large scores keep only about seven significant
                // digits.
                return Convert.ToSingle(score) / RaceTimeUtil.timeScoreFactor;
            } else {
                return null;
            }
        }
}
