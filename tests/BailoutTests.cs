using System.IO;
using UnityEngine;
using UnityEngine.Host;
using NGUI;
using Xunit;

namespace Motocross.Tests
{
	using Assert = Xunit.Assert;

	/// <summary>Runs the engine in this process, so it shares nothing with other tests of its collection.</summary>
	[Collection("engine")]
	public class BailoutTests
	{
		[Fact]
		public void AnExceptionInStartupLoadsTheBailoutSceneShowingIt()
		{
			string data = GameRun.NewDataFolder();
			Directory.CreateDirectory(Path.Combine(data, "temp"));
			// A file where the game server's event cache folder goes: TurboNet.Initialize throws.
			File.WriteAllText(Path.Combine(data, "temp", "Events"), "");
			Application.dataPath = GameRun.Apk;
			Application.persistentDataPath = data;
			Application.temporaryCachePath = Path.Combine(data, "temp");
			SceneTable.Register();

			PlayerLoop.LoadScene(Scenes.menuScene);
			for (int i = 0; i < 5; i++) PlayerLoop.Frame();

			Assert.False(Startup.initialized);
			Assert.Equal(Scenes.bailoutScene, Application.loadedLevelName);
			Assert.Contains("System.IO.IOException", GameObject.Find("Bailout").GetComponent<UILabel>().text);
		}
	}
}
