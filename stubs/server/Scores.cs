// Part of the game-server stand-in: scores by board (lower ranks first, then the secondary score,
// then the earlier post), each with its uploaded replay blob, and the board queries the client makes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

static partial class Server
{
	/// <summary>The board's entries (userId -> entry), best first.</summary>
	static List<Dictionary<string, object>> Board(string boardId)
	{
		return store.Record("scores", boardId ?? "").Values.Cast<Dictionary<string, object>>()
			.OrderBy(e => (long)e["score"]).ThenBy(e => e.GetValueOrDefault("secondaryScore") as long? ?? 0).ThenBy(e => (long)e["time"]).ToList();
	}

	static Dictionary<string, object> Entry(string boardId, string userId)
	{
		return store.Record("scores", boardId ?? "").GetValueOrDefault(userId ?? "") as Dictionary<string, object>;
	}

	/// <summary>An entry as the client reads a highscore (with the user's names).</summary>
	static Dictionary<string, object> Score(Dictionary<string, object> e, string boardKey = null)
	{
		var s = UserFields((string)e["userId"]);
		s["score"] = e["score"];
		if (e.ContainsKey("secondaryScore")) s["secondaryScore"] = e["secondaryScore"];
		s["attempts"] = e["attempts"];
		if (boardKey != null) s[boardKey] = e["boardId"];
		return s;
	}

	static bool Better(long score, long? secondary, Dictionary<string, object> than)
	{
		long other = (long)than["score"];
		return score < other || (score == other && (secondary ?? 0) < (than.GetValueOrDefault("secondaryScore") as long? ?? 0));
	}

	/// <summary>Keeps the score on each board where it is the caller's best; answers where to upload its blob.</summary>
	[Servlet("sethighscore")]
	static object SetHighscore(Request r)
	{
		var caller = Caller(r);
		if (caller == null) return NotSignedIn;
		string userId = (string)caller["userId"];
		long score = r.Get<long>("score");
		long? secondary = r.data.GetValueOrDefault("secondaryScore") as long?;
		foreach (string boardId in (r.Get<List<object>>("boardId") ?? new List<object>()).Cast<string>())
		{
			var old = Entry(boardId, userId);
			long attempts = old == null ? 1 : (long)old["attempts"] + 1;
			if (old == null || Better(score, secondary, old))
			{
				var entry = new Dictionary<string, object> { ["boardId"] = boardId, ["userId"] = userId, ["score"] = score, ["UUID"] = r.Get<string>("UUID"), ["time"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() };
				if (secondary != null) entry["secondaryScore"] = secondary;
				store.Record("scores", boardId)[userId] = old = entry;
			}
			old["attempts"] = attempts;
		}
		return Ok("invalid", false, "uploadUrl", r.Get("blobless", true) ? null : r.baseUrl + "/uploadhighscoreblob");
	}

	/// <summary>The upload: the blob of the score of that UUID, on every board that holds it.</summary>
	[Servlet("uploadhighscoreblob")]
	static object UploadHighscoreBlob(Request r)
	{
		var caller = Caller(r);
		if (caller == null) return NotSignedIn;
		string uuid = r.Get<string>("UUID");
		if (r.blob == null || uuid == null) return Reply("WRONG_PARAMETERS", "errorMessage", "blob or UUID missing");
		File.WriteAllBytes(store.BlobPath(Path.GetFileName(uuid)), r.blob);
		foreach (string boardId in (r.Get<List<object>>("boardId") ?? new List<object>()).Cast<string>())
			if (Entry(boardId, (string)caller["userId"]) is Dictionary<string, object> e && Equals(e["UUID"], uuid)) e["blob"] = uuid;
		return Ok();
	}

	/// <summary>Raw bytes of the user's replay on the board; 404 when there is none.</summary>
	[Servlet("gethighscoreblob")]
	static object GetHighscoreBlob(Request r)
	{
		var e = Entry(r.Get<string>("boardId"), r.Get<string>("userId"));
		return e?.GetValueOrDefault("blob") is string blob && File.Exists(store.BlobPath(blob)) ? File.ReadAllBytes(store.BlobPath(blob)) : null;
	}

	[Servlet("getleaderboardpage")]
	static object GetLeaderboardPage(Request r)
	{
		var board = Board(r.Get<string>("boardId"));
		int from = int.TryParse(r.Get<string>("cursor"), out int c) ? c : 0, size = (int)r.Get("pageSize", 20L);
		return Ok("highscores", board.Skip(from).Take(size).Select(e => (object)Score(e)).ToList(),
			"nextPageCursor", from + size < board.Count ? (from + size).ToString() : null);
	}

