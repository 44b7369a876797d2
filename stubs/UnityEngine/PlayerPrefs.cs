// Stand-in for the Unity engine's PlayerPrefs: kept in a JSON file in persistentDataPath, written
// by Save() and when the application quits.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, JsonElement> values;

		static string path { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		static Dictionary<string, JsonElement> prefs
		{
			get
			{
				if (values == null)
				{
					try
					{
						// Values are read from that JSON file once, on first use, and kept in
						// memory from then on; Unity keeps them in platform storage instead, such
						// as the registry, a plist or shared preferences.
						values = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path));
					}
					catch (Exception e) when (e is IOException || e is JsonException)
					{
						// A missing or unreadable file starts empty, as on the device.
						values = new Dictionary<string, JsonElement>();
					}
				}
				return values;
			}
		}

		static void Set(string key, object value) { prefs[key] = JsonSerializer.SerializeToElement(value); }

		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, (double)value); }
		public static void SetString(string key, string value) { Set(key, value); }

		public static int GetInt(string key, int defaultValue = 0)
		{
			return prefs.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number && e.TryGetInt32(out int v) ? v : defaultValue;
		}

		public static float GetFloat(string key, float defaultValue = 0f)
		{
			return prefs.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number ? (float)e.GetDouble() : defaultValue;
		}

		public static string GetString(string key, string defaultValue = "")
		{
			return prefs.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;
		}

		public static bool HasKey(string key) { return prefs.ContainsKey(key); }

		public static void Save()
		{
			if (values == null) return;
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(path, JsonSerializer.Serialize(values));
		}
	}
}
