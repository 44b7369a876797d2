using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.Json;
using Xunit;

namespace Motocross.Tests
{
	using Assert = Xunit.Assert;

	/// <summary>The Jam against the server stand-in holding a round of two levels and an event.</summary>
	public class JamTests
	{
		/// <summary>
		/// CallerFilePath supplies this source file's path at compile time, so the content folder
		/// is found next to the tests whatever the working directory is.
		/// </summary>
		static string Content([CallerFilePath] string self = "") { return Path.Combine(Path.GetDirectoryName(self), "..", "content"); }

		/// <summary>From the main menu's Jam button through the tutorial and the Google Play sign-in to the Jam main menu.</summary>
		static readonly string[] SignInToJam = {
			"wait 3", "click MainMenu/Jam", "wait 1", "click Next", "wait 0.5", "click Next", "wait 0.5", "click Final", "wait 2",
			"click VendorSpecific", "wait 3", "click RegionDropDownButton", "wait 1", "click Entry", "wait 1", "click Done", "wait 2",
			"type inputField rider", "wait 2", "click Done", "wait 3", "click Done", "wait 4" };

		/// <summary>A call as the client makes it (form field json); the reply's fields.</summary>
		internal static JsonElement Post(ServerRun server, string servlet, object data, JsonElement? user = null, byte[] blob = null)
		{
			// The payload always sits under "data"; userId and password are copied from a sign-in
			// reply only when one is passed.
			var envelope = new Dictionary<string, object> { ["data"] = data };
			if (user != null)
			{
				envelope["userId"] = user.Value.GetProperty("userId").GetString();
				envelope["password"] = user.Value.GetProperty("password").GetString();
			}
			using (var http = new HttpClient())
			using (var form = new MultipartFormDataContent())
			{
				form.Add(new StringContent(JsonSerializer.Serialize(envelope)), "json");
				if (blob != null) form.Add(new ByteArrayContent(blob), "blob", "blob");
				// Blocks on each async step; a reply that is not JSON makes JsonDocument.Parse
				// throw.
				string reply = http.PostAsync(server.Url + "/" + servlet, form).Result.Content.ReadAsStringAsync().Result;
				return JsonDocument.Parse(reply).RootElement;
			}
		}

		internal static JsonElement SignIn(ServerRun server, string playerId)
		{
			return Post(server, "login/googleplay", new { playerId, name = playerId });
		}

		/// <summary>
		/// Milliseconds in a day, 24 × 60 × 60 × 1000, matching the epoch-millisecond times from
		/// Now.
		/// </summary>
		static readonly long day = 86400000;
		static long Now { get { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); } }

		/// <summary>A round of the two levels, open between the times (ms since the epoch).</summary>
		static object Round(int number, long opens, long closes, string eventId = null)
		{
			// Board ids follow the number: round 7 gives "jam-r7" with level boards "jam-r7-l1"
			// and "jam-r7-l2", the ids PostOpponents and the assertions use.
			return new {
				id = "r" + number, name = "Week " + number, roundNumber = number, opens, closes, boardId = "jam-r" + number, eventId,
				levels = new[] {
					new { id = "lvl1", name = "Hill Rush", boardId = "jam-r" + number + "-l1", designer = "Ann", properties = new { gameMode = "race", laps = "1" } },
					new { id = "lvl2", name = "Mud Bath", boardId = "jam-r" + number + "-l2", designer = "Bo", properties = new { gameMode = "race", laps = "1" } } } };
		}

		static void WriteRounds(ServerRun server, params object[] rounds)
		{
			// Replaces the whole round list on each call; the jam folder must already exist, which
			// JamServer ensures.
			File.WriteAllText(Path.Combine(server.DataDir, "jam", "rounds.json"), JsonSerializer.Serialize(rounds));
		}

		/// <summary>Round 7 open for three days; levels from the career tracks; with an event and its art, or none.</summary>
		static ServerRun JamServer(bool withEvent)
		{
			var server = new ServerRun();
			long now = Now;
			Directory.CreateDirectory(Path.Combine(server.DataDir, "jam", "levels"));
			File.Copy(Path.Combine(Content(), "Tracks", "novice01.zip", "novice01.trk"), Path.Combine(server.DataDir, "jam", "levels", "lvl1.trk"));
			File.Copy(Path.Combine(Content(), "Tracks", "novice02.zip", "novice02.trk"), Path.Combine(server.DataDir, "jam", "levels", "lvl2.trk"));
			// Round 7 opened a day ago and closes in three days; it names event "ev1" only when
			// the event is written.
			WriteRounds(server, Round(7, now - day, now + 3 * day, withEvent ? "ev1" : null));
			if (withEvent)
				File.WriteAllText(Path.Combine(server.DataDir, "events.json"), JsonSerializer.Serialize(new[] { new {
					id = "ev1", start = now - day, end = now + 7 * day, texts = new { jam_url = "http://127.0.0.1/jam" },
					files = new Dictionary<string, int[]> { ["main_menu_jam_button_up_v2"] = new[] { 120, 60 }, ["main_menu_jam_button_down_v2"] = new[] { 120, 60 },
						["jam_logo"] = new[] { 200, 100 }, ["jam_background"] = new[] { 64, 64 } } } }));
			return server;
		}

