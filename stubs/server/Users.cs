// Part of the game-server stand-in: users (issued at a Google Play sign-in with a password), their
// usernames, user data by key (public or not), follows and bug reports.
using System;
using System.Collections.Generic;
using System.Linq;

static partial class Server
{
	/// <summary>
	/// Keeps users in the store's "users" table under generated ids, and maps Google Play player
	/// ids to them in "googleplay", so the first sign-in of a player creates a user with a random
	/// password and later ones return the same record. Most servlets first pass Caller, which needs
	/// that userId and password. Usernames are kept unique case-insensitively through
	/// FindByUsername. Each user-data key is saved with a public flag: the owner reads every key,
	/// others read only public ones. Follows are a record of followed ids, read page by page with a
	/// division parsed from the public profile (0 on any failure). Bug reports are numbered by
	/// table count.
	/// </summary>
	static Dictionary<string, object> Users { get { return store.Table("users"); } }

	public static Dictionary<string, object> FindUser(string userId)
	{
		return userId != null && Users.TryGetValue(userId, out object u) ? (Dictionary<string, object>)u : null;
	}

	static Dictionary<string, object> FindByUsername(string username)
	{
		return Users.Values.Cast<Dictionary<string, object>>().FirstOrDefault(u => u.GetValueOrDefault("username") is string n && string.Equals(n, username, StringComparison.OrdinalIgnoreCase));
	}

	/// <summary>The fields the client reads of a user (getuser, boards, follows).</summary>
	public static Dictionary<string, object> UserFields(string userId, Dictionary<string, object> into = null)
	{
		into = into ?? new Dictionary<string, object>();
		var user = FindUser(userId);
		into["userId"] = userId;
		into["name"] = user?.GetValueOrDefault("name");
		into["username"] = user?.GetValueOrDefault("username");
		return into;
	}

	[Servlet("login/googleplay")]
	static object LoginGooglePlay(Request r)
	{
		string playerId = r.Get<string>("playerId");
		if (string.IsNullOrEmpty(playerId)) return Reply("WRONG_PARAMETERS", "errorMessage", "playerId missing");
		var players = store.Table("googleplay");
		if (!players.TryGetValue(playerId, out object userId))
		{
			userId = Guid.NewGuid().ToString("N");
			Users[(string)userId] = new Dictionary<string, object> { ["userId"] = userId, ["password"] = Guid.NewGuid().ToString("N"), ["name"] = r.Get<string>("name") };
			players[playerId] = userId;
		}
		var user = FindUser((string)userId);
		return Ok("userId", userId, "password", user["password"], "name", user["name"] ?? "", "username", user.GetValueOrDefault("username"));
	}

	[Servlet("login/attach/googleplay")]
	static object AttachGooglePlay(Request r)
	{
		var caller = Caller(r);
		if (caller == null) return NotSignedIn;
		var players = store.Table("googleplay");
		string playerId = r.Get<string>("playerId");
		if (players.TryGetValue(playerId, out object owner) && !Equals(owner, caller["userId"]))
			return Reply("BELONGS_TO_OTHER_USER", "errorMessage", "Player " + playerId + " belongs to another user");
		players[playerId] = caller["userId"];
		return Ok();
	}

	[Servlet("isusernameavailable")]
	static object IsUsernameAvailable(Request r)
	{
		string username = r.Get<string>("username");
		var owner = FindByUsername(username);
		bool available = owner == null || owner == Caller(r);
		string suggestion = username;
		for (int i = 2; !available && r.Get("suggestAlternatives", false) && FindByUsername(suggestion) != null; i++) suggestion = username + i;
		return Ok("username", suggestion, "available", available);
	}

	[Servlet("updateuser")]
	static object UpdateUser(Request r)
	{
		var caller = Caller(r);
		if (caller == null) return NotSignedIn;
		string username = r.Get<string>("username");
		var owner = FindByUsername(username);
		if (owner != null && owner != caller) return Reply("BELONGS_TO_OTHER_USER", "errorMessage", "Username " + username + " is taken");
		caller["username"] = username;
		return Ok();
	}

	[Servlet("getuser")]
	static object GetUser(Request r)
	{
		var user = FindUser(r.Get<string>("userId")) ?? FindByUsername(r.Get<string>("username"));
		return user == null ? Ok() : Ok("userId", user["userId"], "name", user.GetValueOrDefault("name"), "username", user.GetValueOrDefault("username"));
	}

