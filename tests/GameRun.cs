using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Motocross.Tests
{
	/// <summary>Starts the game as README says (the built program with --data and a command script).</summary>
	static class GameRun
	{
		public static readonly string Apk = Path.Combine(AppContext.BaseDirectory, "game.apk");

		public static string Run(string data, params string[] commands)
		{
			return RunWith(data, "", commands);
		}

		/// <summary>The same, with the host's other options (--scene, --track, --screen, --server, --player) before the script.</summary>
		public static string RunWith(string data, string options, params string[] commands)
		{
			string script = data + ".script";
			File.WriteAllLines(script, commands);
			string program = Path.Combine(AppContext.BaseDirectory, "Game.dll");
			var start = new ProcessStartInfo("dotnet", "exec \"" + program + "\" --data \"" + data + "\" " + options + " \"" + script + "\"")
			{
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				UseShellExecute = false,
			};
			using (Process process = Process.Start(start))
			{
				var error = process.StandardError.ReadToEndAsync();
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				return output + error.Result;
			}
		}

		public static string NewDataFolder()
		{
			string dir = Path.Combine(Path.GetTempPath(), "moto-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.GetDirectoryName(dir));
			return dir;
		}

		/// <summary>From the start to the novice division's track button BUTTON, then the commands.</summary>
		public static string[] ToTrack(string button, params string[] then)
		{
			return new[] { "wait 3", "click MainMenu/Play", "wait 3", "click Novice", "wait 3", "click " + button, "wait 6" }
				.Concat(then).ToArray();
		}

		/// <summary>From the start, Options and its gamepad settings, where buttons 0, 1, 3, 4, 11, 5 and 6 are taken for
		/// Accelerate, Brake and the other actions in turn; Options stays open.</summary>
		public static readonly string[] BindPad = new[] { "wait 3", "click MainMenu/Options", "wait 2", "click Options/GamepadSettings", "wait 2" }
			.Concat(new[] { 0, 1, 3, 4, 11, 5, 6 }.SelectMany(button => new[] {
				"key Joystick Button " + button + " down", "frames 2", "key Joystick Button " + button + " up", "wait 1" })).ToArray();

		/// <summary>Throttle held to the finish, then the results.</summary>
		public static readonly string[] FullThrottle = { "press Accelerate", "wait 14", "release Accelerate", "wait 6" };

		/// <summary>The text printed by the last tree command, from its line on.</summary>
		public static string LastTree(string output)
		{
			return output.Substring(output.LastIndexOf("> tree"));
		}
	}
}
