using System.IO;
using Xunit;

namespace Motocross.Tests
{
	using Assert = Xunit.Assert;

	public class InstallTests
	{
		[Fact]
		public void FirstStartUnpacksTheApkAssetsWithTheirCrcCache()
		{
			string data = GameRun.NewDataFolder();
			string output = GameRun.Run(data, "frames 30", "quit");
			Assert.True(File.Exists(Path.Combine(data, "temp", "version.bin")), output);
			Assert.True(File.Exists(Path.Combine(data, "temp", "files.crc")), output);
		}
	}
}
