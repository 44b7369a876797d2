using System.IO;
using Xunit;

namespace Motocross.Tests
{
	using Assert = Xunit.Assert;

	/// <summary>The track preview: signs placed by taps where drag and pinch moved the camera, saved by Back, shown in a race
	/// (whose mountain background carries the SVG piece and the camera flashes).</summary>
	public class PreviewTests
	{
		[Fact]
		public void SignsPlacedInThePreviewAreSavedAndShownInARace()
		{
			string data = GameRun.NewDataFolder();
			GameRun.Run(data, "wait 3", "quit");
			string unknown = GameRun.RunWith(data, "--scene TrackPreview --track nosuch", "frames 2", "tree", "quit");
			Assert.Contains("No track found", unknown);
			Assert.Contains("TrackPreview [TrackPreview]", GameRun.LastTree(unknown));  // logged, and the program goes on
			string random = GameRun.RunWith(data, "--scene TrackPreview --track random", "frames 2", "tree", "quit");
			Assert.DoesNotContain("NullReferenceException", random);
			Assert.Contains("TrackMesh(Clone) [", GameRun.LastTree(random));
			string saved = Path.Combine(data, "Annotations", "novice01-1.json");
			Directory.CreateDirectory(Path.GetDirectoryName(saved));
			File.WriteAllText(saved, "{\"annotations\":[]}");  // all signs removed earlier

			GameRun.RunWith(data, "--scene TrackPreview --track novice01", "frames 2", "tap 640 360", "drag 640 360 400 360", "click Add",
				"tap 640 360", "tap 1100 360", "pinch 640 360 -30", "frames 30", "tap 1100 360",
				"click Annotations/Sprite", "tap 1100 360", "tap 1100 360", "click Back", "wait 4", "quit");

			var signs = (MutableDictionary.Array)new MutableDictionary(saved)["annotations"];
			Assert.Equal(4, signs.Count);
			float X(int i) { return (float)((MutableDictionary)signs[i])["x"]; }
			Assert.Equal("Green", (string)((MutableDictionary)signs[0])["signType"]);
			Assert.Equal("Blue", (string)((MutableDictionary)signs[1])["signType"]);
			Assert.True(X(1) > X(0) + 10, "the drag moved the camera along the track");
			Assert.True(X(3) < X(2) - 10, "the pinch zoomed in: the same screen point lies nearer the centre");

			string tree = GameRun.LastTree(GameRun.Run(data, GameRun.ToTrack("Button0", "tree", "quit")));
			Assert.Contains("sprite=green", tree);
			Assert.Equal(3, tree.Split("sprite=blue").Length - 1);
			Assert.Contains("Camera Flash Effect [CameraFlashEffect]", tree);
		}
	}
}
