// The build's pack step: makes the archives the game reads packed (its .ezip and .zip files) from
// the plain files kept in content/, with the game's own ZipUtil. A folder named like an archive
// (content/achievements.ezip/) becomes that archive in the APK's assets, each file in it an entry.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

static class Pack
{
	static int Main(string[] args)
	{
		string content = Path.GetFullPath(args[0]), assets = Path.GetFullPath(args[1]);
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "pack-" + Guid.NewGuid().ToString("N"));
		var archives = Directory.GetDirectories(content, "*", SearchOption.AllDirectories)
			.Where(d => d.EndsWith(".ezip") || d.EndsWith(".zip"));
		foreach (string archive in archives)
		{
			string target = Path.Combine(assets, Path.GetRelativePath(content, archive));
			Directory.CreateDirectory(Path.GetDirectoryName(target));
			File.Delete(target);
			foreach (string entry in Directory.GetFiles(archive).OrderBy(f => f, StringComparer.Ordinal))
				using (FileStream input = File.OpenRead(entry))
					if (!ZipUtil.AppendZip(Path.GetFileName(entry), input, target)) return 1;
		}
		Directory.Delete(Application.persistentDataPath, true);
		return 0;
	}
}
