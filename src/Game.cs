/*
 * Static build identity: names, store and bundle identifiers, the target Android store, and a
 * version exposed both as text and as one packed integer.
 */
using System;
using Drasania.Net;

public static class Game
{


		public enum AndroidPlatform
		{
				Google,
				Amazon,
		}

		public const string name = "Mad Skills Motocross 2";

		// These are used to filter assetbundles. Before these change, make sure you adjust the filters on the APIs.
		public const string turboNetGameRelease = "madskillsmotocross2-release";
		public const string turboNetGameDebug = "madskillsmotocross2-debug";

		public static string storeId = "com.drasania.MadSkillsMotocross2";
		public static readonly string versionCodename  = "Ouch face";
		public static readonly int androidVersionCode = 105;
		public static readonly string assetBundleVersion = "release-1.3.0-rc-1";

		public const AndroidPlatform androidPlatform = AndroidPlatform.Google;
		
		public const byte majorGameVersion = 1;
		public const byte minorGameVersion = 3;
		public const short buildGameVersion = 0;
        /// <summary>
        /// Built from the three constants when the type initialises, and GetBuildText prefixes it
        /// with "Version ".
        /// </summary>
        public static string version = Game.majorGameVersion + "." + Game.minorGameVersion + "." + Game.buildGameVersion;

		/// <summary>
		/// Packs major into the top byte, minor into the next byte and build into the low 16 bits;
		/// 1, 3, 0 gives 16777216 + 196608 + 0 = 16973824.
		/// </summary>
		public const int gameVersionCombined = (Game.majorGameVersion << 24) +
			(Game.minorGameVersion << 16) + Game.buildGameVersion;
		
		public const string facebookPageId = "YOUR_FACEBOOK_PAGE_ID";
		public const string gumblerAppId = "YOUR_GUMBLER_APP_ID";
	
		public static string GetBuildText()
		{
				return "Version " + version;
		}

}
