// Part of the game-server stand-in: the Jam (rounds from SERVERDATA/jam/rounds.json, level tracks
// from SERVERDATA/jam/levels/<levelId>.trk, attempts, e-mails and premium purchases it is sent),
// events (SERVERDATA/events.json, with blank placeholder images it writes under events/ and serves)
// and the challenges (pvp/*) it is sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

static partial class Server
{
	static long Now { get { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); } }

	/// <summary>A definition file of the data folder (a JSON list), empty when missing.</summary>
	static List<Dictionary<string, object>> Definitions(string file)
	{
		string path = Path.Combine(store.dir, file);
		return File.Exists(path) ? ((List<object>)Json.Read(File.ReadAllText(path))).Cast<Dictionary<string, object>>().ToList() : new List<Dictionary<string, object>>();
	}

	// ---- Jam rounds ----

	/// <summary>Rounds in the order of their opening; the current one is the last opened.</summary>
	static List<Dictionary<string, object>> Rounds()
	{
		return Definitions(Path.Combine("jam", "rounds.json")).OrderBy(d => (long)d["opens"]).ToList();
	}

	static long Attempts(string roundId, string userId, int level)
	{
		var list = store.Record("jamattempts", roundId).GetValueOrDefault(userId) as List<object>;
		return list != null && level < list.Count ? (long)list[level] : 0L;
	}

	/// <summary>In the round opening at OPENS: the rounds purchased less the earlier rounds in which the user raced (made attempts).</summary>
	static long PremiumRoundsLeft(string userId, long opens)
	{
		var purchases = store.Record("jampremium", userId).GetValueOrDefault("purchases") as List<object> ?? new List<object>();
		long raced = Rounds().Count(d => (long)d["opens"] < opens && Enumerable.Range(0, ((List<object>)d["levels"]).Count).Any(i => Attempts((string)d["id"], userId, i) > 0));
		return Math.Max(0L, purchases.Sum(p => (long)p) - raced);
	}

	/// <summary>The round as the client reads it, with the caller's scores, attempts and premium rounds.</summary>
	static object RoundReply(Dictionary<string, object> def, string userId)
	{
		var rounds = Rounds();
		string id = (string)def["id"];
		var users = store.Record("jamattempts", id);
		var levels = new List<object>();
		int i = 0;
		foreach (Dictionary<string, object> l in (List<object>)def["levels"])
		{
			var level = new Dictionary<string, object>(l);
			var mine = Entry((string)l["boardId"], userId);
			int index = i++;
			level["attempts"] = users.Keys.Sum(u => Attempts(id, u, index));
			level["userAttempts"] = Attempts(id, userId, index);
			level["score"] = mine?["score"] ?? 0L;
			if (mine?.GetValueOrDefault("secondaryScore") is long s) level["secondaryScore"] = s;
			levels.Add(level);
		}
		int at = rounds.FindIndex(d => Equals(d["id"], id));
		var players = new HashSet<string>(users.Keys);
		foreach (Dictionary<string, object> l in (List<object>)def["levels"]) players.UnionWith(store.Record("scores", (string)l["boardId"]).Keys);
		return Ok("id", id, "name", def["name"], "roundNumber", def["roundNumber"], "boardId", def["boardId"],
			"previousRoundId", at > 0 ? rounds[at - 1]["id"] : null, "eventId", def.GetValueOrDefault("eventId"),
			"opensInMilli", (long)def["opens"] - Now, "closesInMilli", (long)def["closes"] - Now,
			"attempts", levels.Sum(l => (long)((Dictionary<string, object>)l)["attempts"]),
			"userAttempts", levels.Sum(l => (long)((Dictionary<string, object>)l)["userAttempts"]),
			"players", (long)players.Count, "premiumRoundsLeft", PremiumRoundsLeft(userId, (long)def["opens"]), "starStreak", 0L, "levels", levels);
	}

	[Servlet("jam/getcurrentround")]
	static object GetCurrentRound(Request r)
	{
		var caller = Caller(r);
		if (caller == null) return NotSignedIn;
		var current = Rounds().LastOrDefault(d => (long)d["opens"] <= Now);
		return current == null ? Reply("FAILED", "errorMessage", "No Jam round") : RoundReply(current, (string)caller["userId"]);
	}

	[Servlet("jam/getround")]
	static object GetRound(Request r)
	{
		var caller = Caller(r);
		if (caller == null) return NotSignedIn;
		var round = Rounds().FirstOrDefault(d => Equals(d["id"], r.Get<string>("roundId")));
		return round == null ? Reply("FAILED", "errorMessage", "No such round") : RoundReply(round, (string)caller["userId"]);
	}

	/// <summary>The level's track file, raw; no body (404) when there is none.</summary>
	[Servlet("downloadlevel")]
	static object DownloadLevel(Request r)
	{
		string file = Path.Combine(store.dir, "jam", "levels", Path.GetFileName(r.Get<string>("levelId") ?? "") + ".trk");
		return File.Exists(file) ? File.ReadAllBytes(file) : null;
	}

	/// <summary>Adds the attempts made since the last report to the caller's counts of each level.</summary>
	[Servlet("jam/updateroundstats")]
	static object UpdateRoundStats(Request r)
	{
		var caller = Caller(r);
		if (caller == null) return NotSignedIn;
		string roundId = r.Get<string>("roundId"), userId = (string)caller["userId"];
		var added = r.Get<List<object>>("attemptsSinceLastUpdate") ?? new List<object>();
		var totals = Enumerable.Range(0, added.Count).Select(i => (object)(Attempts(roundId, userId, i) + (long)added[i])).ToList();
		store.Record("jamattempts", roundId)[userId] = totals;
		return Ok();
	}

	[Servlet("jam/registeremail")]
	static object RegisterEmail(Request r)
	{
		var caller = Caller(r);
		if (caller == null) return NotSignedIn;
		store.Record("jamemails", r.Get<string>("roundId") ?? "")[(string)caller["userId"]] = new Dictionary<string, object> { ["email"] = r.Get<string>("email"), ["subscribeToSponsor"] = r.Get("subscribeToSponsor", false) };
		return Ok();
	}

	/// <summary>Records the purchase; the reply is the caller's premium rounds left in the current round.</summary>
	[Servlet("jam/purchasepremiumrounds")]
	static object PurchasePremiumRounds(Request r)
	{
		var caller = Caller(r);
		if (caller == null) return NotSignedIn;
		string userId = (string)caller["userId"];
		var record = store.Record("jampremium", userId);
		var purchases = record.GetValueOrDefault("purchases") as List<object> ?? new List<object>();
		purchases.Add(r.Get<long>("premiumRoundsPurchased"));
		record["purchases"] = purchases;
		var current = Rounds().LastOrDefault(d => (long)d["opens"] <= Now);
		return Ok("premiumRoundsLeft", PremiumRoundsLeft(userId, current == null ? 0L : (long)current["opens"]));
	}

	// ---- Events ----

	static readonly string[] qualities = { "low", "medium", "high" };

	/// <summary>The event as the client reads it: file names with a URL per quality, blank images written where missing.</summary>
	static object EventReply(Dictionary<string, object> def, Request r)
	{
		if (def == null) return Ok("exists", false);
		string id = (string)def["id"];
		var files = (Dictionary<string, object>)def["files"];
		var urls = new Dictionary<string, object>();
		foreach (var file in files)
			foreach (string quality in qualities)
			{
				string name = file.Key + "-" + quality + ".png";
				string path = Path.Combine(store.dir, "events", id, name);
				var size = (List<object>)file.Value;
				if (!File.Exists(path))
				{
					Directory.CreateDirectory(Path.GetDirectoryName(path));
					File.WriteAllBytes(path, BlankPng((int)(long)size[0], (int)(long)size[1]));
				}
				urls[file.Key + "-" + quality] = r.baseUrl + "/events/" + id + "/" + name;
			}
		return Ok("id", id, "exists", true, "texts", def.GetValueOrDefault("texts") ?? new Dictionary<string, object>(), "files", files.Keys.ToList(),
			"fileUrls", urls, "startsInMilli", (long)def["start"] - Now, "endsInMilli", (long)def["end"] - Now);
	}

	[Servlet("getcurrentevent")]
	static object GetCurrentEvent(Request r)
	{
		return EventReply(Definitions("events.json").FirstOrDefault(d => (long)d["start"] <= Now && Now < (long)d["end"]), r);
	}

	[Servlet("getevent")]
	static object GetEvent(Request r)
	{
		return EventReply(Definitions("events.json").FirstOrDefault(d => Equals(d["id"], r.Get<string>("eventId"))), r);
	}

	/// <summary>A transparent PNG of the size (the art is never shipped).</summary>
	static byte[] BlankPng(int width, int height)
	{
		var png = new MemoryStream();
		png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
		var header = new MemoryStream();
		foreach (int v in new[] { width, height }) header.Write(BigEndian((uint)v));
		header.Write(new byte[] { 8, 6, 0, 0, 0 });
		Chunk(png, "IHDR", header.ToArray());
		var pixels = new MemoryStream();
		using (var z = new ZLibStream(pixels, CompressionLevel.Optimal, true)) z.Write(new byte[(width * 4 + 1) * height]);
		Chunk(png, "IDAT", pixels.ToArray());
		Chunk(png, "IEND", new byte[0]);
		return png.ToArray();
	}

	static void Chunk(Stream png, string type, byte[] data)
	{
		byte[] typed = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
		uint crc = 0xFFFFFFFF;
		foreach (byte b in typed)
		{
			crc ^= b;
			for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
		}
		png.Write(BigEndian((uint)data.Length));
		png.Write(typed);
		png.Write(BigEndian(crc ^ 0xFFFFFFFF));
	}

	static byte[] BigEndian(uint v) { return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }; }

	// ---- Challenges (pvp) ----

	static Dictionary<string, object> Challenges { get { return store.Table("challenges"); } }

	static Dictionary<string, object> Challenge(Request r)
	{
		return Challenges.GetValueOrDefault(r.Get<string>("challengeId") ?? "") as Dictionary<string, object>;
	}

	static string OpponentOf(Dictionary<string, object> c, string userId)
	{
		return (string)(Equals(c["creator"], userId) ? c["opponent"] : c["creator"]);
	}

	static Dictionary<string, object> Record(Dictionary<string, object> c, string userId)
	{
		var records = (Dictionary<string, object>)c["records"];
		if (!records.TryGetValue(userId, out object rec)) records[userId] = rec = new Dictionary<string, object> { ["wins"] = 0L, ["draws"] = 0L, ["losses"] = 0L };
		return (Dictionary<string, object>)rec;
	}

	/// <summary>The challenge's state for the user: to play, waiting for the other, or done.</summary>
	static string Status(Dictionary<string, object> c, string userId)
	{
		var scores = (Dictionary<string, object>)c["scores"];
		if (scores.ContainsKey(userId)) return scores.ContainsKey(OpponentOf(c, userId)) ? "Completed" : "WaitingForOpponent";
		return Equals(c["creator"], userId) ? "Active" : "Invited";
	}

	static Dictionary<string, object> Experience(string userId) { return store.Record("pvpexperience", userId); }

	static Dictionary<string, object> ChallengeReply(Dictionary<string, object> c, string userId)
	{
		string opponentId = OpponentOf(c, userId);
		long xp = Experience(opponentId).GetValueOrDefault("experience") as long? ?? 0L;
		var reply = UserFields(opponentId);
		reply["opponentId"] = reply["userId"]; reply["opponentName"] = reply["name"]; reply["opponentUsername"] = reply["username"];
		var rec = Record(c, userId);
		reply["challengeId"] = c["challengeId"];
		reply["opponentLevel"] = 1 + xp / 1000;
		reply["opponentLevelProgress"] = xp % 1000 / 1000.0;
		reply["wins"] = rec["wins"]; reply["draws"] = rec["draws"]; reply["losses"] = rec["losses"];
		reply["level"] = c["level"]; reply["boardId"] = c["boardId"];
		reply["isCreator"] = Equals(c["creator"], userId);
		reply["rewardId"] = ((Dictionary<string, object>)c["rewards"]).GetValueOrDefault(userId);
		reply["modificationDate"] = c["modificationDate"];
		reply["status"] = Status(c, userId);
		return reply;
	}

	static Dictionary<string, object> NewChallenge(string creator, string opponent, string level, Dictionary<string, object> previous)
	{
		string id = Guid.NewGuid().ToString("N");
		var c = new Dictionary<string, object>
		{
			["challengeId"] = id, ["creator"] = creator, ["opponent"] = opponent, ["level"] = level, ["boardId"] = "pvp-" + id,
			["scores"] = new Dictionary<string, object>(), ["rewards"] = new Dictionary<string, object>(), ["modificationDate"] = Now,
			["records"] = previous == null ? new Dictionary<string, object>() : Json.Read(Json.Write(previous["records"])),
		};
		Challenges[id] = c;
		return c;
	}

	/// <summary>The caller's challenges in the status, or with one opponent, a page at a time.</summary>
	static object ChallengePage(Request r, Func<Dictionary<string, object>, string, bool> which)
	{
		var caller = Caller(r);
		if (caller == null) return NotSignedIn;
		string userId = (string)caller["userId"];
		var mine = Challenges.Values.Cast<Dictionary<string, object>>()
			.Where(c => (Equals(c["creator"], userId) || Equals(c["opponent"], userId)) && which(c, userId))
			.OrderByDescending(c => (long)c["modificationDate"]).ToList();
		int from = int.TryParse(r.Get<string>("cursor"), out int n) ? n : 0, size = (int)r.Get("pageSize", 20L);
		return Ok("challenges", mine.Skip(from).Take(size).Select(c => (object)ChallengeReply(c, userId)).ToList(),
			"nextPageCursor", from + size < mine.Count ? (from + size).ToString() : null);
	}

	[Servlet("pvp/getchallenges")]
	static object GetChallenges(Request r) { return ChallengePage(r, (c, u) => Status(c, u) == r.Get<string>("status")); }

	[Servlet("pvp/getchallengesforopponent")]
	static object GetChallengesForOpponent(Request r) { return ChallengePage(r, (c, u) => OpponentOf(c, u) == r.Get<string>("opponentId")); }

	/// <summary>Every Jam level of the rounds, to be raced in challenges.</summary>
	[Servlet("pvp/getlevels")]
	static object GetLevels(Request r)
	{
		if (Caller(r) == null) return NotSignedIn;
		var levels = Rounds().SelectMany(d => ((List<object>)d["levels"]).Cast<Dictionary<string, object>>()).GroupBy(l => l["id"]).Select(g => g.First())
			.Select(l => (object)new Dictionary<string, object> { ["id"] = l["id"], ["name"] = l["name"], ["designer"] = l.GetValueOrDefault("designer"), ["filename"] = l["id"] }).ToList();
		return Ok("levels", levels);
	}

	[Servlet("pvp/createchallenge")]
	static object CreateChallenge(Request r)
	{
		var caller = Caller(r);
		if (caller == null) return NotSignedIn;
		string opponent = r.Get<string>("opponent");
		if (FindUser(opponent) == null || opponent == (string)caller["userId"]) return Reply("WRONG_PARAMETERS", "errorMessage", "No such opponent");
		var c = NewChallenge((string)caller["userId"], opponent, r.Get<string>("level"), null);
		return Ok("challengeId", c["challengeId"], "boardId", c["boardId"]);
	}

	/// <summary>A new challenge between the same players, created by the caller, carrying their record on.</summary>
	[Servlet("pvp/continuechallenge")]
	static object ContinueChallenge(Request r)
	{
		var caller = Caller(r);
		if (caller == null) return NotSignedIn;
		var previous = Challenges.GetValueOrDefault(r.Get<string>("previousChallengeId") ?? "") as Dictionary<string, object>;
		if (previous == null) return Reply("WRONG_PARAMETERS", "errorMessage", "No such challenge");
		string userId = (string)caller["userId"];
		var c = NewChallenge(userId, OpponentOf(previous, userId), r.Get<string>("level"), previous);
		return Ok("challengeId", c["challengeId"], "boardId", c["boardId"]);
	}

	/// <summary>The caller's score (lower is better); once both are in, the records move on. Its blob
	/// goes up in a second call (uploaded: true).</summary>
	[Servlet("pvp/updatechallenge")]
	static object UpdateChallenge(Request r)
	{
		var caller = Caller(r);
		var c = Challenge(r);
		if (caller == null) return NotSignedIn;
		if (c == null) return Reply("WRONG_PARAMETERS", "errorMessage", "No such challenge");
		string userId = (string)caller["userId"], opponent = OpponentOf(c, userId);
		if (r.Get("uploaded", false))
		{
			if (r.blob == null) return Reply("WRONG_PARAMETERS", "errorMessage", "blob missing");
			File.WriteAllBytes(store.BlobPath((string)c["challengeId"] + "-" + userId), r.blob);
			return Ok();
		}
		var scores = (Dictionary<string, object>)c["scores"];
		if (scores.ContainsKey(userId)) return Reply("FAILED", "errorMessage", "Score already sent");
		scores[userId] = r.Get<long>("score");
		c["modificationDate"] = Now;
		if (scores.TryGetValue(opponent, out object other))
		{
			long mine = (long)scores[userId], theirs = (long)other;
			string result = mine < theirs ? "wins" : mine == theirs ? "draws" : "losses";
			string opposite = result == "wins" ? "losses" : result == "losses" ? "wins" : "draws";
			Record(c, userId)[result] = (long)Record(c, userId)[result] + 1;
			Record(c, opponent)[opposite] = (long)Record(c, opponent)[opposite] + 1;
		}
		return Ok("uploadUrl", r.baseUrl + "/pvp/updatechallenge");
	}

	/// <summary>Ends the caller's part: a reward (experience by result) once both scores are in.</summary>
	[Servlet("pvp/finishchallenge")]
	static object FinishChallenge(Request r)
	{
		var caller = Caller(r);
		var c = Challenge(r);
		if (caller == null) return NotSignedIn;
		if (c == null) return Reply("WRONG_PARAMETERS", "errorMessage", "No such challenge");
		string userId = (string)caller["userId"];
		var scores = (Dictionary<string, object>)c["scores"];
		var rewards = (Dictionary<string, object>)c["rewards"];
		if (!scores.ContainsKey(userId) || !scores.ContainsKey(OpponentOf(c, userId))) return Ok("rewardId", null);
		if (!rewards.ContainsKey(userId))
		{
			long mine = (long)scores[userId], theirs = (long)scores[OpponentOf(c, userId)];
			string rewardId = Guid.NewGuid().ToString("N");
			store.Table("pvprewards")[rewardId] = new Dictionary<string, object> { ["userId"] = userId, ["experience"] = mine < theirs ? 300L : mine == theirs ? 150L : 50L };
			rewards[userId] = rewardId;
		}
		return Ok("rewardId", rewards[userId]);
	}

	[Servlet("pvp/claimreward")]
	static object ClaimReward(Request r)
	{
		var caller = Caller(r);
		if (caller == null) return NotSignedIn;
		var reward = store.Table("pvprewards").GetValueOrDefault(r.Get<string>("rewardId") ?? "") as Dictionary<string, object>;
		if (reward == null || !Equals(reward["userId"], caller["userId"]) || reward.ContainsKey("claimed")) return Reply("FAILED", "errorMessage", "No such reward");
		var xp = Experience((string)caller["userId"]);
		long before = xp.GetValueOrDefault("experience") as long? ?? 0L, earned = (long)reward["experience"], after = before + earned;
		xp["experience"] = after;
		reward["claimed"] = true;
		return Ok("oldLevel", 1 + before / 1000, "newLevel", 1 + after / 1000, "oldLevelProgress", before % 1000 / 1000.0,
			"newLevelProgress", after % 1000 / 1000.0, "experienceEarned", earned);
	}

	/// <summary>The invited player turns the challenge down: it is gone for both.</summary>
	[Servlet("pvp/declinechallenge")]
	static object DeclineChallenge(Request r)
	{
		var caller = Caller(r);
		var c = Challenge(r);
		if (caller == null) return NotSignedIn;
		if (c == null || !Equals(c["opponent"], caller["userId"])) return Reply("WRONG_PARAMETERS", "errorMessage", "No such challenge");
		Challenges.Remove((string)c["challengeId"]);
		return Ok();
	}

	[Servlet("pvp/deletechallenge")]
	static object DeleteChallenge(Request r)
	{
		var caller = Caller(r);
		var c = Challenge(r);
		if (caller == null) return NotSignedIn;
		if (c == null || (!Equals(c["creator"], caller["userId"]) && !Equals(c["opponent"], caller["userId"]))) return Reply("WRONG_PARAMETERS", "errorMessage", "No such challenge");
		Challenges.Remove((string)c["challengeId"]);
		return Ok();
	}
}
