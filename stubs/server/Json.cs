// Part of the game-server stand-in: JSON to Dictionary<string,object>, List<object>, long (no '.'),
// double, bool, string and back, as the client's MiniJSON reads it (doubles written with a '.').
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

/// <summary>
/// Parses JSON into Dictionary&lt;string,object&gt;, List&lt;object&gt;, string, bool, long and
/// double values and writes them back; integral numbers that fit a long read as long, and written
/// doubles always carry a '.' or 'E'.
/// </summary>
static class Json
{
	public static object Read(string text)
	{
		using (JsonDocument doc = JsonDocument.Parse(text)) return Convert(doc.RootElement);
	}

	static object Convert(JsonElement e)
	{
		switch (e.ValueKind)
		{
			case JsonValueKind.Object:
				var d = new Dictionary<string, object>();
				foreach (JsonProperty p in e.EnumerateObject()) d[p.Name] = Convert(p.Value);
				return d;
			case JsonValueKind.Array:
				var l = new List<object>();
				foreach (JsonElement x in e.EnumerateArray()) l.Add(Convert(x));
				return l;
			case JsonValueKind.String: return e.GetString();
			case JsonValueKind.Number:
				string raw = e.GetRawText();
				if (raw.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && e.TryGetInt64(out long n)) return n;
				return e.GetDouble();
			case JsonValueKind.True: return true;
			case JsonValueKind.False: return false;
			default: return null;
		}
	}

	public static string Write(object value)
	{
		var ms = new MemoryStream();
		using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping })) Write(w, value);
		return Encoding.UTF8.GetString(ms.ToArray());
	}

	static void Write(Utf8JsonWriter w, object v)
	{
		switch (v)
		{
			case null: w.WriteNullValue(); break;
			case string s: w.WriteStringValue(s); break;
			case bool b: w.WriteBooleanValue(b); break;
			case double or float:
				string t = System.Convert.ToDouble(v).ToString("R", CultureInfo.InvariantCulture);
				w.WriteRawValue(t.IndexOfAny(new[] { '.', 'E' }) < 0 ? t + ".0" : t);
				break;
			case IDictionary d:
				w.WriteStartObject();
				foreach (DictionaryEntry kv in d) { w.WritePropertyName((string)kv.Key); Write(w, kv.Value); }
				w.WriteEndObject();
				break;
			case IEnumerable list:
				w.WriteStartArray();
				foreach (object x in list) Write(w, x);
				w.WriteEndArray();
				break;
			default: w.WriteNumberValue(System.Convert.ToInt64(v)); break;
		}
	}
}
