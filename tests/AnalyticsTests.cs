/*
 * Runs the built game twice on one data folder and reads its saved preferences between the runs.
 * The first script pauses, resumes and wins the first novice track at full throttle. The second
 * races the same track, and the streak counters in PlayerPrefs.json must move from a win to a
 * loss.
 */
using System.IO;
using System.Linq;
using System.Text.Json;
using Xunit;

namespace Motocross.Tests
{
	using Assert = Xunit.Assert;

	/// <summary>Analytics calls at start, pause and level start reach the Android bridge; the streaks follow the races.</summary>
	public class AnalyticsTests
	{
		/// <summary>
		/// Reads one integer from the PlayerPrefs.json the game left in DATA. GetProperty throws if
		/// KEY is absent, so a missing pref fails the test rather than reading as 0.
		/// </summary>
		static int Pref(string data, string key)
		{
			return JsonDocument.Parse(File.ReadAllText(Path.Combine(data, "PlayerPrefs.json"))).RootElement.GetProperty(key).GetInt32();
		}

		[Fact]
		public void AWinThenALossMoveTheStreaks()
		{
			string data = GameRun.NewDataFolder();
			string output = GameRun.Run(data, new[] { "wait 3", "pause", "resume" }.Concat(GameRun.ToTrack("Button0", GameRun.FullThrottle)).Append("quit").ToArray());

			Assert.Contains("TalkingDataAndroid.cs Pause", output);
			Assert.Contains("TalkingDataAndroid.cs Resume", output);
			Assert.Contains("TalkingDataAndroid.cs logEvent", output);
			Assert.DoesNotContain("Exception", output);
			Assert.Equal(1, Pref(data, "win streak"));

			// This run keeps the same folder, so the win streak of 1 from the first run is the one
			// that must drop to 0. The throttle is released early and pressed again later, and the
			// assertions below expect this race to end as a loss.
			GameRun.Run(data, GameRun.ToTrack("Button0", "press Accelerate", "wait 2", "release Accelerate", "wait 4",
				"press Accelerate", "wait 20", "release Accelerate", "wait 6", "quit"));
			Assert.Equal(0, Pref(data, "win streak"));
			Assert.Equal(1, Pref(data, "lose streak"));
		}
	}
}
