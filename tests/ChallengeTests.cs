/*
 * Starts the local test server, signs in two players and points the in-process TurboNet at the
 * server. It then drives ChallengeManager through a whole challenge: list levels, create it,
 * upload a score with a blob, finish it before and after the rival scores, and claim the reward.
 * It then pages the history, continues, deletes, and declines an invite that the rival posted.
 * Every call answers through callbacks, which run only while the manager or a returned Pollable is
 * polled. Each error callback writes one shared string, and the end of the test checks that
 * string.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Drasania.Net;
using UnityEngine;
using Xunit;

namespace Motocross.Tests
{
	using Assert = Xunit.Assert;

	/// <summary>
	/// ChallengeManager's calls against the server stand-in. No screen of the game calls them (the PvP
	/// screens have no classes), so the test makes them in its own process, as a signed-in player; it
	/// runs the engine here, so it shares nothing with other tests of its collection.
	/// </summary>
	[Collection("engine")]
	public class ChallengeTests
	{
		/// <summary>Polls the manager until the callback has answered.</summary>
		static T Wait<T>(ChallengeManager manager, Func<T> answer) where T : class
		{
			// Spins for up to ten seconds. On timeout it returns whatever answer() still gives,
			// normally null, so the caller's assertion fails instead of hanging.
			var clock = Stopwatch.StartNew();
			while (answer() == null && clock.Elapsed < TimeSpan.FromSeconds(10)) manager.Poll();
			return answer();
		}

		[Fact]
		public void ChallengeCallsReachTheirCallbacks()
		{
			using (ServerRun server = new ServerRun())
			{
				Directory.CreateDirectory(Path.Combine(server.DataDir, "jam"));
				// One round with one level, written before any sign-in, so GetLevels has exactly
				// lvl1 to return.
				File.WriteAllText(Path.Combine(server.DataDir, "jam", "rounds.json"),
					"[{\"id\":\"r1\",\"name\":\"Week 1\",\"roundNumber\":1,\"opens\":0,\"closes\":0,\"boardId\":\"jam-r1\",\"levels\":[{\"id\":\"lvl1\",\"name\":\"Hill Rush\",\"boardId\":\"jam-r1-l1\"}]}]");
				var me = JamTests.SignIn(server, "p1");
				var rival = JamTests.SignIn(server, "p2");
				string data = GameRun.NewDataFolder();
				Application.persistentDataPath = data;
				Application.temporaryCachePath = Path.Combine(data, "temp");
				Directory.CreateDirectory(Application.temporaryCachePath);
				DebugSettings.instance.turbonetUrl = server.Url;
				if (TurboNet.hasInstance) UnityEngine.Object.DestroyImmediate(TurboNet.instance.gameObject);  // a fresh one reads the URL
				TurboNet.instance.Initialize();
				TurboNet.instance.ConnectUser(new User(me.GetProperty("userId").GetString(), me.GetProperty("password").GetString(), "p1", "p1", new GooglePlayCredentials("p1", "p1")));
				var manager = TurboNet.instance.challengeManager;
				string failed = null;
				Action<ResponseStatus, string> fail = (status, message) => failed = status + " " + message;

				List<Level> levels = null;
				// GetLevels returns its own Pollable, which is polled directly here instead of
				// through Wait. The loop also stops as soon as the failure callback has run.
				Pollable levelsCall = manager.GetLevels(l => levels = l, status => failed = status.ToString());
				var clock = Stopwatch.StartNew();
				while (levels == null && failed == null && clock.Elapsed < TimeSpan.FromSeconds(10)) levelsCall.Poll();
				Assert.Equal("lvl1", levels.Single().id);

				var opponent = new Challenge.User(rival.GetProperty("userId").GetString(), null, null, null, "p2", "p2", 0, 0);
				Challenge created = null;
				manager.CreateChallenge(opponent, "lvl1", c => created = c, fail);
				Assert.NotNull(Wait(manager, () => created));
				string sent = null;
				// The score upload carries three bytes, which the server keeps as a blob named
				// challenge id, a dash, then the uploader's id; the next assertion checks for that
				// file.
				manager.UpdateChallenge(created.id, 9000, null, false, new byte[] { 1, 2, 3 }, () => sent = "sent", (status, message) => failed = message);
				Assert.Equal("sent", Wait(manager, () => sent));
				Assert.True(File.Exists(Path.Combine(server.DataDir, "blobs", created.id + "-" + me.GetProperty("userId").GetString())));
				string rewardId = null;
				// A null reward id is mapped to "none". Wait only stops on a non-null value, so
				// this separates an empty answer from no answer yet.
				manager.FinishChallenge(created.id, id => rewardId = id ?? "none", (status, message) => failed = message);
				Assert.Equal("none", Wait(manager, () => rewardId));  // the rival has not raced yet

				JamTests.Post(server, "pvp/updatechallenge", new { challengeId = created.id, score = 9500L }, rival);
				// Cleared so that the next Wait cannot return the earlier "none".
				rewardId = null;
				manager.FinishChallenge(created.id, id => rewardId = id ?? "none", (status, message) => failed = message);
				Assert.NotEqual("none", Wait(manager, () => rewardId));
				ChallengeManager.Reward reward = null;
				manager.ClaimReward(rewardId, r => reward = r, (status, message) => failed = message);
				Assert.NotNull(Wait(manager, () => reward));
				ChallengePage page = null;
				manager.GetChallengesWithOpponent(opponent, null, 10, p => page = p, fail);
				// Single asserts that the history with this opponent holds exactly one challenge.
				var found = Wait(manager, () => page).challenges.Single();
				Assert.Equal(new[] { created.id, opponent.userId, "p2" }, new[] { found.id, found.opponent.userId, found.opponent.name });
				Assert.Equal(Challenge.Status.Completed, found.status);

				Challenge next = null;
				// Continuing the completed challenge gives a new one against the same opponent,
				// which is then deleted.
				manager.ContinueChallenge(page.challenges[0], "lvl1", c => next = c, fail);
				Assert.Equal(opponent.userId, Wait(manager, () => next).opponent.userId);
				string deleted = null;
				manager.DeleteChallenge(next.id, () => deleted = "deleted", (status, message) => failed = message);
				Assert.Equal("deleted", Wait(manager, () => deleted));

				// Here the rival sends the invite and this player is the opponent, so the id to
				// decline comes from the server's reply.
				var invite = JamTests.Post(server, "pvp/createchallenge", new { opponent = me.GetProperty("userId").GetString(), level = "lvl1" }, rival);
				string declined = null;
				manager.DeclineChallenge(invite.GetProperty("challengeId").GetString(), () => declined = "declined", (status, message) => failed = message);
				Assert.Equal("declined", Wait(manager, () => declined));
				// Every error callback above writes failed, so this one check covers all of them.
				Assert.Null(failed);
				// Destroyed so that later tests of the collection create a fresh instance.
				UnityEngine.Object.DestroyImmediate(TurboNet.instance.gameObject);
			}
		}
	}
}