		/// <summary>Three players with a time and its replay (a career ghost, zipped as the game does) on level 1;
		/// rival2's blob is zipped as well but holds no replay.</summary>
		static void PostOpponents(ServerRun server)
		{
			// The good blob is a career replay zipped under the entry "blob"; the broken one zips
			// a 64-byte buffer under the same entry, so it unpacks but holds no replay.
			var blob = new MemoryStream();
			using (var replay = File.OpenRead(Path.Combine(Content(), "Tracks", "novice01.zip", "novice01.replay")))
				ZipUtil.PackFile("blob", replay, blob);
			var broken = new MemoryStream();
			ZipUtil.PackFile("blob", new MemoryStream(new byte[64]), broken);
			// Scores come out as 21000, 22000 and 23000 for rival1 to rival3; only rival2 gets the
			// broken blob.
			for (int i = 1; i <= 3; i++)
			{
				var user = SignIn(server, "rival" + i);
				Post(server, "updateuser", new { username = "rival" + i }, user);
				string uuid = Guid.NewGuid().ToString("N");
				var board = new[] { "jam-r7-l1" };
				// The same UUID ties the score to the blob uploaded next.
				Post(server, "sethighscore", new { boardId = board, score = 20000L + i * 1000, UUID = uuid, blobless = false }, user);
				Post(server, "uploadhighscoreblob", new { boardId = board, UUID = uuid }, user, (i == 2 ? broken : blob).ToArray());
			}
		}

		[Fact]
		public void JamListsTheRoundAndRacesRivalsOnlyWithPremiumRounds()
		{
			using (ServerRun server = JamServer(true))
			{
				PostOpponents(server);
				string data = GameRun.NewDataFolder();
				string first = server.Run("rider", data, SignInToJam.Concat(new[] { "tree", "click Level0/Button", "wait 1", "tree", "quit" }).ToArray());
				// Element 0 is the output before the first tree, so trees[1] is the Jam main menu
				// and trees[2] the screen after tapping the first level.
				string[] trees = first.Split("> tree");
				Assert.Contains("JamMain [", trees[1]);
				Assert.Contains("lblRoundName [UILabel] \"Week 7\"", trees[1]);
				Assert.Contains("\"Hill Rush\"", trees[1]);
				Assert.Contains("\"Mud Bath\"", trees[1]);
				Assert.Contains("EventLogo [UISprite, BoxCollider, UIButton] sprite=jam_logo", trees[1]);
				// Exactly one cached round file must exist anywhere under temp/Jam.
				Assert.Single(Directory.GetFiles(Path.Combine(data, "temp", "Jam"), "round.msm2", SearchOption.AllDirectories));
				Assert.Contains("PremiumJamNagTeaser", trees[2]);

				Post(server, "jam/purchasepremiumrounds", new { premiumRoundsPurchased = 1 }, SignIn(server, "rider"));
				// The second run reuses the data folder and starts from the main menu without the
				// sign-in script; trees[2] is the rival list, trees[3] the results after level 0,
				// and trees[4] the Jam menu after both levels.
				string second = server.Run("rider", data, "wait 3", "tree", "click MainMenu/Jam", "wait 3", "click Level0/Button", "wait 1", "click OK",
					"wait 3", "tree", "click Revert", "wait 1", "press Accelerate", "wait 14", "release Accelerate", "wait 8", "tree",
					"click ExitToMenu", "wait 4", "click MainMenu/Jam", "wait 3", "click Level1/Button", "wait 4", "press Accelerate", "wait 14", "release Accelerate", "wait 8",
					"click ExitToMenu", "wait 4", "click MainMenu/Jam", "wait 4", "tree", "quit");
				trees = second.Split("> tree");
				Assert.Contains("Jam [UISprite, UIButton, MenuButton] sprite=main_menu_jam_button_up_v2", trees[1]);
				Assert.True(File.Exists(Path.Combine(data, "temp", "Jam", "Tracks", "jam-r7-l1")));
				Assert.Contains("\"rival3\"", trees[2]);
				Assert.Contains("\"rival1\"", trees[2]);
				// The results rank every rival; rival2, whose replay did not load, has no time.
				Assert.Matches("\"rival3\"\\s+time \\[UILabel\\] \"0:\\d\\d\\.\\d+\"", trees[3]);
				Assert.Matches("\"rival2\"\\s+time \\[UILabel\\] \"N/A\"", trees[3]);
				string me = SignIn(server, "rider").GetProperty("userId").GetString();
				var store = JsonDocument.Parse(File.ReadAllText(Path.Combine(server.DataDir, "store.json"))).RootElement;
				Assert.True(store.GetProperty("scores").GetProperty("jam-r7-l1").TryGetProperty(me, out _));
				// The first value stored for the rider under round r7 must be at least 1.
				Assert.True(store.GetProperty("jamattempts").GetProperty("r7").GetProperty(me)[0].GetInt64() >= 1);
				// Both levels raced: the round's combined time ranks first of one on the summary.
				Assert.Contains("lblGlobalRank [UILabel] \"1\"", trees[4]);
				Assert.Contains("lblGlobalPlayers [UILabel] \" / 1\"", trees[4]);
				Assert.Contains("lblNumPremiumLeft [UILabel] \"1\"", trees[4]);

				// Round 8: the one round bought was spent racing round 7, so none is left and the nag is back.
				WriteRounds(server, Round(7, Now - 2 * day, Now - 1000), Round(8, Now - 1000, Now + 6 * day));
				string third = GameRun.LastTree(server.Run("rider", data, "wait 3", "click MainMenu/Jam", "wait 4", "click Level0/Button", "wait 1", "tree", "quit"));
				Assert.Contains("lblNumPremiumLeft [UILabel(off)]", third);
				Assert.Contains("PremiumJamNagTeaser", third);
			}
		}

