using System.Collections.Generic;
using System;

using UnityEngine;

public static class Platform
{
	public class Device
	{
		public string model = null;
		public int wantedQuality = -1;
		public int frameRate = 60;
		public int maxParticlesSelf = int.MaxValue;
		public int maxParticlesOthers = int.MaxValue;
		public bool shouldUpdateDustColor = true;
		public float doodadSpacingMultiplier = 1f;

		public Device() {
		}

		public Device(string model, int wantedQuality, int frameRate, int maxParticlesSelf = int.MaxValue, int maxParticlesOthers = int.MaxValue, bool shouldUpdateDustColor = true, float doodadSpacingMultiplier = 1f) {

			this.model = model;
			this.wantedQuality = wantedQuality;
			this.frameRate = frameRate;
			this.maxParticlesSelf = maxParticlesSelf;
			this.maxParticlesOthers = maxParticlesOthers;
			this.shouldUpdateDustColor = shouldUpdateDustColor;
			this.doodadSpacingMultiplier = doodadSpacingMultiplier;
		}
	};
	
	
	public const int Unity_UnknownQuality = -1;
	public const int Unity_LowQuality = 0;
	public const int Unity_MediumQuality = 1;
	public const int Unity_HighQuality = 2;
	public enum Scales {
		Low=0,
		Medium=1,
		High=2,
	}
	public static string platform = "android";
	
	public static Device device { get; private set; }
	public static int quality { get; private set; }
	public static float dpi { get { return Screen.dpi; } }


	private static bool initialized = false;
	public static readonly string[] scaleSuffixes = { "low", "medium", "high" };
	public static readonly string[] scales = { "0.25", "0.5", "0.75" };
	public static readonly double[] scaleValues = { 0.25, 0.5, 0.75 };

	public static readonly int maxMenuHeight = 768;
	public static readonly int minMenuHeight = 650;

	public static void Reset()
	{
		if (device == null) {
			device = FindDevice(GetAndroidDevices());
		}

		if (device == null) device = new Device();

		int maxTextureSize = SystemInfo.maxTextureSize;
		if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor) {
			if (device.wantedQuality == Unity_UnknownQuality) {
				device.wantedQuality = QualitySettings.GetQualityLevel();
			}
			quality = device.wantedQuality;
			if (DebugSettings.instance.debugAssetBundleLoading) {
				if (GameResources.hasHighresPack) {
					quality = Unity_HighQuality;
				} else {
					quality = Unity_LowQuality;
				}
			}
		} else {
			if (device.wantedQuality == Unity_UnknownQuality) {
				if (Screen.height < 400) device.wantedQuality = Unity_LowQuality;
				else if (Screen.height < 1000) device.wantedQuality = Unity_MediumQuality;
				else device.wantedQuality = Unity_HighQuality;

				if (maxTextureSize <= 1024) {
					device.wantedQuality = Mathf.Min(device.wantedQuality, Unity_LowQuality);
				} else if (maxTextureSize <= 2048) {
					device.wantedQuality = Mathf.Min(device.wantedQuality, Unity_MediumQuality);
				} else {
					device.wantedQuality = Mathf.Min(device.wantedQuality, Unity_HighQuality);
				}
			}
			quality = device.wantedQuality;
			// Check if we are low due to the lack of hires assetbundle. Then we need to set quality to medium.
			if (quality == Unity_HighQuality && !GameResources.hasHighresPack) {
				quality = Unity_MediumQuality;
			}
		}

		QualitySettings.SetQualityLevel(quality,false);
		Application.targetFrameRate = device.frameRate;

