/*
 * Runs the built game on a fresh folder and compares one unpacked asset with its entry in the APK.
 * It also checks the recorded version and the CRC cache. A second test deletes that asset after a
 * first start and shows that the next start does not copy it again.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace Motocross.Tests
{
	using Assert = Xunit.Assert;

	/// <summary>The first scene unpacks the APK's assets; the next start finds the version and skips.</summary>
	public class InstallTests
	{
		/// <summary>
		/// An entry inside the APK, used as the sample file in both tests.
		/// </summary>
		const string Entry = "assets/achievements.ezip";

		[Fact]
		public void FirstStartUnpacksTheAssetsWithTheirCrcCacheAndBoots()
		{
			string data = GameRun.NewDataFolder();
			string output = GameRun.Run(data, "wait 3", "tree", "quit");

			ZipArchiveEntry packed = ZipFile.OpenRead(GameRun.Apk).GetEntry(Entry);
			byte[] expected;
			using (var s = packed.Open())
			using (var ms = new MemoryStream()) { s.CopyTo(ms); expected = ms.ToArray(); }
			Assert.Equal(expected, File.ReadAllBytes(Path.Combine(data, Entry)));
			Assert.Equal(File.ReadAllText(Path.Combine(data, "temp", "version.bin")), Game.version);
			var crcs = new MutableDictionary(Path.Combine(data, "temp", "files.crc"));
			Assert.False(crcs.HasKey(Entry), "a file that was not there before is written, not checked");
			Assert.Contains("Loading Scene " + Scenes.menuScene, output);
			Assert.Contains("Startup [Startup]", output);
			Assert.DoesNotContain("Bailout", output);
		}

		[Fact]
		public void SecondStartFindsTheVersionAndSkipsTheCopy()
		{
			string data = GameRun.NewDataFolder();
			GameRun.Run(data, "wait 3", "quit");
			// Deleting the file makes any second copy visible: if the next start unpacked again,
			// the file would be back.
			File.Delete(Path.Combine(data, Entry));

			string output = GameRun.Run(data, "wait 3", "quit");

			Assert.DoesNotContain("Processing...", output);
			Assert.False(File.Exists(Path.Combine(data, Entry)));
			Assert.Contains("Loading Scene " + Scenes.menuScene, output);
		}
	}
}
