// Part of the game-server stand-in: what it has been sent, kept in memory and in its data folder
// (store.json: named tables of JSON values; blobs/ for uploaded blobs), loaded again at start.
using System.Collections.Generic;
using System.IO;

sealed class Store
{
	public readonly string dir;
	readonly Dictionary<string, object> tables;

	public Store(string dir)
	{
		this.dir = dir.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
		Directory.CreateDirectory(Path.Combine(dir, "blobs"));
		string file = Path.Combine(dir, "store.json");
		tables = File.Exists(file) ? (Dictionary<string, object>)Json.Read(File.ReadAllText(file)) : new Dictionary<string, object>();
	}

	/// <summary>The table NAME (key -> JSON value), made empty on first use.</summary>
	public Dictionary<string, object> Table(string name)
	{
		if (!tables.TryGetValue(name, out object t)) tables[name] = t = new Dictionary<string, object>();
		return (Dictionary<string, object>)t;
	}

	/// <summary>The record KEY of table NAME as a dictionary, made empty on first use.</summary>
	public Dictionary<string, object> Record(string name, string key)
	{
		var table = Table(name);
		if (!table.TryGetValue(key, out object r)) table[key] = r = new Dictionary<string, object>();
		return (Dictionary<string, object>)r;
	}

	public void Save()
	{
		string file = Path.Combine(dir, "store.json");
		File.WriteAllText(file + ".tmp", Json.Write(tables));
		File.Move(file + ".tmp", file, true);
	}

	public string BlobPath(string id) { return Path.Combine(dir, "blobs", id); }
}
