// Stand-in for the game server (TurboNet): an HttpListener on 127.0.0.1. Every call is a POST to
// <url>/<servlet> with a form field `json` (multipart with a binary `blob` for uploads); the reply is
// JSON with `result` (a ResponseStatus name) and `serverTime`. Servlets are static methods marked
// [Servlet("name")] in any file of this project; other paths are static files of the data folder.
// Usage: dotnet run --project stubs/server -- PORT DATADIR
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;

[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
sealed class ServletAttribute : Attribute
{
	public readonly string name;
	public ServletAttribute(string name) { this.name = name; }
}

/// <summary>One call: the envelope's fields, its data and the uploaded blob.</summary>
sealed class Request
{
	public Dictionary<string, object> envelope = new Dictionary<string, object>();
	public Dictionary<string, object> data = new Dictionary<string, object>();
	public byte[] blob;
	public string baseUrl;
	public string userId { get { return envelope.TryGetValue("userId", out object v) ? v as string : null; } }

	public T Get<T>(string key, T fallback = default(T))
	{
		if (!data.TryGetValue(key, out object v) || v == null) return fallback;
		if (v is T t) return t;
		return (T)Convert.ChangeType(v, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
	}
}

static partial class Server
{
	public static Store store;
	static readonly Dictionary<string, MethodInfo> servlets = new Dictionary<string, MethodInfo>();

	static int Main(string[] args)
	{
		int port = int.Parse(args[0]);
		string dataDir = Path.GetFullPath(args.Length > 1 ? args[1] : "server-data");
		store = new Store(dataDir);
		foreach (MethodInfo m in typeof(Server).Assembly.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)))
			foreach (ServletAttribute a in m.GetCustomAttributes<ServletAttribute>())
				servlets.Add(a.name, m);  // a servlet written twice stops the start
		var listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		Console.WriteLine("Server listening on http://127.0.0.1:" + port + "/ data " + dataDir);
		Console.Out.Flush();
		while (true)
		{
			HttpListenerContext context = listener.GetContext();
			lock (store)
			{
				try { Handle(context); }
				catch (Exception e)
				{
					Console.WriteLine(e);
					try { context.Response.StatusCode = 500; context.Response.Close(); } catch (Exception) { }
				}
			}
		}
	}

	static void Handle(HttpListenerContext context)
	{
		string path = context.Request.Url.AbsolutePath.Trim('/');
		var request = new Request { baseUrl = "http://" + context.Request.Url.Authority };
		if (context.Request.HttpMethod == "POST") Form.Read(context.Request, request);
		object reply;
		if (servlets.TryGetValue(path, out MethodInfo servlet))
		{
			Console.WriteLine(path + " " + Json.Write(request.data));
			reply = servlet.Invoke(null, new object[] { request });
			store.Save();
		}
		else
		{
			string file = Path.GetFullPath(Path.Combine(store.dir, path));
			if (!file.StartsWith(store.dir) || !File.Exists(file))
			{
				Console.WriteLine(path + ": 404");
				context.Response.StatusCode = 404;
				context.Response.Close();
				return;
			}
			Console.WriteLine(path);
			reply = File.ReadAllBytes(file);
		}
		if (reply == null)
		{
			context.Response.StatusCode = 404;
			context.Response.Close();
			return;
		}
		byte[] body = reply as byte[];
		if (body == null)
		{
			var answer = reply as Dictionary<string, object> ?? new Dictionary<string, object>();
			if (!answer.ContainsKey("result")) answer["result"] = "SUCCESS";
			answer["serverTime"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			body = Encoding.UTF8.GetBytes(Json.Write(answer));
			context.Response.ContentType = "application/json";
		}
		context.Response.ContentLength64 = body.Length;
		context.Response.OutputStream.Write(body, 0, body.Length);
		context.Response.Close();
	}

	/// <summary>A reply with the status name and its fields (pairs of name and value).</summary>
	public static Dictionary<string, object> Reply(string result, params object[] fields)
	{
		var reply = new Dictionary<string, object> { ["result"] = result };
		for (int i = 0; i < fields.Length; i += 2) reply[(string)fields[i]] = fields[i + 1];
		return reply;
	}

	public static Dictionary<string, object> Ok(params object[] fields) { return Reply("SUCCESS", fields); }

	/// <summary>The caller's user record when its userId and password match one the server issued, else null.</summary>
	public static Dictionary<string, object> Caller(Request r)
	{
		if (r.userId == null || !store.Table("users").TryGetValue(r.userId, out object u)) return null;
		var user = (Dictionary<string, object>)u;
		return Equals(user["password"], r.envelope.GetValueOrDefault("password")) ? user : null;
	}

	public static readonly Dictionary<string, object> NotSignedIn = Reply("INVALID_CREDENTIALS", "errorMessage", "Unknown user or wrong password");

	[Servlet("getservertime")]
	static object GetServerTime(Request r) { return Ok(); }
}
