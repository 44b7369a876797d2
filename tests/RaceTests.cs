/*
 * Drives the game from scripted input through GameRun, then checks the log, the scene trees
 * printed by "tree" commands, and the files left in the data folder. The helpers decrypt the
 * novice progress file to get a track's status, take the finish time from the "TIME = " log line,
 * and unpack the recorded replay to walk its fixed-size frames. Every test starts from a new data
 * folder. Some first run the game briefly so the folder exists before they replace files in it.
 * Being in the "engine" xUnit collection keeps these tests from running in parallel with one
 * another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Motocross.Tests
{
	using Assert = Xunit.Assert;

	/// <summary>Career races driven from the start: the menus, the race, the results and the progress.</summary>
	[Collection("engine")]
	public class RaceTests
	{
		/// <summary>
		/// The path names the novice division's progress file only, so Status reads novice tracks
		/// only.
		/// </summary>
		static Dictionary<string, object> Progress(string data)
		{
			return ZipUtil.LoadJSONEncrypted(Path.Combine(data, "Progress", "novice_progress.msm2"));
		}

		/// <summary>
		/// Numbers come back from the decrypted JSON as long, hence the long cast. A missing track
		/// throws. In these tests, 3 follows an aced run and 2 a run that finished without the ace.
		/// </summary>
		static long Status(string data, string track)
		{
			var tracks = (Dictionary<string, object>)Progress(data)["tracks"];
			return (long)((Dictionary<string, object>)tracks[track])["status"];
		}

		/// <summary>
		/// Only the first "TIME = " line is read. The invariant culture makes '.' the decimal
		/// point. If no line matches, the group is empty and float.Parse throws.
		/// </summary>
		static float FinishTime(string output)
		{
			return float.Parse(Regex.Match(output, @"TIME = ([0-9.]+)").Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
		}

		[Fact]
		public void ThrottleHeldToTheFinishBeatsTheGhostsAndRecordsTheTrackAced()
		{
			string data = GameRun.NewDataFolder();
			string output = GameRun.Run(data, GameRun.ToTrack("Button0", GameRun.FullThrottle).Concat(new[] {
				"tree", "click AcedCongrats/Back", "wait 2", "tree", "quit" }).ToArray());

			Assert.Contains("Opening replay novice01", output);
			// Piece 0 is the log before the first dump, piece 1 is the first tree, and piece 2 is
			// the tree after Back.
			string[] trees = output.Split("> tree");
			Assert.Contains("You aced the track!", trees[1]);
			Assert.Contains("\"获胜\"", trees[2]);
			Assert.Equal(3L, Status(data, "novice01"));
			Assert.InRange(FinishTime(output), 5f, 9.6f);
		}

		[Fact]
		public void SlowerThanTheAceButFasterThanTheGhostCompletesWithoutAcing()
		{
			string data = GameRun.NewDataFolder();
			// Letting go of the throttle for 0.8 seconds slows the run enough to miss the ace time
			// while still finishing, so the status ends at 2.
			string output = GameRun.Run(data, GameRun.ToTrack("Button1", "press Accelerate", "wait 1.5", "release Accelerate",
				"wait 0.8", "press Accelerate", "wait 14", "release Accelerate", "wait 6", "tree", "quit"));

			Assert.DoesNotContain("You aced the track!", GameRun.LastTree(output));
			Assert.Equal(2L, Status(data, "novice02"));
		}

		[Fact]
		public void AcingTheFirstSetOpensItsBonusTrackAndTheNextSet()
		{
			string data = GameRun.NewDataFolder();
			var script = GameRun.ToTrack("Button0", GameRun.FullThrottle).ToList();
			// Together with the first race, this gives three full-throttle races, each followed by
			// the results screens and a move to the next track.
			for (int i = 0; i < 2; i++)
			{
				script.AddRange(new[] { "click AcedCongrats/Back", "wait 2", "click RaceResultVS/Next", "wait 2", "click TrackLeaderboard/Continue", "wait 8" });
				script.AddRange(GameRun.FullThrottle);
			}
			script.AddRange(new[] { "click AcedCongrats/Back", "wait 2", "click RaceResultVS/Next", "wait 2",
				"click TrackLeaderboard/TrackSelect", "wait 6", "tree", "quit" });
			string tree = GameRun.LastTree(GameRun.Run(data, script.ToArray()));

			foreach (int unlocked in new[] { 3, 4, 5, 6 })
				Assert.Matches("Button" + unlocked + @" \[[^\n]*\n(?:\s+(?!Button)[^\n]*\n)*?\s+Lock \[UISprite\(off\)\]", tree);
			Assert.Matches(@"Button7 \[[^\n]*\n(?:\s+(?!Button)[^\n]*\n)*?\s+Lock \[UISprite\]", tree);
		}

		[Fact]
		public void TheLastCommonTrackOfTheDivisionUnlocksTheNext()
		{
			string data = GameRun.NewDataFolder();
			GameRun.Run(data, "wait 3", "quit");
			var tracks = new Dictionary<string, object>();
			for (int i = 1; i <= 12; i++)
				tracks[string.Format("novice{0:00}", i)] = new Dictionary<string, object> { ["status"] = i % 4 == 0 || i == 11 ? 1 : 2 };
			// This is saved in the same encrypted format that Progress reads, and it replaces the
			// file the short first run created.
			ZipUtil.SaveJSONEncrypted(new Dictionary<string, object> { ["unlocked"] = true, ["tracks"] = tracks }, Path.Combine(data, "Progress", "novice_progress.msm2"));

			// Button0 races novice01 elsewhere in this file, so Button10 races novice11. The
			// script expects the UnlockedBike popup before AcedCongrats.
			string output = GameRun.Run(data, GameRun.ToTrack("Button10", GameRun.FullThrottle).Concat(new[] {
				"click UnlockedBike/Back", "wait 2", "click AcedCongrats/Back", "wait 2", "tree", "quit" }).ToArray());

			Assert.Contains(", UnlockedDivision", GameRun.LastTree(output));
			Assert.True(File.Exists(Path.Combine(data, "Progress", "amateur_progress.msm2")));
			Assert.Equal(true, ZipUtil.LoadJSONEncrypted(Path.Combine(data, "Progress", "amateur_progress.msm2"))["unlocked"]);
		}

		[Fact]
		public void ThePadsThrottleHeldOverTheFinishTakesNoResultsScreenAlong()
		{
			// The pad is bound first. Joystick button 0 is then held down across the finish, and
			// released and pressed again only on the results screens.
			string output = GameRun.Run(GameRun.NewDataFolder(), GameRun.BindPad.Concat(new[] { "click Options/Back", "wait 2" })
				.Concat(GameRun.ToTrack("Button0", "press Accelerate", "key Joystick Button 0 down", "wait 14", "release Accelerate", "wait 6",
				"click AcedCongrats/Back", "wait 4", "tree", "key Joystick Button 0 up", "frames 5", "key Joystick Button 0 down", "wait 3",
				"key Joystick Button 0 up", "wait 3", "tree", "quit")).ToArray());

			string[] trees = output.Split("> tree");
			Assert.Contains(", RaceResultVS", trees[1]);
			Assert.Contains(", TrackLeaderboard", trees[2]);  // a press of Next goes one screen on
			// A single scene load shows that the held button did not start a second race.
			Assert.Single(Regex.Matches(output, "Loading Scene GameScene"));
		}

		[Fact]
		public void ALockedBonusTrackTellsWhyInAPopup()
		{
			// On a new data folder, Button3 is tapped while still locked, so no race scene should
			// load.
			string output = GameRun.Run(GameRun.NewDataFolder(), GameRun.ToTrack("Button3", "tree", "quit"));

			Assert.Contains(", BonusTrackLockedPopup", GameRun.LastTree(output));
			Assert.DoesNotContain("Loading Scene GameScene", output);
		}

		[Fact]
		public void ABikeThatLandsOnItsBackIsResetAndFinishes()
		{
			string data = GameRun.NewDataFolder();
			// Leaning left from 4.9 to 5.7 seconds is the input that tips the bike onto its back.
			string output = GameRun.Run(data, GameRun.ToTrack("Button1", "press Accelerate", "wait 4.9", "press LeanLeft",
				"wait 0.8", "release LeanLeft", "wait 20", "release Accelerate", "wait 6", "quit"));

			Assert.InRange(FinishTime(output), 12f, 30f);
			byte[] replay = RecordedReplay(data);
			var frames = Frames(replay).ToList();
			int crash = frames.FindIndex(f => f.crashing);
			Assert.True(crash > 0, "the bike crashed");
			// The search starts at the crash frame and returns the first frame no longer marked as
			// crashing. If the bike never recovers it returns -1, and indexing with it throws.
			int reset = frames.FindIndex(crash, f => !f.crashing);
			Assert.True(frames[reset].x < frames[crash].x, "reset behind the crash");
		}

		[Fact]
		public void PauseResumeRestartAndBackToTheTracks()
		{
			string output = GameRun.Run(GameRun.NewDataFolder(), GameRun.ToTrack("Button0",
				"press Accelerate", "wait 2", "release Accelerate", "press Pause", "frames 2", "release Pause", "wait 1", "tree",
				"click Pause/Back", "wait 1", "press Accelerate", "wait 1",
				"key Escape down", "frames 1", "key Escape up", "wait 1", "click Pause/Restart", "wait 1",
				"key Escape down", "frames 1", "key Escape up", "wait 1", "click Pause/TrackSelect", "wait 6", "tree", "quit"));

			Assert.Contains(", PauseMenu", output.Split("> tree")[1]);
			// (?s) lets '.' cross newlines, so the pattern checks the order of the log lines: Back
			// unpauses, Escape pauses, and Restart unpauses again.
			Assert.Matches(@"(?s)click Pause/Back.*Unpause\..*key Escape up.*Pause\..*click Pause/Restart.*Unpause\.", output);
			Assert.Contains("Restore menus: [MainMenu, DivisionSelect, TrackSelect]", output);
			Assert.Contains(", TrackSelect", GameRun.LastTree(output));
		}

		[Fact]
		public void AfterTheFinishTheRecordedRunPlaysBackAndRestartRacesAgain()
		{
			string output = GameRun.Run(GameRun.NewDataFolder(), GameRun.ToTrack("Button0", GameRun.FullThrottle)
				.Concat(new[] { "tree", "click AcedCongrats/Back", "wait 2", "click RaceResultVS/Restart", "wait 3", "tree" })
				.Concat(GameRun.FullThrottle).Concat(new[] { "click RaceResultVS/Restart", "wait 3" }).Concat(GameRun.FullThrottle).Append("quit").ToArray());

			string[] trees = output.Split("> tree");
			Assert.Contains("Deleting replay", trees[0]);
			// The first tree after the finish shows two ReplayBike objects and no player bike, and
			// the player bike is back after Restart.
			Assert.Equal(2, Regex.Matches(trees[1], @"\nReplayBike \[ReplayBike\]").Count);
			Assert.DoesNotContain("\nPlayerBike [", trees[1]);
			Assert.Contains("\nPlayerBike [", trees[2]);
			// The ace race restarts in place, from the start line: the third run is ridden to the finish too.
			var times = Regex.Matches(output, @"TIME = (\S+)").Select(m => m.Groups[1].Value).ToList();
			Assert.Equal(3, times.Count);
			Assert.All(times, time => Assert.InRange(float.Parse(time, System.Globalization.CultureInfo.InvariantCulture), 5f, 9.6f));
		}

		[Fact]
		public void ABrokenTrackFileEndsInAnAlertBackAtTheTracks()
		{
			string data = GameRun.NewDataFolder();
			GameRun.Run(data, "wait 3", "quit");
			// The file is overwritten only after the first short run has created the assets
			// folder. Button1 then loads this broken novice02 file.
			File.WriteAllText(Path.Combine(data, "assets", "Tracks", "novice02.zip"), "not a track");

			string output = GameRun.Run(data, GameRun.ToTrack("Button1", "wait 4", "tree", "quit"));

			string tree = GameRun.LastTree(output);
			Assert.Contains("\"Unable to load track\"", tree);
			Assert.Contains(", TrackSelect", tree);
		}

		[Fact]
		public void TheRecordedReplayLoadsBackWithEveryFrameToTheFinish()
		{
			string data = GameRun.NewDataFolder();
			string output = GameRun.Run(data, GameRun.ToTrack("Button0", GameRun.FullThrottle).Concat(new[] { "quit" }).ToArray());
			byte[] bytes = RecordedReplay(data);
			// The persistent data path is set before the replay is loaded.
			Application.persistentDataPath = data;

			var replay = new Replay();
			Assert.True(replay.LoadFromStream(new MemoryStream(bytes)));

			// Frames fill the bytes between the frame and event start positions at 81 bytes each.
			// For example, 8100 bytes gives 100 frames.
			Assert.Equal((int)(replay.header.startPositionEvents - replay.header.startPositionFrames) / 81, replay.header.numberOfFrames);
			// The replay's finish time must match the logged time to three decimal places.
			Assert.Equal(FinishTime(output), replay.opponentFinishTime, 3);
		}

		/// <summary>The player's best run, as the game keeps it (packed) in its Replays folder.</summary>
		internal static byte[] RecordedReplay(string data)
		{
			// Single throws unless the Replays folder holds exactly one file.
			string blob = Directory.GetFiles(Path.Combine(data, "Replays")).Single();
			using (var input = File.OpenRead(blob))
			using (var output = new MemoryStream())
			{
				Assert.True(ZipUtil.UnpackFile("blob", input, output));
				return output.ToArray();
			}
		}

		/// <summary>
		/// Reads the frame count as an Int32 at byte 10 and the frames' start offset as an Int64 at
		/// byte 26. Each 81-byte frame gives x from offset 4 and a flag word from offset 28, and
		/// bit value 8 is taken as crashing. For example, frame 2's x is at start + 166.
		/// </summary>
		static IEnumerable<(float x, bool crashing)> Frames(byte[] replay)
		{
			var reader = new BinaryReader(new MemoryStream(replay));
			reader.BaseStream.Seek(10, SeekOrigin.Begin);
			int count = reader.ReadInt32();
			reader.BaseStream.Seek(26, SeekOrigin.Begin);
			long start = reader.ReadInt64();
			for (int i = 0; i < count; i++)
			{
				reader.BaseStream.Seek(start + i * 81 + 4, SeekOrigin.Begin);
				float x = reader.ReadSingle();
				reader.BaseStream.Seek(start + i * 81 + 28, SeekOrigin.Begin);
				// Frames are read lazily as they are enumerated, and the reader keeps its position
				// between frames. The ToList call at the call site reads them all at once.
				yield return (x, (reader.ReadUInt32() & 8) != 0);
			}
		}
	}
}
