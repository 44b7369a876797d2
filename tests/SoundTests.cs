/*
 * The game's sounds are checked two ways. One loads the engine sound project straight into FMOOD
 * and drives its parameters. The other runs the game and reads the audio(...) states the tree
 * prints for each object. Audio finds an object's line by its path of names and matches one clip's
 * state on that line; group 1 is the volume and group 2 the pitch, which Volume and Pitch parse
 * with the invariant culture. Events reads the event list from a replay recorded by a race, using
 * RaceTests.RecordedReplay.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Motocross.Tests
{
	using Assert = Xunit.Assert;

	/// <summary>The sound engine (FMOOD) and the game's sounds, read from the AudioSources in the tree.</summary>
	[Collection("engine")]
	public class SoundTests
	{
		/// <summary>The state the tree prints for the AudioSource playing CLIP on the line of OBJECT (a path
		/// of names), or null.</summary>
		static Match Audio(string tree, string path, string clip)
		{
			// For PlayerBike/Mixer, the pattern is a line starting "PlayerBike [", then as few
			// lines as possible up to a line starting "Mixer [", then the rest of that line. If
			// nothing matches, Value is empty, and the clip search on it fails as well.
			string objectLine = Regex.Match(tree, @"\n\s*" + string.Join(@" \[[\s\S]*?\n\s*", path.Split('/')) + @" \[[^\n]*").Value;
			// Null means the clip is not on that object's line, which the tests use to check that
			// a sound has stopped.
			return Regex.Match(objectLine, @"audio\(" + clip + @" vol=([0-9.]+) pitch=([0-9.]+)[^)]*\)") is Match m && m.Success ? m : null;
		}

		static float Volume(Match audio) { return float.Parse(audio.Groups[1].Value, CultureInfo.InvariantCulture); }

		static float Pitch(Match audio) { return float.Parse(audio.Groups[2].Value, CultureInfo.InvariantCulture); }

		[Fact]
		public void TheEngineProjectParsesIntoLayersWhoseVolumesFollowRpmAndLoad()
		{
			Application.dataPath = GameRun.Apk;
			// The project is copied out of the APK zip to a uniquely named temp file, because Load
			// takes a file path.
			string xml = Path.Combine(Path.GetTempPath(), "engine-" + System.Guid.NewGuid().ToString("N") + ".xml");
			ZipFile.OpenRead(GameRun.Apk).GetEntry("assets/Sounds/engine.xml").ExtractToFile(xml);
			FMOOD.EventSystem.Create(out FMOOD.EventSystem system);
			system.Load(xml, out FMOOD.EventProject project);

			FMOOD.Event engine = project.GetEvent("engine/4stroke");
			Assert.Equal(new[] { "idle", "onload", "offload" }, engine.layers.Keys);
			Assert.Equal(new[] { "onload_low", "onload_high" }, engine.layers["onload"].sounds.Keys);
			Assert.Equal("load", engine.layers["onload"].envelope.controlParamterName);

			var mixer = new GameObject("Mixer");
			engine.Start(mixer);
			AudioSource[] sources = mixer.GetComponents<AudioSource>();
			// Each call sets both parameters, updates the event once, and maps each playing
			// source's clip name to its volume. The rpm is scaled by 12000, so 1400 rpm gives
			// about 0.117 and 10000 rpm about 0.833. ToDictionary throws if two playing sources
			// share a clip name.
			Dictionary<string, float> Volumes(float rpm, float load)
			{
				engine.GetParameter("rpm").value = rpm / 12000f;
				engine.GetParameter("load").value = load;
				engine.Update();
				return sources.Where(s => s.isPlaying).ToDictionary(s => s.clip.name, s => s.volume);
			}
			var idle = Volumes(1400f, 0.565f);
			var full = Volumes(10000f, 0.65f);

			Assert.Equal(1f, idle["engine_idle"], 3);
			Assert.Equal(0.547f, idle["engine_onload_low"], 2);
			// At 10000 rpm the low onload sound is no longer playing, so its key is absent.
			Assert.False(full.ContainsKey("engine_onload_low"));
			Assert.Equal(0.9f, full["engine_onload_high"], 3);
			Assert.True(full["engine_offload"] < idle["engine_offload"]);
			// The high onload pitch is the rpm parameter divided by 0.7: 10000 / 12000 / 0.7 is
			// about 1.19.
			Assert.Equal(10000f / 12000f / 0.7f, sources.Single(s => s.isPlaying && s.clip.name == "engine_onload_high").pitch, 3);
		}

		[Fact]
		public void TheEngineRevsWithTheThrottleAndPauseMutesTheRaceUntilItResumes()
		{
			string output = GameRun.Run(GameRun.NewDataFolder(), GameRun.ToTrack("Button0", "tree", "press Accelerate", "wait 3", "tree",
				"release Accelerate", "press Pause", "frames 2", "release Pause", "wait 1", "tree",
				"click Pause/Back", "wait 1", "press Accelerate", "wait 1", "tree", "quit"));

			string[] trees = output.Split("> tree");
			// trees[1] is taken before the throttle, trees[2] after three seconds of it, trees[3]
			// during the pause, and trees[4] one second after resuming.
			Match idle = Audio(trees[1], "PlayerBike/Mixer", "engine_idle"), idleLoad = Audio(trees[1], "PlayerBike/Mixer", "engine_onload_low");
			Match full = Audio(trees[2], "PlayerBike/Mixer", "engine_onload_high");
			Assert.Equal(1f, Pitch(idle), 2);
			Assert.True(Volume(idle) > Volume(idleLoad));
			Assert.True(Pitch(full) > 1f && Audio(trees[2], "PlayerBike/Mixer", "engine_idle") == null);
			Assert.Matches(@"audio\(amb_mountain\.wav [^)]*loop playing\)", trees[2]);

			// While paused, the engine mixer is gone from the tree and the ambience keeps playing
			// but muted. After resuming, both play again.
			Assert.DoesNotContain("Mixer [", trees[3]);
			Assert.Matches(@"audio\(amb_mountain\.wav [^)]*playing muted\)", trees[3]);
			Assert.Matches(@"audio\(engine_onload_high [^)]*playing\)", trees[4]);
			Assert.Matches(@"audio\(amb_mountain\.wav [^)]*loop playing\)", trees[4]);
		}

		[Fact]
		public void LandingsAreHeardRecordedAndReplayedOnTheFollowedBikeOnly()
		{
			string data = GameRun.NewDataFolder();
			// Button2 opens the third track. The three dumps come before the start, three seconds
			// after letting go of the throttle, and seven seconds after that, during the playback.
			string output = GameRun.Run(data, GameRun.ToTrack("Button2", "tree", "press Accelerate", "wait 14", "release Accelerate",
				"wait 3", "tree", "wait 7", "tree", "quit"));

			string[] trees = output.Split("> tree");
			// The start gate sound is absent before the start and present afterwards. The win
			// sound is printed ending in pan=0 rather than playing, and no lose sound appears.
			Assert.DoesNotContain("audio(start_gate.wav", trees[1]);
			Assert.Contains("audio(start_gate.wav", trees[2]);
			Assert.Matches(@"audio\(win\.wav [^)]*pan=0\)", trees[2]);
			Assert.DoesNotContain("audio(lose.wav", trees[2]);
			// The ghost's landings (BikeImpact at its own times) are neither played nor recorded.
			Assert.Equal(new[] { ReplayEventType.BikeImpact, ReplayEventType.WheelCrunch, ReplayEventType.BikeImpact, ReplayEventType.BikeImpact,
				ReplayEventType.WheelCrunch, ReplayEventType.BikeImpact }, Events(RaceTests.RecordedReplay(data)));
			// Watching the run after the finish plays its crunches again, at new random pitch and gain.
			string crunch = @"audio\(tires_crunch_1\.wav [^)]*\)";
			Assert.NotEqual(Regex.Match(trees[2], crunch).Value, Regex.Match(trees[3], crunch).Value);
		}

		static IEnumerable<ReplayEventType> Events(byte[] replay)
		{
			var reader = new BinaryReader(new MemoryStream(replay));
			// The event count is an Int32 at byte 14, and the Int64 offset of the event section is
			// at byte 34. These sit four and eight bytes past the fields Frames in RaceTests
			// reads.
			reader.BaseStream.Seek(14, SeekOrigin.Begin);
			int count = reader.ReadInt32();
			reader.BaseStream.Seek(34, SeekOrigin.Begin);
			reader.BaseStream.Seek(reader.ReadInt64(), SeekOrigin.Begin);
			for (int i = 0; i < count; i++)
			{
				// Each event is 8 bytes: a Single, then the type as a UInt16, then a second UInt16
				// that is skipped.
				reader.ReadSingle();
				yield return (ReplayEventType)reader.ReadUInt16();
				reader.ReadUInt16();
			}
		}

		[Fact]
		public void ButtonsClickUntilTheOptionsOrTheCarrierTurnTheSoundOffAndTheBigHeadWooshes()
		{
			// Sound and music are each turned off and back on, and each FlipControls click shows
			// whether the menu click sounds. The sendmessage lines call OnCallback on
			// RecvAndroidMessage with 101 and then 100. After 101 the click is silent; after 100
			// it sounds again.
			string output = GameRun.Run(GameRun.NewDataFolder(), "wait 183", "click MainMenu/Options", "frames 1", "tree", "wait 2",
				"click Options/Sound", "wait 2", "click Options/Music", "frames 1", "tree",
				"click Options/Music", "click Options/Sound", "click FlipControls", "click FlipControls", "frames 1", "tree",
				"sendmessage RecvAndroidMessage OnCallback 101", "wait 2", "click FlipControls", "frames 1", "tree",
				"sendmessage RecvAndroidMessage OnCallback 100", "click FlipControls", "frames 1", "tree", "quit");

			string[] trees = output.Split("> tree");
			// A clicking source is printed with "playing" before its closing parenthesis. A silent
			// one ends in "pan=0" instead.
			string clicking = @"audio\(menu_click\.wav [^)]*playing\)", silent = @"audio\(menu_click\.wav [^)]*pan=0\)";
			Assert.Matches(clicking, trees[1]);
			Assert.DoesNotContain("menu_whoosh", trees[1]);
			Assert.Matches(silent, trees[2]);
			Assert.Matches(clicking, trees[3]);
			Assert.Matches(@"audio\(menu_whoosh\.wav [^)]*playing\)", trees[3]);
			Assert.Matches(silent, trees[4]);
			Assert.Matches(clicking, trees[5]);
		}

		[Fact]
		public void ASoundProjectWithoutTheEngineEventLogsItsErrorAndTheRaceGoesOnSilent()
		{
			string data = GameRun.NewDataFolder();
			GameRun.Run(data, "wait 3", "quit");
			string project = Path.Combine(data, "assets", "Sounds", "engine.xml");
			// Renaming the event to 2stroke makes the lookup of 4stroke fail. The exception shows
			// in the log, no engine source is ever printed, and the race is still aced.
			File.WriteAllText(project, File.ReadAllText(project).Replace("<name>4stroke</name>", "<name>2stroke</name>"));

			string output = GameRun.Run(data, GameRun.ToTrack("Button0", GameRun.FullThrottle).Concat(new[] { "tree", "quit" }).ToArray());

			Assert.Contains("KeyNotFoundException: The given key '4stroke' was not present", output);
			Assert.DoesNotContain("audio(engine_", output);
			Assert.Contains("You aced the track!", GameRun.LastTree(output));
		}
	}
}