	[Servlet("setuserdata")]
	static object SetUserData(Request r)
	{
		var caller = Caller(r);
		if (caller == null) return NotSignedIn;
		var record = store.Record("userdata", (string)caller["userId"]);
		var isPublic = r.Get<Dictionary<string, object>>("isPublic") ?? new Dictionary<string, object>();
		foreach (var pair in r.Get<Dictionary<string, object>>("data") ?? new Dictionary<string, object>())
			record[pair.Key] = new Dictionary<string, object> { ["value"] = pair.Value, ["public"] = isPublic.GetValueOrDefault(pair.Key) is bool b && b };
		return Ok();
	}

	/// <summary>The caller's own keys, or another user's public ones.</summary>
	[Servlet("getuserdata")]
	static object GetUserData(Request r)
	{
		var caller = Caller(r);
		if (caller == null) return NotSignedIn;
		string userId = r.Get<string>("userId") ?? (string)caller["userId"];
		bool own = userId == (string)caller["userId"];
		var record = store.Record("userdata", userId);
		var data = new Dictionary<string, object>();
		foreach (object key in r.Get<List<object>>("keys") ?? record.Keys.Cast<object>().ToList())
			if (record.TryGetValue((string)key, out object v) && v is Dictionary<string, object> entry && (own || (bool)entry["public"]))
				data[(string)key] = entry["value"];
		return Ok("data", data);
	}

	public static Dictionary<string, object> Follows(string userId) { return store.Record("follows", userId); }

	[Servlet("isfollowing")]
	static object IsFollowing(Request r)
	{
		var caller = Caller(r);
		if (caller == null) return NotSignedIn;
		var follows = Follows((string)caller["userId"]);
		return Ok("isFollowing", (r.Get<List<object>>("userIds") ?? new List<object>()).Cast<string>().Distinct().ToDictionary(id => id, id => (object)follows.ContainsKey(id)));
	}

	[Servlet("setfollowing")]
	static object SetFollowing(Request r)
	{
		var caller = Caller(r);
		if (caller == null) return NotSignedIn;
		var processed = new List<object>();
		foreach (string id in (r.Get<List<object>>("userIds") ?? new List<object>()).Cast<string>())
			if (FindUser(id) != null && id != (string)caller["userId"])
			{
				Follows((string)caller["userId"])[id] = true;
				processed.Add(new Dictionary<string, object> { ["userId"] = id });
			}
		return Ok("processedUsers", processed);
	}

	[Servlet("setunfollowed")]
	static object SetUnfollowed(Request r)
	{
		var caller = Caller(r);
		if (caller == null) return NotSignedIn;
		Follows((string)caller["userId"]).Remove(r.Get<string>("userId") ?? "");
		return Ok();
	}

	/// <summary>Followed users a page at a time; level is the division of their public profile.</summary>
	[Servlet("getfollowing")]
	static object GetFollowing(Request r)
	{
		var caller = Caller(r);
		if (caller == null) return NotSignedIn;
		var ids = Follows((string)caller["userId"]).Keys.ToList();
		int from = int.TryParse(r.Get<string>("cursor"), out int c) ? c : 0, size = (int)r.Get("pageSize", 20L);
		var page = ids.Skip(from).Take(size).Select(id => (object)UserFields(id, new Dictionary<string, object> { ["level"] = Division(id), ["experienceProgress"] = 0.0 })).ToList();
		return Ok("followedUsers", page, "nextPageCursor", from + size < ids.Count ? (from + size).ToString() : null);
	}

	static long Division(string userId)
	{
		if (store.Record("userdata", userId).GetValueOrDefault("public-profile") is Dictionary<string, object> entry)
			try { return Convert.ToInt64(((Dictionary<string, object>)((Dictionary<string, object>)Json.Read((string)entry["value"]))["version1"])["division"]); } catch (Exception) { }
		return 0;
	}

	[Servlet("sendbugreport")]
	static object SendBugReport(Request r)
	{
		var reports = store.Table("bugreports");
		reports[(reports.Count + 1).ToString()] = r.data;
		return Ok();
	}
}
