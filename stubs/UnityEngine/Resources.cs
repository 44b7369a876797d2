// Stand-in for the Unity engine's Resources: prefab views from content/Resources/<path>.json and
// text assets from content/Resources/<path>.* (a .wav there: a blank AudioClip), both read from the
// APK stand-in (entries under assets/bin/Data/Resources/); art is never shipped, a blank placeholder
// named after the path.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;
using UnityEngine.Host;

namespace UnityEngine
{
	public static class Resources
	{
		const string Root = "assets/bin/Data/Resources/";
		static readonly Dictionary<string, GameObject> views = new Dictionary<string, GameObject>();
		static readonly Dictionary<string, Object> placeholders = new Dictionary<string, Object>();

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		public static Object Load(string path, Type type)
		{
			GameObject view = typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject) || type == typeof(Object) ? LoadView(path) : null;
			if (view != null) return typeof(Component).IsAssignableFrom(type) ? view.GetComponent(type) : view;
			if (type == typeof(TextAsset) || type == typeof(Object))
			{
				ZipArchiveEntry entry = Apk.Find(Root + path + ".");
				if (entry != null && type == typeof(Object) && entry.FullName.EndsWith(".wav")) return Placeholder(typeof(AudioClip), path);
				if (entry != null) return new TextAsset(Apk.Read(entry)) { name = Path.GetFileName(path) };
			}
			// An engine asset type never comes back null here. A missing asset gives a blank
			// placeholder, while Unity's Resources.Load returns null when nothing is found at the
			// path.
			bool art = Serializer.IsEngineType(type) && type != typeof(GameObject) && type != typeof(TextAsset) && type != typeof(Object);
			return art ? Placeholder(type, path) : null;
		}

		/// <summary>A blank asset of the type, the same one for the same name.</summary>
		internal static Object Placeholder(Type type, string name)
		{
			string key = type.FullName + ":" + name;
			if (placeholders.TryGetValue(key, out Object found) && found) return found;
			Object obj;
			if (typeof(Component).IsAssignableFrom(type))
			{
				bool wasPrefab = PlayerLoop.buildingPrefab;
				PlayerLoop.buildingPrefab = true;
				obj = new GameObject(Path.GetFileName(name)).AddComponent(type);
				PlayerLoop.buildingPrefab = wasPrefab;
			}
			else
			{
				obj = (Object)Activator.CreateInstance(type, true);
				obj.name = Path.GetFileName(name);
			}
			return placeholders[key] = obj;
		}

		static GameObject LoadView(string path)
		{
			if (views.TryGetValue(path, out GameObject view) && view) return view;
			ZipArchiveEntry entry = Apk.Find(Root + path + ".json");
			if (entry == null || !entry.FullName.EndsWith(".json")) return null;
			using (JsonDocument doc = JsonDocument.Parse(Apk.Read(entry)))
				return views[path] = Serializer.BuildPrefab(ViewSpec(doc.RootElement, Path.GetFileName(path)));
		}

		static ObjectSpec ViewSpec(JsonElement e, string defaultName)
		{
			var spec = new ObjectSpec { name = defaultName };
			foreach (JsonProperty p in e.EnumerateObject())
			{
				switch (p.Name)
				{
					case "name": spec.name = p.Value.GetString(); break;
					case "view": spec.view = p.Value.GetString(); break;
					case "tag": spec.tag = p.Value.GetString(); break;
					case "layer": spec.layer = p.Value.GetInt32(); break;
					case "active": spec.active = p.Value.GetBoolean(); break;
					case "children": spec.children = p.Value.EnumerateArray().Select(c => ViewSpec(c, null)).ToList(); break;
					case "components":
						foreach (JsonElement c in p.Value.EnumerateArray())
						{
							var component = new ComponentSpec(Serializer.FindType(c.GetProperty("type").GetString()));
							if (c.TryGetProperty("fields", out JsonElement fields))
								foreach (JsonProperty f in fields.EnumerateObject()) component.fields[f.Name] = Plain(f.Value);
							spec.components.Add(component);
						}
						break;
					default: throw new ArgumentException("Unknown view key " + p.Name);
				}
			}
			return spec;
		}

		static object Plain(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object: return e.EnumerateObject().ToDictionary(p => p.Name, p => Plain(p.Value));
				case JsonValueKind.Array: return e.EnumerateArray().Select(Plain).ToList();
				case JsonValueKind.String: return e.GetString();
				case JsonValueKind.Number: return e.TryGetInt64(out long l) ? (object)l : e.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				default: return null;
			}
		}

		/// <summary>
		/// Only placeholders and the root objects of loaded views are searched. Unity's version
		/// also returns scene objects and every other loaded asset, including child objects and
		/// components.
		/// </summary>
		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			return placeholders.Values.Concat(views.Values).Where(o => o && type.IsInstanceOfType(o)).ToArray();
		}

		/// <summary>
		/// Nothing is unloaded; a finished operation is returned at once, whereas Unity unloads
		/// unused assets in the background.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }
	}

	/// <summary>The APK stand-in: the zip at Application.dataPath.</summary>
	static class Apk
	{
		static ZipArchive archive;
		static string openPath;

		static ZipArchive zip
		{
			get
			{
				if (archive == null || openPath != Application.dataPath)
				{
					archive?.Dispose();
					archive = ZipFile.OpenRead(Application.dataPath);
					openPath = Application.dataPath;
				}
				return archive;
			}
		}

		/// <summary>The entry with that name, or the first whose name starts with it (a name ending in '.').</summary>
		internal static ZipArchiveEntry Find(string name)
		{
			ZipArchiveEntry entry = zip.GetEntry(name);
			if (entry != null || !name.EndsWith(".")) return entry;
			return zip.Entries.FirstOrDefault(e => e.FullName.StartsWith(name) && e.FullName.IndexOf('/', name.Length) < 0);
		}

		internal static byte[] Read(ZipArchiveEntry entry)
		{
			using (Stream s = entry.Open())
			using (var ms = new MemoryStream())
			{
				s.CopyTo(ms);
				return ms.ToArray();
			}
		}
	}
}
