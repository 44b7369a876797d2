using System.IO;
using System.Linq;
using Xunit;

namespace Motocross.Tests
{
	using Assert = Xunit.Assert;

	/// <summary>Sign-in through Account settings and Google Play, a taken username, the restart, the bug report.</summary>
	public class SignInTests
	{
		[Fact]
		public void ServerIssuesAUserTakenNameIsRefusedAndARestartSignsInAgain()
		{
			using (var server = new ServerRun())
			{
				string a = GameRun.NewDataFolder(), b = GameRun.NewDataFolder();
				server.Run("player-a", a, ServerRun.SignIn("ridera"));
				// The login is kept encrypted: no password in plain text.
				Assert.DoesNotContain("password", File.ReadAllText(Path.Combine(a, "TurboNetLogin", "user.login")));
				Assert.Equal("ridera", ZipUtil.LoadJSONEncrypted(Path.Combine(a, "TurboNetLogin", "user.login"))["username"]);
				Assert.True(File.Exists(Path.Combine(a, "tu.msm2")), "server time synced and saved at start");

				string taken = server.Run("player-b", b, ServerRun.SignIn("ridera").Concat(new[] {
					"tree", "click 确认", "wait 1", "type inputField riderb", "wait 3", "click LoginFlowUsername/Done", "wait 5" }).ToArray());
				Assert.Contains("Username is not valid", GameRun.LastTree(taken));
				Assert.Equal("riderb", ZipUtil.LoadJSONEncrypted(Path.Combine(b, "TurboNetLogin", "user.login"))["username"]);

				// A restart signs in to Play Games by itself: under_10_seconds, queued as it is sent, is taken at once.
				server.Run("player-a", a, GameRun.ToTrack("Button0", GameRun.FullThrottle));
				Assert.Empty((System.Collections.IEnumerable)ZipUtil.LoadJSONEncrypted(Path.Combine(a, "Progress", "pending_ext_ach.msm2"))["pendingAchievementUnlocksSet"]);

				// The restart signs in by itself; a track that fails to load sends its bug report.
				File.WriteAllText(Path.Combine(a, "assets", "Tracks", "novice01.zip"), "not a zip");
				string restart = server.Run("player-a", a, new[] { "wait 3", "click MainMenu/AccountSettings", "wait 2", "tree", "click Back", "wait 2" }
					.Concat(GameRun.ToTrack("Button0")).ToArray());
				Assert.Contains("usernameLabel [UILabel] \"ridera\"", restart);
				string store = server.Store();
				Assert.Contains("\"id\":\"LoadLevel\"", store);
				Assert.Contains("Novice 1: Rolling Hills.\\nICSharpCode.SharpZipLib.Zip.ZipException", store);
				Assert.Contains("\"returnEmail\":null", store);
			}
		}
	}

	/// <summary>Progress made on one device reaches another signed in as the same player; log out.</summary>
	public class CloudSaveTests
	{
		[Fact]
		public void SecondDeviceGetsTheProgressAndLogOutDeletesTheLogin()
		{
			using (var server = new ServerRun())
			{
				string first = GameRun.NewDataFolder(), second = GameRun.NewDataFolder();
				server.Run("player", first, GameRun.ToTrack("Button0", GameRun.FullThrottle));
				server.Run("player", first, ServerRun.SignIn("cloudy"));

				string output = server.Run("player", second, ServerRun.SignIn(null, profileKnown: true).Concat(new[] {
					"click MainMenu/Play", "wait 3", "tree", "click Back", "wait 2",
					"click MainMenu/AccountSettings", "wait 2", "click SwapUser", "wait 1", "click Log out", "wait 3", "tree" }).ToArray());
				string divisions = output.Substring(output.IndexOf("DivisionSelect ["));
				Assert.Contains("flagCount [UILabel] \"1/12\"", divisions.Substring(0, divisions.IndexOf("Amateur")));
				Assert.DoesNotContain("Logout progress", GameRun.LastTree(output));
				Assert.False(File.Exists(Path.Combine(second, "TurboNetLogin", "user.login")));
			}
		}
	}

