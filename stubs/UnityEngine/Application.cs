// Stand-in for the Unity engine's Application, Time, Debug, Screen, SystemInfo and QualitySettings:
// paths and settings come from the host, frame time is fixed by the host so runs repeat.
using System;
using System.Diagnostics;
using System.IO;
using UnityEngine.Host;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, WindowsEditor = 7, IPhonePlayer = 8, Android = 11 }
	public enum SystemLanguage { English = 10, Portuguese = 28, Spanish = 34 }
	public enum ScreenOrientation { Unknown = 0, LandscapeLeft = 3, AutoRotation = 5 }

	public static class Application
	{
		public static string dataPath { get; internal set; } = string.Empty;
		public static string persistentDataPath { get; internal set; } = string.Empty;
		public static string temporaryCachePath { get; internal set; } = string.Empty;
		public static string streamingAssetsPath { get { return "jar:file://" + dataPath + "!/assets"; } }
		/// <summary>
		/// Always Android, whatever the host runs on; Unity reports the platform actually running.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
		public static int targetFrameRate { get; set; } = -1;
		public static string loadedLevelName { get { return PlayerLoop.loadedLevelName; } }
		public static bool isLoadingLevel { get { return PlayerLoop.isLoadingLevel; } }
		internal static bool quitRequested;

		public static void LoadLevel(string name) { PlayerLoop.RequestScene(name); }
		public static AsyncOperation LoadLevelAsync(string name) { return PlayerLoop.RequestScene(name); }
		/// <summary>
		/// Only sets a flag; Unity closes the player here.
		/// </summary>
		public static void Quit() { quitRequested = true; }
		/// <summary>
		/// Only logs the address; Unity opens it in the system browser.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
	}

	public static class Time
	{
		static readonly Stopwatch clock = Stopwatch.StartNew();
		static float scaledDelta, unscaledTime;
		internal static bool inFixedStep;
		internal static float levelLoaded;
		/// <summary>The host's fixed frame time, in seconds.</summary>
		internal static float frameTime = 1f / 60f;

		public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : scaledDelta; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float time { get; private set; }
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; private set; }
		public static float timeSinceLevelLoad { get { return time - levelLoaded; } }
		/// <summary>Real time, but never behind the frames run (unscaled), so a host's wait also passes in real time.</summary>
		public static float realtimeSinceStartup { get { return System.Math.Max((float)clock.Elapsed.TotalSeconds, unscaledTime); } }

		/// <summary>
		/// Each frame adds the host's fixed frameTime, not measured time as in Unity: 1/60 s at
		/// timeScale 0.5 gives deltaTime 1/120 s.
		/// </summary>
		internal static void BeginFrame()
		{
			frameCount++;
			unscaledTime += frameTime;
			scaledDelta = frameTime * timeScale;
			time += scaledDelta;
		}
	}

	public static class Debug
	{
		/// <summary>
		/// Always true; in Unity only development builds and the editor give true.
		/// </summary>
		public static bool isDebugBuild { get { return true; } }

		public static void Log(object message) { Write("", message); }
		public static void LogWarning(object message) { Write("Warning: ", message); }
		public static void LogError(object message) { Write("Error: ", message); }
		public static void LogException(Exception exception) { Write("Exception: ", exception); }
		public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color), float duration = 0f) { }
		public static void DebugBreak() { }
		public static void Break() { }

		static void Write(string level, object message)
		{
			Console.Out.WriteLine(level + (message == null ? "Null" : message.ToString()));
		}
	}

	public static class Screen
	{
		public static int width { get; internal set; } = 1280;
		public static int height { get; internal set; } = 720;
		public static float dpi { get { return 320f; } }
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
		public static bool autorotateToLandscapeLeft { get; set; }
		public static bool autorotateToLandscapeRight { get; set; }
		public static bool autorotateToPortrait { get; set; }
		public static bool autorotateToPortraitUpsideDown { get; set; }
		public static int sleepTimeout { get; set; }
	}

	/// <summary>
	/// All values are fixed except processorCount, which is the host's; Unity reads them from the
	/// device.
	/// </summary>
	public static class SystemInfo
	{
		public static string deviceModel { get { return "Stand-in Device"; } }
		public static string deviceUniqueIdentifier { get { return "standin-device-0001"; } }
		public static string operatingSystem { get { return "Android OS (stand-in)"; } }
		public static int graphicsShaderLevel { get { return 30; } }
		public static int maxTextureSize { get { return 4096; } }
		public static int graphicsDeviceID { get { return 0; } }
		public static string graphicsDeviceName { get { return "stand-in"; } }
		public static string graphicsDeviceVendor { get { return "stand-in"; } }
		public static int graphicsDeviceVendorID { get { return 0; } }
		public static string graphicsDeviceVersion { get { return "stand-in"; } }
		public static int graphicsMemorySize { get { return 512; } }
		public static int graphicsPixelFillrate { get { return -1; } }
		public static int npotSupport { get { return 2; } }
		public static int processorCount { get { return Environment.ProcessorCount; } }
		public static string processorType { get { return "stand-in"; } }
		public static int supportedRenderTargetCount { get { return 1; } }
		public static bool supportsAccelerometer { get { return true; } }
		public static bool supportsComputeShaders { get { return false; } }
		public static bool supportsGyroscope { get { return false; } }
		public static bool supportsImageEffects { get { return false; } }
		public static bool supportsInstancing { get { return false; } }
		public static bool supportsLocationService { get { return false; } }
		public static bool supportsRenderTextures { get { return true; } }
		public static bool supportsRenderToCubemap { get { return false; } }
		public static bool supportsShadows { get { return false; } }
		public static bool supportsSparseTextures { get { return false; } }
		public static int supportsStencil { get { return 1; } }
		public static bool supportsVertexPrograms { get { return true; } }
		public static bool supportsVibration { get { return true; } }
		public static int systemMemorySize { get { return 2048; } }
	}

	public static class QualitySettings
	{
		static int level = 1;
		/// <summary>
		/// Three fixed levels with Medium chosen at start; Unity lists the project's quality
		/// levels.
		/// </summary>
		public static string[] names { get { return new[] { "Low", "Medium", "High" }; } }
		public static int GetQualityLevel() { return level; }
		public static void SetQualityLevel(int index, bool applyExpensiveChanges) { level = index; }
	}
}
