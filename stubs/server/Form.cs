// Part of the game-server stand-in: reads the POST body, url-encoded or multipart, into the call's
// envelope (the `json` field) and blob (the binary `blob` part).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

static class Form
{
	public static void Read(HttpListenerRequest http, Request request)
	{
		byte[] body;
		using (var ms = new MemoryStream())
		{
			http.InputStream.CopyTo(ms);
			body = ms.ToArray();
		}
		var fields = new Dictionary<string, byte[]>();
		string type = http.ContentType ?? "";
		int b = type.IndexOf("boundary=");
		if (type.StartsWith("multipart/form-data") && b >= 0)
			ReadMultipart(body, "--" + type.Substring(b + 9).Trim('"'), fields);
		else
			foreach (string pair in Encoding.UTF8.GetString(body).Split('&'))
			{
				int eq = pair.IndexOf('=');
				if (eq > 0) fields[HttpUtility.UrlDecode(pair.Substring(0, eq))] = Encoding.UTF8.GetBytes(HttpUtility.UrlDecode(pair.Substring(eq + 1)));
			}
		if (fields.TryGetValue("json", out byte[] json))
		{
			request.envelope = Json.Read(Encoding.UTF8.GetString(json)) as Dictionary<string, object> ?? new Dictionary<string, object>();
			request.data = request.envelope.TryGetValue("data", out object d) && d is Dictionary<string, object> dd ? dd : new Dictionary<string, object>();
		}
		fields.TryGetValue("blob", out request.blob);
	}

	static void ReadMultipart(byte[] body, string boundary, Dictionary<string, byte[]> fields)
	{
		byte[] mark = Encoding.ASCII.GetBytes(boundary);
		int pos = IndexOf(body, mark, 0);
		while (pos >= 0)
		{
			int start = pos + mark.Length;
			if (start + 2 > body.Length || body[start] == '-') break;
			int headersEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
			int next = IndexOf(body, mark, headersEnd);
			if (headersEnd < 0 || next < 0) break;
			string headers = Encoding.UTF8.GetString(body, start, headersEnd - start);
			int n = headers.IndexOf("name=");
			if (n >= 0)
			{
				string name = headers.Substring(n + 5).Split(';', '\r', '\n')[0].Trim().Trim('"');
				int from = headersEnd + 4, to = next - 2;  // the part ends with CRLF before the boundary
				var value = new byte[Math.Max(0, to - from)];
				Array.Copy(body, from, value, 0, value.Length);
				fields[name] = value;
			}
			pos = next;
		}
	}

	static int IndexOf(byte[] data, byte[] what, int from)
	{
		if (from < 0) return -1;
		for (int i = from; i <= data.Length - what.Length; i++)
		{
			int j = 0;
			while (j < what.Length && data[i + j] == what[j]) j++;
			if (j == what.Length) return i;
		}
		return -1;
	}
}
