using System;
using System.Diagnostics;
using System.IO;

namespace Motocross.Tests
{
	/// <summary>Starts the game as README says (the built program with --data and a command script).</summary>
	static class GameRun
	{
		public static readonly string Apk = Path.Combine(AppContext.BaseDirectory, "game.apk");

		public static string Run(string data, params string[] commands)
		{
			string script = data + ".script";
			File.WriteAllLines(script, commands);
			string program = Path.Combine(AppContext.BaseDirectory, "Game.dll");
			var start = new ProcessStartInfo("dotnet", "exec \"" + program + "\" --data \"" + data + "\" \"" + script + "\"")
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
	}
}