	/// <summary>The board of the users the caller follows, and the caller.</summary>
	[Servlet("getfriendleaderboard")]
	[Servlet("getfollowingleaderboard")]
	static object GetFriendLeaderboard(Request r)
	{
		var caller = Caller(r);
		if (caller == null) return NotSignedIn;
		var follows = Follows((string)caller["userId"]);
		return Ok("highscores", Board(r.Get<string>("boardId")).Where(e => follows.ContainsKey((string)e["userId"]) || Equals(e["userId"], caller["userId"])).Select(e => (object)Score(e)).ToList());
	}

	/// <summary>The user's (by default the caller's) entry on each board that has one.</summary>
	[Servlet("gethighscores")]
	static object GetHighscores(Request r)
	{
		string userId = r.Get<string>("userId") ?? r.userId;
		return Ok("highscores", (r.Get<List<object>>("boardIds") ?? new List<object>()).Cast<string>()
			.Select(b => Entry(b, userId)).Where(e => e != null).Select(e => (object)Score(e, "boardId")).ToList());
	}

	/// <summary>0-based rank of each given score (by default the caller's), in parallel arrays.</summary>
	[Servlet("getrankfromscore")]
	static object GetRankFromScore(Request r)
	{
		var boardIds = (r.Get<List<object>>("boardIds") ?? new List<object>()).Cast<string>().ToList();
		var given = r.Get<List<object>>("scores");
		var scores = new List<object>(); var ranks = new List<object>(); var counts = new List<object>();
		for (int i = 0; i < boardIds.Count; i++)
		{
			var board = Board(boardIds[i]);
			long? score = given != null && i < given.Count ? given[i] as long? : Entry(boardIds[i], r.userId)?["score"] as long?;
			scores.Add(score);
			ranks.Add(score == null ? null : (object)(long)board.Count(e => (long)e["score"] < score));
			counts.Add((long)board.Count);
		}
		return Ok("boardIds", boardIds, "scores", scores, "ranks", ranks, "numberOfScores", counts);
	}

	[Servlet("getbestscores")]
	static object GetBestScores(Request r)
	{
		return Ok("bestScores", (r.Get<List<object>>("boardIds") ?? new List<object>()).Cast<string>()
			.Select(b => Board(b).FirstOrDefault()).Where(e => e != null).Select(e => (object)Score(e, "board")).ToList());
	}

	[Servlet("getbestscoreglobal")]
	static object GetBestScoreGlobal(Request r)
	{
		var best = Board(r.Get<string>("boardId")).FirstOrDefault();
		if (best == null) return Reply("FAILED", "errorMessage", "No scores on this board");
		var reply = Score(best, "board");
		reply["result"] = "SUCCESS";
		return reply;
	}

	/// <summary>The request's reference score, by default the caller's own on the board.</summary>
	static long? Reference(Request r)
	{
		return r.data.GetValueOrDefault("referenceScore") as long? ?? Entry(r.Get<string>("boardId"), r.userId)?["score"] as long?;
	}

	/// <summary>The score just better than the reference score (by default the caller's).</summary>
	[Servlet("getbetterhighscore")]
	static object GetBetterHighscore(Request r)
	{
		var board = Board(r.Get<string>("boardId"));
		long? reference = Reference(r);
		var better = board.LastOrDefault(e => reference == null || (long)e["score"] < reference);
		if (better == null) return Ok();
		var reply = Score(better);
		reply["result"] = "SUCCESS";
		return reply;
	}

	/// <summary>Up to betterCount scores just better and worseCount just worse than the reference score.</summary>
	[Servlet("getmultiplehighscores")]
	static object GetMultipleHighscores(Request r)
	{
		var board = Board(r.Get<string>("boardId"));
		long? reference = Reference(r);
		var others = board.Where(e => !Equals(e["userId"], r.userId)).ToList();
		var better = others.Where(e => reference == null || (long)e["score"] < reference).ToList();
		var worse = others.Where(e => reference != null && (long)e["score"] >= reference).ToList();
		return Ok("betterScores", better.Skip(Math.Max(0, better.Count - (int)r.Get("betterCount", 1L))).Select(e => (object)Score(e)).ToList(),
			"worseScores", worse.Take((int)r.Get("worseCount", 1L)).Select(e => (object)Score(e)).ToList());
	}
}