	/// <summary>A posted score and its replay, the boards' tabs and paging, follow, the replay raced and watched, the flag.</summary>
	public class LeaderboardTests
	{
		[Fact]
		public void ScoresOfTwoPlayersListedFollowedRacedAndWatched()
		{
			// 23 slower riders on novice01's board, so with the two players' scores its world tab has two pages.
			string serverData = GameRun.NewDataFolder();
			var seeded = Enumerable.Range(1, 23).Select(i => "s" + i).ToList();
			Directory.CreateDirectory(serverData);
			File.WriteAllText(Path.Combine(serverData, "store.json"), System.Text.Json.JsonSerializer.Serialize(new {
				users = seeded.ToDictionary(u => u, u => new { userId = u, username = u }),
				scores = new System.Collections.Generic.Dictionary<string, object> { ["novice01-1"] = seeded.ToDictionary(u => u, u => new { boardId = "novice01-1", userId = u, score = 60000000 + seeded.IndexOf(u), attempts = 1, time = 0 }) } }));
			using (var server = new ServerRun(serverData))
			{
				Directory.CreateDirectory(Path.Combine(server.DataDir, "flags", "png250px"));
				File.WriteAllBytes(Path.Combine(server.DataDir, "flags", "png250px", "gb.png"), new UnityEngine.Texture2D(1, 1).EncodeToPNG());
				string a = GameRun.NewDataFolder(), b = GameRun.NewDataFolder();
				server.Run("player-a", a, ServerRun.SignIn("ridera").Concat(GameRun.ToTrack("Button0", GameRun.FullThrottle)).ToArray());
				string store = server.Store();
				Assert.Contains("\"novice01-1|reg-US-NY\"", store);
				Assert.Single(Directory.GetFiles(Path.Combine(server.DataDir, "blobs")));

				string output = server.Run("player-b", b, ServerRun.SignIn("riderb", lastNation: true).Concat(new[] {
					"click MainMenu/AccountSettings", "wait 2", "click FindFriends", "wait 1", "type inputField ridera", "click Search", "wait 2",
					"click Follow", "wait 2", "tree", "click FindFriend/Cancel", "wait 1", "click Back", "wait 2" })
					.Concat(GameRun.ToTrack("Button0", GameRun.FullThrottle)).Concat(new[] {
					"click AcedCongrats/Back", "wait 3", "click Next", "wait 4", "tree", "click National", "wait 2", "tree", "click World", "wait 2", "tree",
					"scroll Leaderboards/World 0 2000", "wait 2", "tree", "click Row1/Watch", "wait 10", "tree", "wait 20", "tree" }).ToArray());
				string[] trees = output.Split("> tree").Skip(1).ToArray();
				Assert.Contains("Label [UILabel] \"Unfollow\"", trees[0]);
				Assert.Equal(new[] { "ridera", "player-b" }, Names(trees[1]));  // the friend tab: the followed player and me (by name)
				Assert.Equal(new[] { "player-b" }, Names(trees[2]));
				Assert.Contains("Flag [UITexture, CountryFlag]", trees[2]);
				Assert.True(File.Exists(Path.Combine(b, "temp", "Flags", "gb.png")));
				Assert.Equal(new[] { "ridera", "player-b" }.Concat(seeded.Take(18)), Names(trees[3]));  // the first page
				Assert.Contains("meHighlight", trees[3].Substring(trees[3].IndexOf("Row2")));
				Assert.Equal(new[] { "ridera", "player-b" }.Concat(seeded), Names(trees[4]));  // scrolled to its end: the page after the cursor
				Assert.Contains("Download replay was successful", trees[4]);
				Assert.Contains("ReplayBike [ReplayBike]", trees[5]);
				Assert.DoesNotContain("PlayerBike", trees[5]);
				Assert.Contains("TrackSelect [", trees[6]);  // back in the menus when the replay ends
				Assert.DoesNotContain("ReplayBike", trees[6]);
			}
		}

		static string[] Names(string tree)
		{
			return tree.Split('\n').Where(l => l.Contains("nameLabel [UILabel]")).Select(l => l.Split('"')[1]).ToArray();
		}
	}

