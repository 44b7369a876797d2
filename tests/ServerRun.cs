using System;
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

		static string Here([CallerFilePath] string self = "") { return self; }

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
			process.StandardOutput.BaseStream.CopyToAsync(Stream.Null);  // drained, so the server never blocks on a full pipe
		}

		/// <summary>The game run with --server URL (as GameRun.Run).</summary>
		public string Run(string data, params string[] commands)
		{
			string script = data + ".script";
			File.WriteAllLines(script, commands);
			string program = Path.Combine(AppContext.BaseDirectory, "Game.dll");
			var start = new ProcessStartInfo("dotnet", "exec \"" + program + "\" --data \"" + data + "\" --server " + Url + " \"" + script + "\"")
			{
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				UseShellExecute = false,
			};
			using (Process game = Process.Start(start))
			{
				var error = game.StandardError.ReadToEndAsync();
				string output = game.StandardOutput.ReadToEnd();
				game.WaitForExit();
				return output + error.Result;
			}
		}

		public void Dispose()
		{
			process.Kill();
			process.WaitForExit();
			process.Dispose();
		}
	}
}
