using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;

namespace Motocross.Tests
{
	/// <summary>
	/// The game-server stand-in (stubs/server) started as README says, on a free loopback port with
	/// its own data folder, and the game started with --server pointing at it.
	/// </summary>
	sealed class ServerRun : IDisposable
	{
		static readonly Lazy<string> built = new Lazy<string>(Build);
		readonly Process process;
		public readonly string Url, DataDir;

		public static string Here([CallerFilePath] string self = "") { return self; }

		static string Build()
		{
			string project = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Here()), "..", "stubs", "server", "Server.csproj"));
			string output = Path.Combine(Path.GetTempPath(), "moto-tests", "server-" + Guid.NewGuid().ToString("N"));
			using (Process p = Process.Start(new ProcessStartInfo("dotnet", "build \"" + project + "\" -o \"" + output + "\"") { RedirectStandardOutput = true, UseShellExecute = false }))
			{
				string log = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				if (p.ExitCode != 0) throw new Exception(log);
			}
			return Path.Combine(output, "Server.dll");
		}

		/// <summary>Starts the server; DATADIR (a new folder by default) may already hold its files.</summary>
		public ServerRun(string dataDir = null)
		{
			DataDir = dataDir ?? GameRun.NewDataFolder();
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Url = "http://127.0.0.1:" + port;
			process = Process.Start(new ProcessStartInfo("dotnet", "exec \"" + built.Value + "\" " + port + " \"" + DataDir + "\"")
			{
				RedirectStandardOutput = true,
				UseShellExecute = false,
			});
			process.StandardOutput.ReadLine();  // "Server listening on ..."
			System.Threading.Tasks.Task.Run(() => process.StandardOutput.ReadToEnd());  // drained, so the server never blocks on its log
		}

		/// <summary>The game run with --server URL (as GameRun.Run), the Play Games player PLAYER signed in on the device.</summary>
		public string Run(string player, string data, params string[] commands)
		{
			return RunAt(Url, player, data, commands);
		}

		/// <summary>The game run with --server URL, which may be an address where no server answers.</summary>
		public static string RunAt(string url, string player, string data, params string[] commands)
		{
			return GameRun.RunWith(data, "--server " + url + " --player " + player, commands);
		}

		/// <summary>What the server keeps (its store file).</summary>
		public string Store() { return File.ReadAllText(Path.Combine(DataDir, "store.json")); }

		/// <summary>
		/// From the start: Account settings, Google Play, the nation (the list's last with lastNation,
		/// else the one proposed) and its last region, USERNAME typed when given, then back at the main
		/// menu. A player the server knows with a nation skips the nation and username steps: pass
		/// profileKnown.
		/// </summary>
		public static string[] SignIn(string username, bool lastNation = false, bool profileKnown = false)
		{
			var c = new List<string> { "wait 3", "click MainMenu/AccountSettings", "wait 3", "click VendorSpecific", "wait 5" };
			if (!profileKnown)
			{
				if (lastNation) c.AddRange(new[] { "click CountryDropDownButton", "wait 1", "click CountryList/Entry", "wait 1" });
				c.AddRange(new[] { "click RegionDropDownButton", "wait 1", "click RegionList/Entry", "wait 1", "click LoginFlowNation/Done", "wait 2" });
			}
			if (username != null) c.AddRange(new[] { "type inputField " + username, "wait 3", "click LoginFlowUsername/Done", "wait 5" });
			c.AddRange(new[] { "click LoginFlowAttach/Done", "wait 2", "click Back", "wait 2" });
			return c.ToArray();
		}

		public void Dispose()
		{
			process.Kill();
			process.WaitForExit();
			process.Dispose();
		}
	}
}