	/// <summary>A score made while the server is away goes up at the next start that reaches it.</summary>
	public class OfflineScoreTests
	{
		[Fact]
		public void ScoreKeptOfflineIsSentAtTheNextStart()
		{
			using (var server = new ServerRun())
			{
				string data = GameRun.NewDataFolder();
				server.Run("player", data, ServerRun.SignIn("offline"));
				string offline = ServerRun.RunAt("http://127.0.0.1:9", "player", data, GameRun.ToTrack("Button0", GameRun.FullThrottle));
				Assert.Contains("Failed to send score for boardId=novice01-1: WWW_ERROR", offline);
				Assert.DoesNotContain("novice01-1", server.Store());

				server.Run("player", data, "wait 3");
				Assert.Contains("\"novice01-1|reg-US-NY\"", server.Store());
				Assert.Single(Directory.GetFiles(Path.Combine(server.DataDir, "blobs")));
			}
		}
	}
}

namespace Motocross.Tests
{
	using System;
	using System.Diagnostics;
	using Assert = Xunit.Assert;

	/// <summary>The fourth division's tracks come from the server's DLC files; a missing one shows the alert.</summary>
	public class DlcTests
	{
		[Fact]
		public void FourthDivisionDownloadsItsTracksWhichRaceAndAMissingFileAlerts()
		{
			string serverData = GameRun.NewDataFolder(), dlc = Path.Combine(serverData, "dlc");
			MakeDlc("expert", dlc);
			// A player whose cloud save has the fourth division and its first track unlocked (from another device).
			File.WriteAllText(Path.Combine(serverData, "store.json"), "{\"users\":{\"u1\":{\"userId\":\"u1\",\"password\":\"pw\",\"name\":\"pro\",\"username\":\"pro\"}},"
				+ "\"googleplay\":{\"player\":\"u1\"},\"userdata\":{\"u1\":{\"division_expert\":{\"value\":\"{\\\"unlocked\\\":true,\\\"tracks\\\":{\\\"expert01\\\":{\\\"status\\\":1}}}\",\"public\":false}}}}");
			using (var server = new ServerRun(serverData))
			{
				string data = GameRun.NewDataFolder();
				string output = server.Run("player", data, ServerRun.SignIn(null).Concat(new[] { "click MainMenu/Play", "wait 3", "click Expert", "wait 5", "click Button0", "wait 6" })
					.Concat(GameRun.FullThrottle).Concat(new[] { "tree" }).ToArray());
				Assert.Equal(12, Directory.GetFiles(Path.Combine(data, "Tracks"), "expert*.zip").Length);
				Assert.Contains("You aced the track!", GameRun.LastTree(output));

				File.Delete(Path.Combine(dlc, "tracks", "expert05.zip"));
				string missing = server.Run("player", GameRun.NewDataFolder(), ServerRun.SignIn(null).Concat(new[] { "click MainMenu/Play", "wait 3", "click Expert", "wait 5", "tree" }).ToArray());
				Assert.Contains("404 Not Found", missing);
				Assert.DoesNotContain("Exception", missing);
				Assert.Contains(TranlationStr.m_DownLoadFaildInfo.Split('\n')[0], GameRun.LastTree(missing));
				Assert.DoesNotContain("DownloadTrackPopup", GameRun.LastTree(missing));
			}
		}

		/// <summary>The division's description, and its tracks packed by the build's pack step from the novice tracks' plain files.</summary>
		static void MakeDlc(string division, string dlc)
		{
			string root = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(ServerRun.Here()), ".."));
			Directory.CreateDirectory(Path.Combine(dlc, "divisions"));
			File.Copy(Path.Combine(root, "content", "Divisions", "divisions.ezip", division + ".json"), Path.Combine(dlc, "divisions", division + ".json"));
			string plain = GameRun.NewDataFolder();
			for (int i = 1; i <= 12; i++)
			{
				string novice = "novice" + i.ToString("00"), track = division + i.ToString("00");
				Directory.CreateDirectory(Path.Combine(plain, track + ".zip"));
				foreach (string suffix in new[] { ".trk", ".replay", "_ace.replay" })
					File.Copy(Path.Combine(root, "content", "Tracks", novice + ".zip", novice + suffix), Path.Combine(plain, track + ".zip", track + suffix));
			}
			var pack = new ProcessStartInfo("dotnet", "run --project \"" + Path.Combine(root, "tools", "pack", "Pack.csproj") + "\" -p:GameAssembly=\"" + Path.Combine(AppContext.BaseDirectory, "Game.dll")
				+ "\" -- \"" + plain + "\" \"" + Path.Combine(dlc, "tracks") + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
			using (Process p = Process.Start(pack))
			{
				p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				Assert.Equal(0, p.ExitCode);
			}
		}
	}
}
