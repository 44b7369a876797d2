// Stand-in for the Unity engine's WWW and WWWForm: http requests to this machine (loopback) with
// HttpClient, file:// and jar:file://APK!/entry reads. A request completes when it is made, so
// runs repeat; any other address answers with an error, as an unreachable host would.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;

namespace UnityEngine
{
	public class WWW
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };

		public string url { get; private set; }
		public byte[] bytes { get; private set; } = new byte[0];
		public string error { get; private set; }
		public bool isDone { get; private set; }
		public float progress { get { return isDone ? 1f : 0f; } }
		public Dictionary<string, string> responseHeaders { get; private set; } = new Dictionary<string, string>();
		public string text { get { return Encoding.UTF8.GetString(bytes); } }

		public Texture2D texture
		{
			get
			{
				var t = new Texture2D(2, 2);
				t.LoadImage(bytes);
				return t;
			}
		}

		/// <summary>Sound is not decoded: a blank clip named after the address.</summary>
		public AudioClip GetAudioClip(bool threeD) { return (AudioClip)Resources.Placeholder(typeof(AudioClip), url); }

		public WWW(string url) : this(url, (WWWForm)null) { }

		public WWW(string url, WWWForm form)
		{
			this.url = url;
			try
			{
				Fetch(form);
			}
			catch (Exception e)
			{
				error = e.Message;
			}
			isDone = true;
		}

		void Fetch(WWWForm form)
		{
			if (url.StartsWith("jar:file://"))
			{
				string[] parts = url.Substring("jar:file://".Length).Split(new[] { "!/" }, 2, StringSplitOptions.None);
				using (ZipArchive zip = ZipFile.OpenRead(parts[0]))
				{
					ZipArchiveEntry entry = zip.GetEntry(parts[1]);
					if (entry == null) throw new FileNotFoundException("No entry " + parts[1]);
					using (Stream s = entry.Open())
					using (var ms = new MemoryStream())
					{
						s.CopyTo(ms);
						bytes = ms.ToArray();
					}
				}
				return;
			}
			if (url.StartsWith("file://"))
			{
				// As on the device, any number of slashes after file:// name the same absolute path.
				bytes = File.ReadAllBytes("/" + Uri.UnescapeDataString(url.Substring("file://".Length)).TrimStart('/'));
				return;
			}
			var uri = new Uri(url);
			if (uri.Scheme != "http" || !uri.IsLoopback) throw new WebException("Couldn't resolve host " + uri.Host);
			HttpResponseMessage response = form == null ? client.GetAsync(uri).Result : client.PostAsync(uri, form.Content()).Result;
			bytes = response.Content.ReadAsByteArrayAsync().Result;
			responseHeaders["STATUS"] = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
			foreach (var h in response.Headers.Concat(response.Content.Headers)) responseHeaders[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
			if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
		}
	}

	public class WWWForm
	{
		readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		readonly List<KeyValuePair<string, byte[]>> files = new List<KeyValuePair<string, byte[]>>();

		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
		public void AddBinaryData(string fieldName, byte[] contents) { files.Add(new KeyValuePair<string, byte[]>(fieldName, contents)); }

		/// <summary>url-encoded fields, or multipart when binary data is added.</summary>
		internal HttpContent Content()
		{
			if (files.Count == 0) return new FormUrlEncodedContent(fields);
			var multipart = new MultipartFormDataContent();
			foreach (var f in fields) multipart.Add(new StringContent(f.Value), f.Key);
			foreach (var f in files) multipart.Add(new ByteArrayContent(f.Value), f.Key, f.Key + ".dat");
			return multipart;
		}
	}
}
