// The start: does the Android host's part and no more. It points the engine stand-in at the data
// folder and the APK stand-in, builds the first scene, runs the player loop and reads commands
// (see README), one a line, from a file or standard input.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Host;

static class Program
{
	static int Main(string[] args)
	{
		string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".motocross");
		string server = null, script = null, scene = Scenes.installAssets, track = null;
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--data") data = args[++i];
			else if (args[i] == "--server") server = args[++i];
			else if (args[i] == "--scene") scene = args[++i];
			else if (args[i] == "--track") track = args[++i];
			else if (args[i] == "--screen")
			{
				string[] size = args[++i].Split('x');
				Screen.width = int.Parse(size[0]);
				Screen.height = int.Parse(size[1]);
			}
			else if (args[i] == "--player") PlayGameServices.localPlayer.playerId = PlayGameServices.localPlayer.name = args[++i];
			else script = args[i];
		}
		Application.dataPath = Path.Combine(AppContext.BaseDirectory, "game.apk");
		Application.persistentDataPath = Path.GetFullPath(data);
		Application.temporaryCachePath = Path.Combine(Application.persistentDataPath, "temp");
		Directory.CreateDirectory(Application.temporaryCachePath);
		SceneTable.Register();
		if (server != null && server.EndsWith("/")) server = server.Substring(0, server.Length - 1);
		if (server != null) DebugSettings.instance.turbonetUrl = server;
		if (server != null) TrackDownloader.urlBase = GameResources.highresBundleBaseUri = server;
		if (track != null) DebugSettings.instance.startTrack = track;
		PlayerLoop.LoadScene(scene);
		// The preview scene is opened on its own (no caller in the game): hand it the debug setting's track,
		// logging a failure as PreviewTrack's callback does.
		TrackPreview preview = UnityEngine.Object.FindObjectOfType<TrackPreview>();
		try { if (preview != null) preview.LoadTrack(preview.LoadTrackDescriptor(), DebugSettings.instance.gameMode); }
		catch (Exception e) { Debug.LogError(e); }
		using (TextReader input = script != null ? new StreamReader(script) : Console.In)
			Commands.Run(input);
		PlayerLoop.SendApplicationMessage("OnApplicationQuit");
		PlayerPrefs.Save();
		return 0;
	}
}
