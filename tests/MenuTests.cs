/*
 * Each test drives the game from a new data folder through GameRun.Run, using a script of waits,
 * key presses and clicks, and then reads the tree dumps the run printed. Splitting the output on
 * "> tree" leaves everything before the first dump at index 0, so trees[1] is the first dump.
 * Clicks name a screen and its button, such as MainMenu/Options. The assertions look for a
 * screen's name after a comma in a dump, so a screen missing from a dump has come off the stack.
 */
using System.IO;
using Xunit;

namespace Motocross.Tests
{
	using Assert = Xunit.Assert;

	/// <summary>The menus reached from the start, moved between by tapping.</summary>
	public class MenuTests
	{
		[Fact]
		public void StartReachesTheMainMenuWhoseBackAsksBeforeQuitting()
		{
			string output = GameRun.Run(GameRun.NewDataFolder(), "wait 3", "tree",
				"key Escape down", "frames 1", "key Escape up", "wait 1", "tree", "click 否", "wait 1", "tree", "quit");

			string[] trees = output.Split("> tree");
			Assert.Contains(", MainMenu", trees[1]);
			Assert.Contains("\"Play\"", trees[1]);
			Assert.Contains("MessagePopup [", trees[2]);
			Assert.Contains("大爷您要走吗?", trees[2]);
			// Answering 否 takes only the popup off: the main menu stays under it.
			Assert.DoesNotContain("MessagePopup [", trees[3]);
			Assert.Contains(", MainMenu", trees[3]);
		}

		[Fact]
		public void MenusAndPopupsGoOnTheStackAndComeOffAgain()
		{
			string output = GameRun.Run(GameRun.NewDataFolder(), "wait 3",
				"click MainMenu/Options", "wait 2", "tree", "click Options/Back", "wait 2", "tree",
				"click MainMenu/Play", "wait 2", "tree", "click DivisionSelect/Back", "wait 2",
				"click MainMenu/BuyRockets", "wait 2", "tree", "click BuyRockets/Close", "wait 2", "tree", "quit");

			string[] trees = output.Split("> tree");
			Assert.Contains(", OptionsMenu", trees[1]);
			Assert.DoesNotContain(", MainMenu", trees[1]);
			Assert.Contains(", MainMenu", trees[2]);
			Assert.DoesNotContain(", OptionsMenu", trees[2]);
			Assert.Contains(", DivisionSelect", trees[3]);
			Assert.Contains(", BuyRocketsPopup", trees[4]);
			Assert.Contains(", MainMenu", trees[4]);
			Assert.DoesNotContain(", BuyRocketsPopup", trees[5]);
			Assert.Contains(", MainMenu", trees[5]);
		}

		[Fact]
		public void OptionsAndGamepadButtonsPersistAcrossARestart()
		{
			string data = GameRun.NewDataFolder();
			// The first run changes sound, accelerometer and auto-throttle, then binds Joystick
			// Button 3 in the gamepad screen. The second run reuses the same data folder, so what
			// it shows can only come from what the first run saved.
			string first = GameRun.Run(data, "wait 3", "click MainMenu/Options", "wait 2", "tree",
				"click Options/Sound", "click Options/Accelerometer", "click Options/AutoThrottle", "wait 1",
				"click Options/GamepadSettings", "wait 2", "key Joystick Button 3 down", "frames 2", "key Joystick Button 3 up",
				"wait 2", "quit");
			string second = GameRun.Run(data, "wait 3", "click MainMenu/Options", "wait 2", "tree", "quit");

			// LastTree takes each run's final dump. The options screen goes from volume on and
			// accelerometer off before the change to the opposite after the restart, with the
			// label "自动".
			string before = GameRun.LastTree(first), after = GameRun.LastTree(second);
			Assert.Contains("sprite=icon_volume_on", before);
			Assert.Contains("sprite=icon_accel_off", before);
			Assert.Contains("sprite=icon_volume_off", after);
			Assert.Contains("sprite=icon_accel_on", after);
			Assert.Contains("\"自动\"", after);
			// The binding is checked in the saved PlayerPrefs.json file itself, under the key the
			// game writes for it.
			Assert.Contains("\"Buttonmap:Unknown:Accelerate\":\"Joystick Button 3\"", File.ReadAllText(Path.Combine(data, "PlayerPrefs.json")));
		}

		[Fact]
		public void EscapeAndThePadsBrakeReleasedTogetherGoBackOnce()
		{
			// BindPad is the shared prefix that sets up the pad. The first check shows it leaves
			// the Options screen open.
			var script = new System.Collections.Generic.List<string>(GameRun.BindPad);
			// Both keys go down in one frame and up in the next. If each counted as its own
			// go-back, two screens would come off, so the test passes only if they count as one.
			string[] escapeAndBrake = { "key Escape down", "key Joystick Button 1 down", "frames 1", "key Escape up", "key Joystick Button 1 up", "wait 2" };
			script.AddRange(escapeAndBrake);
			script.Add("tree");
			script.AddRange(new[] { "click MainMenu/BuyRockets", "wait 2" });
			script.AddRange(escapeAndBrake);
			script.Add("quit");
			string output = GameRun.Run(GameRun.NewDataFolder(), script.ToArray());

			Assert.Contains(", MainMenu", output.Split("> tree")[1]);  // Options alone came off
			Assert.DoesNotContain("Stack empty", output);  // the popup came off once
		}
	}
}
