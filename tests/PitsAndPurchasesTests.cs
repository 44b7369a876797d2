/*
 * Drives the built game through career races, the Pits, rocket use and purchases. It then checks
 * the printed object trees and the encrypted progress files under Progress. The helpers read those
 * files through ZipUtil, cut a tree down to one object's subtree, and write an older daily rocket
 * file before a start. Paid items are granted only when the script sends OnCallback to
 * RecvAndroidMessage. A second class checks requirement operators inside the achievement system,
 * in process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Motocross.Tests
{
	using Assert = Xunit.Assert;

	/// <summary>Achievements, the Pits, rockets and purchases, driven from the start.</summary>
	public class PitsAndPurchasesTests
	{
		/// <summary>
		/// Loads an encrypted progress file as nested dictionaries. Whole numbers come back as
		/// long, which is why the assertions compare with values such as 2L and 20L.
		/// </summary>
		static Dictionary<string, object> Saved(string data, string file)
		{
			return ZipUtil.LoadJSONEncrypted(Path.Combine(data, "Progress", file));
		}

		static Dictionary<string, object> Unlocked(string data)
		{
			return (Dictionary<string, object>)Saved(data, "achievements.msm2")["achievements"];
		}

		static IEnumerable<string> Pending(string data)
		{
			return ((Dictionary<string, object>)Saved(data, "pending_ext_ach.msm2")["pendingAchievementUnlocksSet"]).Keys;
		}

		/// <summary>The lines of the tree under the object NAME (up to the next one at its depth).</summary>
		static string Under(string tree, string name)
		{
			// Group 1 captures the object's indent. Group 2 then takes each following line
			// indented deeper than that, so the match stops at the next line of the same or lower
			// depth. For example, with Item02 at two spaces, its four-space children are kept and
			// a two-space Item03 ends the match.
			Match m = Regex.Match(tree, @"^( *)" + Regex.Escape(name) + @" \[[^\n]*\n((?:\1 [^\n]*\n)*)", RegexOptions.Multiline);
			Assert.True(m.Success, name + " is not on the screen");
			return m.Groups[2].Value;
		}

		/// <summary>
		/// Moves from a finished race to the division's next track: it closes the congratulation
		/// popup, the result and the leaderboard, then waits for the race to load.
		/// </summary>
		static readonly string[] NextTrack = { "click AcedCongrats/Back", "wait 2", "click RaceResultVS/Next", "wait 2", "click TrackLeaderboard/Continue", "wait 8" };

		static readonly string[] ToPits = { "wait 3", "click MainMenu/Pits", "wait 2" };

		/// <summary>frm.msm2 as FreeRocketManager writes it, saying the daily rocket was last given on DAY.</summary>
		static void WriteFreeRockets(string data, int day)
		{
			// The folder may not exist yet, because NewDataFolder only creates its parent.
			Directory.CreateDirectory(data);
			string json = "{\"dailyFreeRocketDayOfYear\": " + day + ", \"dailyWinRocketDayOfYear\": 0}";
			using (var input = new MemoryStream(Encoding.UTF8.GetBytes(json)))
			using (var output = File.Create(Path.Combine(data, "frm.msm2")))
				Assert.True(ZipUtil.PackFile("frm.json", input, output));
		}

		[Fact]
		public void CareerRacesUnlockAchievementsThatCascadeToBikesAndPersist()
		{
			string data = GameRun.NewDataFolder();
			// The first novice track and then three more, each at full throttle, so that one run
			// finishes four tracks on the same progress.
			var script = GameRun.ToTrack("Button0", GameRun.FullThrottle).ToList();
			for (int i = 0; i < 3; i++)
				script.AddRange(NextTrack.Concat(GameRun.FullThrottle));
			script.AddRange(new[] { "tree", "quit" });
			string tree = GameRun.LastTree(GameRun.Run(data, script.ToArray()));

			Assert.Contains("\"New bike unlocked!\"", tree);
			Assert.Contains("title [UILabel] \"Bike 4\"", Under(tree, "AchievementNotification(Clone)"));
			var unlocked = Unlocked(data);
			// Four tracks aced: the counts cascade to the bikes that require them; 永恒 (novice03) is
			// the Forever mission track; the first lap took under ten seconds (operator Less).
			foreach (string id in new[] { "career_beat_4_tracks", "career_beat_4_aces", "bike1", "bike3", "career_rocket_mission_1", "under_10_seconds" })
				Assert.True(unlocked.ContainsKey(id), id);
			Assert.False(unlocked.ContainsKey("bike2"));

			// A second start on the same folder shows that the unlocks were saved and now appear
			// in the Pits.
			tree = GameRun.LastTree(GameRun.Run(data, ToPits.Concat(new[] { "tree", "quit" }).ToArray()));
			Assert.Contains("Equip [UIButton]", Under(tree, "Item01"));
			Assert.Contains("Equip [UIButton]", Under(tree, "Item03"));
			Assert.DoesNotContain("Equip [UIButton]", Under(tree, "Item02"));
		}

		[Fact]
		public void AnUnpaidBikeStaysLockedUntilTheCarrierAnswersThenEquipsAndRidesTheNextRace()
		{
			string data = GameRun.NewDataFolder();
			// Item02/Buy only starts a payment. OnCallback 0 is the carrier's answer, and after it
			// Equip becomes available.
			string output = GameRun.Run(data, ToPits.Concat(new[] { "click Customize", "wait 2", "click Color1/Bike", "wait 1", "click CustomizeCharacter/Back", "wait 2", "click Item02/Buy", "wait 1", "tree",
				"sendmessage RecvAndroidMessage OnCallback 0", "wait 1", "click Item02/Equip", "wait 1", "tree", "quit" }).ToArray());
			// Split on the echoed command: element 0 is the output before the first tree, so
			// trees[1] and trees[2] are the two trees in script order.
			string[] trees = output.Split("> tree");

			// Item03 is locked behind a requirement and shows its progress, with none of the four
			// done.
			Assert.Contains("stopSign [UISprite]", Under(trees[1], "Item03"));
			Assert.Contains("label [UILabel] \"Class 4\"", Under(trees[1], "Item03"));
			Assert.Contains("生涯模式中4个赛道上占第一名 (0/4)", Under(trees[1], "Item03"));
			Assert.DoesNotContain("Equip [UIButton]", Under(trees[1], "Item02"));
			Assert.Contains("Buy [UIButton]", Under(trees[1], "Item02"));
			Assert.Contains("equipped [UISprite]", Under(trees[2], "Item02"));
			Assert.DoesNotContain("equipped [UISprite]", Under(trees[2], "Item00"));

			// PlayerBike takes the public profile's skin, as it is read back at the next start.
			output = GameRun.Run(data, GameRun.ToTrack("Button0", GameRun.FullThrottle).Concat(new[] { "quit" }).ToArray());
			Assert.Contains("TIME =", output);
			var profile = (Dictionary<string, object>)ZipUtil.LoadJSONEncrypted(Path.Combine(data, "Progress", "public_profile.msm2"))["version1"];
			Assert.Equal(2L, profile["bike class"]);
			var parts = (Dictionary<string, object>)((Dictionary<string, object>)profile["skin"])["parts"];
			// Every listed part must carry the id of the equipped bike.
			foreach (string part in new[] { "Bike", "FrontSuspensionCover", "RearWheel" })
				Assert.Equal(2L, ((Dictionary<string, object>)parts[part])["id"]);
			Assert.Equal("DC1414", ((List<object>)((Dictionary<string, object>)parts["Bike"])["colors"])[0]);  // the colour set before the equip stays
		}

		[Fact]
		public void TheWinRocketBoostsTheNextRaceAndAnEmptyStockShowsNoRocketButton()
		{
			string data = GameRun.NewDataFolder();
			var script = GameRun.ToTrack("Button0", "tree").ToList();
			script.AddRange(GameRun.FullThrottle);
			script.AddRange(NextTrack);
			// On the next track, the rocket is pressed one second into the race while the throttle
			// is held to the finish.
			script.AddRange(new[] { "tree", "press Accelerate", "wait 1", "press Rocket", "wait 1", "release Rocket", "wait 13", "release Accelerate", "wait 6", "quit" });
			string output = GameRun.Run(data, script.ToArray());
			// The empty stock's race is read on a new start, where no refill popup after the results can stand in the way.
			string[] trees = output.Split("> tree").Append(GameRun.LastTree(GameRun.Run(data, GameRun.ToTrack("Button1", "tree", "quit")))).ToArray();

			// A fresh folder counts today's daily rocket as given: no rocket in the first race.
			Assert.DoesNotContain("Rocket [BoxCollider", trees[1]);
			// After the first win, the next race shows the rocket button with a stock of one.
			Assert.Contains("Rocket [BoxCollider, HUDButton]", trees[2]);
			Assert.Contains("numberOfRocketsLabel [UILabel] \"1\"", trees[2]);
			// On a new start the stock is empty: the HUD is up, since Accelerate is there, but
			// there is no Rocket button.
			Assert.Contains("Accelerate [BoxCollider, HUDButton]", trees[3]);
			Assert.DoesNotContain("Rocket [BoxCollider", trees[3]);
			var purchases = ZipUtil.LoadJSONEncrypted(Path.Combine(data, "Progress", "purchases.msm2"));
			Assert.Equal(1L, purchases["Free Rockets"]);
			Assert.Equal(1L, purchases["Used Rockets"]);
			Assert.True(Unlocked(data).ContainsKey("first_rocket"));
			// Parses the logged time for Novice 2 with the invariant culture, so the dot always
			// reads as the decimal point.
			float boosted = float.Parse(Regex.Match(output, @"Novice 2: Ramp  TIME = ([0-9.]+)").Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
			Assert.InRange(boosted, 5f, 9.4f);
		}

		[Fact]
		public void AnOlderDailyRocketFileGivesOneRocketOnceAndRocketsOffHideTheButton()
		{
			string data = GameRun.NewDataFolder();
			// Any day other than today. On the first day of the year it picks day 2, which still
			// differs from today; on day 150 it writes 149.
			int yesterday = DateTime.UtcNow.DayOfYear == 1 ? 2 : DateTime.UtcNow.DayOfYear - 1;
			WriteFreeRockets(data, yesterday);
			// A start alone must grant the free rocket, before any race is run.
			GameRun.Run(data, "wait 3", "quit");
			var purchases = ZipUtil.LoadJSONEncrypted(Path.Combine(data, "Progress", "purchases.msm2"));
			Assert.Equal(1L, purchases["Free Rockets"]);

			// Rockets in Options is clicked once to turn rockets off. This start must not grant
			// another daily rocket, and the race must show no Rocket button.
			string output = GameRun.Run(data, new[] { "wait 3", "click MainMenu/Options", "wait 1", "click Rockets", "wait 1", "click Options/Back", "wait 2" }
				.Concat(GameRun.ToTrack("Button0", "tree", "quit")).ToArray());
			purchases = ZipUtil.LoadJSONEncrypted(Path.Combine(data, "Progress", "purchases.msm2"));
			Assert.Equal(1L, purchases["Free Rockets"]);
			Assert.DoesNotContain("Rocket [BoxCollider", GameRun.LastTree(output));
		}

		[Fact]
		public void UnpaidRocketsAndGiftGrantNothingWhileTheCarriersAnswerGrantsAndSaves()
		{
			string data = GameRun.NewDataFolder();
			// The gift purchase gets no callback; only the rocket package is answered, with
			// OnCallback 3.
			string output = GameRun.Run(data, "wait 3", "click MainMenu/BuyGift", "wait 2", "click BuyGift/Buy", "wait 2", "tree", "click BuyGift/Close",
				"wait 1", "click MainMenu/BuyRockets", "wait 2", "click BuyPackage1", "wait 2", "tree",
				"sendmessage RecvAndroidMessage OnCallback 3", "wait 1", "tree", "quit");
			string[] trees = output.Split("> tree");

			Assert.Contains("BuyGift [Animation, MenuAnimation, BuyGiftPopUp", trees[1]);
			// Before the callback, the popup still shows its empty-stock text and the package
			// button.
			Assert.Contains("\"你没有任何火箭\"", Under(trees[2], "PopupSystem"));
			Assert.Contains("BuyPackage1 [UIButton, PopupButton]", trees[2]);
			Assert.Contains("\"你拥有 20 个火箭!\"", trees[3]);
			var purchases = ZipUtil.LoadJSONEncrypted(Path.Combine(data, "Progress", "purchases.msm2"));
			Assert.Equal(20L, purchases["Bought Rockets"]); // the gift's 30 were never granted
		}

		[Fact]
		public void RestoringFindsNothingAndSaysSo()
		{
			string data = GameRun.NewDataFolder();
			// Restore on a fresh folder: nothing has been bought, and no activity popup is left on
			// the screen.
			string tree = GameRun.LastTree(GameRun.Run(data, "wait 3", "click MainMenu/Options", "wait 2", "click RestorePurchases", "wait 2", "tree", "quit"));

			Assert.Contains("messageLabel [UILabel, BoxCollider] \"购物车已清空!\"", tree);
			Assert.DoesNotContain("ActivityPopup", tree);
			var purchases = ZipUtil.LoadJSONEncrypted(Path.Combine(data, "Progress", "purchases.msm2"));
			Assert.Equal(0L, purchases["Bought Rockets"]);
		}

		[Fact]
		public void AnAchievementUnlockedSignedOutIsQueuedAndSentFromTheGooglePlayButtonAfterSignIn()
		{
			string data = GameRun.NewDataFolder();
			GameRun.Run(data, GameRun.ToTrack("Button0", GameRun.FullThrottle).Concat(new[] { "quit" }).ToArray());
			// A first race unlocks this achievement while signed out, so it is queued.
			Assert.Contains("CgkIu8T1xLcBEAIQ22", Pending(data));

			GameRun.Run(data, "wait 3", "click MainMenu/GooglePlay", "wait 1", "quit");
			// Pressing the Google Play button while signed out leaves the queue as it was.
			Assert.Contains("CgkIu8T1xLcBEAIQ22", Pending(data));

			using (var server = new ServerRun())
				server.Run("player", data, ServerRun.SignIn("rider").Concat(new[] { "click MainMenu/GooglePlay", "wait 1", "quit" }).ToArray());
			Assert.Empty(Pending(data));
		}

		[Fact]
		public void CustomizeSetsAFreeColourOffersALockedOneAndRendersThePlate()
		{
			string data = GameRun.NewDataFolder();
			// A free bike colour is set, then a locked rider colour whose buy popup is closed,
			// then a plate number is typed before Back. Trees are taken right after Back and again
			// two seconds later.
			string output = GameRun.Run(data, ToPits.Concat(new[] { "click Customize", "wait 2", "click Color1/Bike", "wait 1",
				"click Color3/Rider", "wait 1", "tree", "click BuyCustomizeItemPopup/Close", "wait 1", "type Input 42", "click CustomizeCharacter/Back",
				"wait 0.55", "tree", "wait 2", "tree", "quit" }).ToArray());
			string[] trees = output.Split("> tree");

			// Rider colour 3 is locked, so its popup shows a price.
			Assert.Contains("priceLabel [UILabel] \"¥6\"", Under(trees[1], "BuyCustomizeItemPopup"));
			var skin = (Dictionary<string, object>)((Dictionary<string, object>)ZipUtil.LoadJSONEncrypted(
				Path.Combine(data, "Progress", "public_profile.msm2"))["version1"])["skin"];
			var parts = (Dictionary<string, object>)skin["parts"];
			Assert.Equal(new object[] { "DC1414", "FFFFFF", "808080" }, ((List<object>)((Dictionary<string, object>)parts["Bike"])["colors"]).ToArray());
			Assert.Equal(new object[] { "FFD800", "FFFFFF" }, ((List<object>)((Dictionary<string, object>)parts["Body"])["colors"]).ToArray());
			Assert.Equal("42", skin["number plate"]);
			Assert.True(Unlocked(data).ContainsKey("customize_bike_1"));
			// The plate renderer exists 0.55 seconds after Back and is gone two seconds later.
			Assert.Contains("label [UILabel] \"42\"", Under(trees[2], "Number Plate Renderer(Clone)"));
			Assert.DoesNotContain("Number Plate Renderer", trees[3]);
			Assert.DoesNotContain("Exception", output);
		}
	}
}

namespace Motocross.Tests
{
	using Assert = Xunit.Assert;
	using UnityEngine;
	using Achievements;

	/// <summary>Runs the engine in this process, so it shares nothing with other tests of its collection.</summary>
	[Collection("engine")]
	public class RequirementTests
	{
		[Fact]
		public void AVariableRequirementHoldsOnlyWhereItsOperatorSays()
		{
			// Points the achievement system at a fresh folder before the singleton is taken.
			Application.persistentDataPath = GameRun.NewDataFolder();
			AchievementSystem system = MonoSingleton<AchievementSystem>.instance;
			var under10 = new VariableRequirement<float>("lap_time", 10f, false, Operator.Less);
			var twoFlips = new VariableRequirement<int>("flip_count", 2, false, Operator.GreaterOrEquals);

			Assert.False(twoFlips.isFulfilled); // a missing variable reads as 0
			system.SetVariable("flip_count", 2);
			Assert.True(twoFlips.isFulfilled);
			system.SetVariable("lap_time", 10f);
			// Less is strict: 10 is not under 10, while 9.99 is.
			Assert.False(under10.isFulfilled);
			system.SetVariable("lap_time", 9.99f);
			Assert.True(under10.isFulfilled);
		}
	}
}