		if (initialized) {
			var eventManager = MonoSingleton<TurboNet>.instance.eventManager;
			eventManager.DiscardAllTextures();
			eventManager.DownloadMissingFiles(eventManager.cachedCurrentEvent.Get(), false);
		}
	}

	public static void Awake() {
		if (initialized) {
			return;
		}
#if TURBO_RELEASE
		UnityEngine.Debug.Log("Compiler configuration: TURBO_RELEASE");
#endif
#if STEAM_RELEASE
		UnityEngine.Debug.Log("Compiler configuration: STEAM_RELEASE");
#endif
		UnityEngine.Debug.Log("Model: " + UnityEngine.SystemInfo.deviceModel + ", OS: " + UnityEngine.SystemInfo.operatingSystem + ", ShaderLevel: " + UnityEngine.SystemInfo.graphicsShaderLevel);
		Reset();
		UnityEngine.Debug.Log("Quality: " + UnityEngine.QualitySettings.names[UnityEngine.QualitySettings.GetQualityLevel()] + ", Screen: " + UnityEngine.Screen.width + "x" + UnityEngine.Screen.height + " ("+dpi+" dpi), Max Texture Size: " + UnityEngine.SystemInfo.maxTextureSize);
		initialized = true;
	}

	private static List<Platform.Device> GetIOSDevices () {
		return new List<Platform.Device>(new Platform.Device[] {
			new Platform.Device("ipad1,1", Unity_LowQuality, 30),
			new Platform.Device("iphone2,1", Unity_LowQuality, 30, maxParticlesSelf:15, maxParticlesOthers:10, shouldUpdateDustColor:false, doodadSpacingMultiplier:20f),
			new Platform.Device("iphone3,1", Unity_MediumQuality, 30, maxParticlesSelf:40, maxParticlesOthers:30, shouldUpdateDustColor:false, doodadSpacingMultiplier:10f),
			new Platform.Device("iphone3,2", Unity_MediumQuality, 30, maxParticlesSelf:40, maxParticlesOthers:30, shouldUpdateDustColor:false, doodadSpacingMultiplier:10f),
			new Platform.Device("iphone3,3", Unity_MediumQuality, 30, maxParticlesSelf:40, maxParticlesOthers:30, shouldUpdateDustColor:false, doodadSpacingMultiplier:10f),
			new Platform.Device("ipod1,1", Unity_LowQuality, 30, maxParticlesSelf:15, maxParticlesOthers:10, shouldUpdateDustColor:false, doodadSpacingMultiplier:20f),
			new Platform.Device("ipod2,1", Unity_LowQuality, 30, maxParticlesSelf:15, maxParticlesOthers:10, shouldUpdateDustColor:false, doodadSpacingMultiplier:20f),
			new Platform.Device("ipod3,1", Unity_LowQuality, 30, maxParticlesSelf:15, maxParticlesOthers:10, shouldUpdateDustColor:false, doodadSpacingMultiplier:20f),
			new Platform.Device("ipod4,1", Unity_LowQuality, 30, maxParticlesSelf:40, maxParticlesOthers:30, shouldUpdateDustColor:false, doodadSpacingMultiplier:10f)
		});
	}
	
	private static List<Platform.Device> GetAndroidDevices () {
		return new List<Platform.Device>(new Platform.Device[] {
			new Platform.Device("geniatech gamestick", Unity_HighQuality, 25),
			new Platform.Device("samsung gt-i9100", Unity_MediumQuality, 45),
		});
	}

	private static Platform.Device FindDevice(List<Platform.Device> devices) {
		string deviceModel = SystemInfo.deviceModel;
		string currentModel = deviceModel.ToLower();
		Device device = devices.Find(d => currentModel.Contains( d.model.ToLower() ) );
		return device;
	}

	
	 public static bool hasDiagonalControls {
		get {
			var result = false;
			string model = UnityEngine.SystemInfo.deviceModel;
			if(model != null) {
				model = model.ToLower();
				result = model.Contains("iphone5")
					|| model.Contains("iphone6")
					|| model.Contains("iphone7");
			}
            return result;
        }
    }

	public static bool isTablet {
		get {
			if(dpi == 0.0f) { // Android
				return false;
			}
			var screenDimension = Mathf.Sqrt(Convert.ToSingle(
				Screen.width*Screen.width+Screen.height*Screen.height));
			var screenSizeInInch = screenDimension/dpi;
			bool r = screenSizeInInch > 4.5;
			return r;
		}
	}
	
	public static int CalcMenuHeight() {
		int h = CalcMenuHeight(Screen.width, Screen.height);
		return h;
	}

	public static int CalcMenuHeight(int screenWidth, int screenHeight) {
		float referenceWidthHeightMax = 1024f/Convert.ToSingle(maxMenuHeight);
		float referenceWidthHeightMin = 3.0f/2.0f;
		
		float widthHeightRatio = Convert.ToSingle(screenWidth)/Convert.ToSingle(screenHeight);
		if (widthHeightRatio <= referenceWidthHeightMax) { // iPad 2
			return maxMenuHeight;
		}
		if (widthHeightRatio >= referenceWidthHeightMin) { // 960x640 iPhone 3
			return minMenuHeight;
		}
		float currentHeight = Mathf.Lerp(Convert.ToSingle(maxMenuHeight), Convert.ToSingle(minMenuHeight), (widthHeightRatio-referenceWidthHeightMax)/(referenceWidthHeightMin-referenceWidthHeightMax));
		return (int)currentHeight;
	}
		
    public static int GetOriginalTextureSize(int size) {
		int currentQuality = UnityEngine.QualitySettings.GetQualityLevel();
		switch(currentQuality) {
		  case Unity_LowQuality:
			  return Convert.ToInt32(System.Math.Round(size/scaleValues[Unity_LowQuality]));
		  case Unity_MediumQuality:
			  return Convert.ToInt32(System.Math.Round(size/scaleValues[Unity_MediumQuality]));
		  default:
			  return Convert.ToInt32(System.Math.Round(size/scaleValues[Unity_HighQuality]));
		}
	}

	public static float GetOriginalTextureSize(float size)
	{
		int currentQuality = UnityEngine.QualitySettings.GetQualityLevel();
		switch (currentQuality)
		{
			case Unity_LowQuality:
				return (float)(size / scaleValues[Unity_LowQuality]);
			case Unity_MediumQuality:
				return (float)(size / scaleValues[Unity_MediumQuality]);
			default:
				return (float)(size / scaleValues[Unity_HighQuality]);
		}
	}

	public static int GetMenuWidgetSize(int size) {
		return Convert.ToInt32(GetOriginalTextureSize(size)*.5f);
    }
    
    public static void SetHalfFrameRate() {
        Application.targetFrameRate = device.frameRate/2;
    }

    public static void SetFullFrameRate() {
        Application.targetFrameRate = device.frameRate;
    }
    
    public static float textureScale {
        get {
            int currentQuality = UnityEngine.QualitySettings.GetQualityLevel();
            switch(currentQuality) {
                case Unity_LowQuality:
                    return Convert.ToSingle(scaleValues[Unity_LowQuality]);
                case Unity_MediumQuality:
                    return Convert.ToSingle(scaleValues[Unity_MediumQuality]);
                default:
                    return Convert.ToSingle(scaleValues[Unity_HighQuality]);
            }
        }
    }
    
    public static string GetTextureQualitySuffix() {
        return "_"+GetTextureQualityText();
    }

    public static string GetTextureQualityText() {
        int currentQuality = UnityEngine.QualitySettings.GetQualityLevel();
        switch(currentQuality) {
            case Unity_LowQuality:
                return scaleSuffixes[Unity_LowQuality];
            case Unity_MediumQuality:
                return scaleSuffixes[Unity_MediumQuality];
            default:
                return scaleSuffixes[Unity_HighQuality];
        }
    }
    

   }