		[Fact]
		public void ANewRoundMovesTheJamDivisionOnAndTheProfileOpens()
		{
			using (ServerRun server = JamServer(false))
			{
				string data = GameRun.NewDataFolder();
				WriteRounds(server, Round(7, Now - 2 * day, Now - 1000));
				string first = server.Run("rider", data, SignInToJam.Concat(new[] { "click Level0/Button", "wait 1", "tree", "quit" }).ToArray());
				Assert.Contains("header [UILabel] \"The Jam\"", GameRun.LastTree(first));
				// A closed round's level takes no tap (no premium nag, no download).
				Assert.Contains("Level0/Button takes no taps now", first);
				Assert.DoesNotContain("PremiumJamNagTeaser", GameRun.LastTree(first));
				// A blobless round-board score for the rider on round 7.
				Post(server, "sethighscore", new { boardId = new[] { "jam-r7" }, score = 19000L, UUID = "u1", blobless = true }, SignIn(server, "rider"));
				Post(server, "jam/purchasepremiumrounds", new { premiumRoundsPurchased = 1 }, SignIn(server, "rider"));
				// Removing level 1's track on the server makes the round 8 download fail, as
				// asserted for trees[2].
				File.Delete(Path.Combine(server.DataDir, "jam", "levels", "lvl1.trk"));
				WriteRounds(server, Round(7, Now - 2 * day, Now - 1000), Round(8, Now - 1000, Now + 6 * day));

				// Trees in order: [1] main menu, [2] download alert, [3] division leaderboard, [4]
				// profile, [5] Twitter dialog, [6] awards, [7] profile picture.
				string second = server.Run("rider", data, "wait 3", "tree", "click MainMenu/Jam", "wait 4", "click Level0/Button", "wait 1", "click OK", "wait 3", "tree",
					"click 确认", "wait 1", "click RoundLeaderboard", "wait 2", "click tabs/Division", "wait 2", "tree",
					"click TrackLeaderboard/Back", "wait 2", "click Profile", "wait 2", "tree", "click Twitter", "wait 1", "tree", "click 确认", "wait 1",
					"click Awards", "wait 2", "tree", "click Awards/Back", "wait 2", "click ProfilePicture", "wait 2", "tree", "quit");
				string[] trees = second.Split("> tree");
				// The trailing newline rules out the "_v2" event sprite, since this server has no
				// event.
				Assert.Contains("Jam [UISprite, UIButton, MenuButton] sprite=main_menu_jam_button_up\n", trees[1]);
				// The first level's track is missing on the server: the download fails with the alert, no track written.
				Assert.Contains("\"Couldn't download track.", trees[2]);
				Assert.False(File.Exists(Path.Combine(data, "temp", "Jam", "Tracks", "jam-r8-l1")));
				Assert.Contains("lblDivisionNumber [UILabel] \"1\"", trees[3]);
				Assert.Contains("filterLabel [UILabel] \"Division #1\"", trees[3]);
				var division = new MemoryStream();
				// Single requires exactly one division.msm2 under the Jam folder; its zip entry
				// "data" is unpacked into memory.
				using (var file = File.OpenRead(Directory.GetFiles(Path.Combine(data, "Jam"), "division.msm2", SearchOption.AllDirectories).Single()))
					ZipUtil.UnpackFile("data", file, division);
				// Spaces are stripped so the match does not depend on how the JSON is formatted.
				Assert.Contains("\"roundNumber\":8", System.Text.Encoding.UTF8.GetString(division.ToArray()).Replace(" ", ""));
				Assert.Contains("JamProfile [", trees[4]);
				Assert.Contains("NOT YET AVAILABLE", trees[5]);
				Assert.Contains("Awards [", trees[6]);
				Assert.Contains("JamProfilePic [", trees[7]);
			}
		}
	}
}
