using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Xunit;

namespace Motocross.Tests
{
	using Assert = Xunit.Assert;

	/// <summary>A high-quality device fetches the HD asset pack from the server stand-in: a missing pack fails,
	/// Skip leaves the marker, the menu's button clears it and the install scene downloads and unpacks the pack.</summary>
	public class HdPackTests
	{
		/// <summary>The server's pack: the bundle (a zip with its version) zipped by the game's own ZipUtil.</summary>
		static void MakePack(string serverData)
		{
			var bundle = new MemoryStream();
			using (var zip = new ZipArchive(bundle, ZipArchiveMode.Create, true))
			using (var version = new StreamWriter(zip.CreateEntry("version.txt").Open()))
				version.Write(Game.assetBundleVersion);
			bundle.Position = 0;
			string dir = Path.Combine(serverData, "asset-bundle-" + Game.assetBundleVersion);
			Directory.CreateDirectory(dir);
			using (FileStream pack = File.Create(Path.Combine(dir, "android-Highres.assets.zip")))
				Assert.True(ZipUtil.Compress("Highres.assets", bundle, pack));
		}

		[Fact]
		public void TheHdButtonDownloadsAndUnpacksThePackAfterAFailureAndASkip()
		{
			using (var server = new ServerRun())
			{
				string data = GameRun.NewDataFolder();
				string options = "--screen 1920x1080 --server " + server.Url;
				string bundle = Path.Combine(data, "AssetBundles", "Highres.assets");

				string failed = GameRun.RunWith(data, options, Enumerable.Repeat(new[] { "frames 6", "tree" }, 60).SelectMany(c => c).Append("quit").ToArray());
				Assert.Contains("Download error: 404", failed);
				Assert.Contains("descLabel [UILabel] \"下载失败\"", failed);

				MakePack(server.DataDir);
				string skipped = GameRun.RunWith(data, options, Enumerable.Repeat(new[] { "frames 2", "click InstallAssets/skipButton" }, 40)
					.SelectMany(c => c).Append("wait 3").Append("quit").ToArray());
				Assert.True(File.Exists(Path.Combine(data, "assetDownload.skip")));
				Assert.False(File.Exists(bundle));

				string output = GameRun.RunWith(data, options, "wait 3", "click MainMenu/DownloadHD", "wait 6", "tree", "quit");
				Assert.False(File.Exists(Path.Combine(data, "assetDownload.skip")));
				Assert.Contains("Bundle loaded successfully", output.Substring(output.IndexOf("> click MainMenu/DownloadHD")));
				Assert.Equal(Game.assetBundleVersion, ((UnityEngine.TextAsset)UnityEngine.AssetBundle.CreateFromFile(bundle).Load("version", typeof(UnityEngine.TextAsset))).text);
				Assert.Contains("MainMenu [", GameRun.LastTree(output));
			}
		}
	}
}
