using System;
using System.IO;
using System.Linq;
using Drasania.Net;
using UnityEngine;
using Xunit;

namespace Motocross.Tests
{
	using Assert = Xunit.Assert;

	/// <summary>The game's server client in this process against the server stand-in (engine statics: its collection).</summary>
	[Collection("engine")]
	public class ClientTests
	{
		[Fact]
		public void BoardPagesFollowTheNextCursorAndTheReplayBlobComesBack()
		{
			using (var server = new ServerRun())
			{
				string data = GameRun.NewDataFolder();
				Application.persistentDataPath = data;
				Application.temporaryCachePath = Path.Combine(data, "temp");
				DebugSettings.instance.turbonetUrl = server.Url;
				if (TurboNet.hasInstance) UnityEngine.Object.DestroyImmediate(TurboNet.instance.gameObject);  // a fresh one reads the URL
				TurboNet net = TurboNet.instance;
				byte[] blob = { 1, 2, 3, 4 };
				string firstUserId = null;
				for (int i = 0; i < 21; i++)
				{
					User user = null;
					var login = new IdProviderLogin<GooglePlayCredentials>("login/googleplay", net.game, net.gameVersion, net.platform, new GooglePlayCredentials("player" + i, "Player " + i),
						u => user = u, (status, message) => Assert.Fail(status + " " + message));
					Pump(login, () => user != null);
					firstUserId = firstUserId ?? user.userId;
					bool posted = false;
					var client = net.InstantiateAuthenticatedClient(user);
					client.SetHighscore(new[] { "board" }, new[] { "Board" }, 20000 - i * 10, null, null, null, null, i == 0 ? blob : null, "uuid" + i,
						() => posted = true, (status, message) => Assert.Fail(status + " " + message));
					Pump(client, () => posted);
				}

				var reader = net.InstantiateClient();
				Leaderboard first = null, second = null;
				reader.GetLeaderboard("board", lb => first = lb, (status, message) => Assert.Fail(status + " " + message));
				Pump(reader, () => first != null);
				reader.GetLeaderboard("board", lb => second = lb, (status, message) => Assert.Fail(status + " " + message), first.cursor);
				Pump(reader, () => second != null);
				Assert.Equal(20, first.Count());
				Assert.Equal(19800, first.First().score);  // the lowest time first
				Assert.NotNull(first.cursor);
				Assert.Equal(new long[] { 20000 }, second.Select(h => h.score));
				Assert.Null(second.cursor);

				byte[] downloaded = null;
				reader.RequestBlob("board", firstUserId, b => downloaded = b, message => Assert.Fail(message));
				Pump(reader, () => downloaded != null);
				Assert.Equal(blob, downloaded);
				UnityEngine.Object.DestroyImmediate(net.gameObject);
			}
		}

		static void Pump(Pollable pollable, Func<bool> done)
		{
			for (int i = 0; i < 10 && !done(); i++) pollable.Poll();
			Assert.True(done());
		}
	}
}
