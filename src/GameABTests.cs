/*
 * Static holder for tunable store and UI settings: purchasable rocket and premium packs, popup
 * texts, feature flags, ad settings and per-key chances. The static constructor creates the three
 * premium pack objects and then applies the built-in defaults. The lookup methods fall back to 1.0
 * for keys with no entry, and OnResourcesUpdated only raises hasLoadedTests.
 */
using System.Collections.Generic;
using Drasania.Net;

public static class GameABTests
{
		public class RocketPack
		{
				public string purchaseId;
				public int numRockets;

                public RocketPack() { }
                /// <summary>
                /// Copies both fields, so the copy can be changed without touching a shared static
                /// pack.
                /// </summary>
                public RocketPack(RocketPack other) {
                    purchaseId = other.purchaseId;
                    numRockets = other.numRockets;
                }
				public void Set( string purchaseId, int numRockets )
				{
						this.purchaseId = purchaseId;
						this.numRockets = numRockets;
				}
		}

		public class PremiumPack
		{
				public string purchaseId;
				public int numRounds;
				
				public void Set( string purchaseId, int numRounds )
				{
						this.purchaseId = purchaseId;
						this.numRounds = numRounds;
				}
		}


		public const string ChartboostAdManager = "chartboost";
		public const string FuseboxxAdManager = "fuseboxx";
		
		public static bool hasLoadedTests = false;

		public static RocketPack rocketPackSmall = new RocketPack();
		public static RocketPack rocketPackMedium = new RocketPack();
		public static RocketPack rocketPackLarge = new RocketPack();
		/// <summary>
		/// Field initialisers run before the static constructor, so this array exists but holds
		/// three nulls until the constructor fills it.
		/// </summary>
		public static PremiumPack[] premiumPacks = new PremiumPack[3];

		public static string rocketPopupText;
		public static string rocketPopupTitle;
		public static string rocketPopupRefillText;
		public static string rocketPopupRefillTitle;
		public static bool rocketPopupRefillEnabled = true;
		public static string premiumPopupTitle;
		public static string premiumPopupText;
		public static bool gumblerEnabled = false;
		public static bool gumblerForceDisabled = false;
		public static bool autoThrottleShowIntro;
		public static bool autoThrottleEnabledByDefault;
        public static int? rateUsJamAttemptsRequirement;
        public static int? rateUsShownNumberOfTimes;

		public static string adManager = ChartboostAdManager;
		public static bool enableAdsForBuyers = false;
		private const string AdLocationPrefix = "location ";
		private static Dictionary<string, float> adLocationDisplayChance = new Dictionary<string, float>();
		private static Dictionary<string, float> sendBugReportChance = new Dictionary<string, float>();
	
		static GameABTests()
		{
				// Packs must exist before SetDefaultResources, which calls Set on each element and
				// would hit a null entry otherwise.
				for (int i = 0; i < premiumPacks.Length; i++) {
						premiumPacks[i] = new PremiumPack();
				}
				SetDefaultResources();
		}
		
		
		/// <summary>
		/// Puts every tunable back to its built-in value and clears both chance tables, so
		/// afterwards every chance lookup returns the 1.0 fallback.
		/// </summary>
		private static void SetDefaultResources()
		{
				rocketPackSmall.Set( "com.drasania.madskillsmotocross2.rockets.n10", 20 );
				rocketPackMedium.Set( "com.drasania.madskillsmotocross2.rockets.n40", 80 );
				rocketPackLarge.Set( "com.drasania.madskillsmotocross2.rockets.n400", 500 );
				premiumPacks[0].Set( "com.drasania.madskillsmotocross2.premium.n3", 3 );
				premiumPacks[1].Set( "com.drasania.madskillsmotocross2.premium.n10", 10 );
				premiumPacks[2].Set( "com.drasania.madskillsmotocross2.premium.n40", 40 );
                rocketPopupRefillEnabled = true;

                // Null means no threshold is set for these rate-us values.
                rateUsJamAttemptsRequirement = null;
                rateUsShownNumberOfTimes = null;

				gumblerEnabled = false;
				gumblerForceDisabled = false;
				autoThrottleShowIntro = false;
				autoThrottleEnabledByDefault = false;

				adManager = ChartboostAdManager;
				enableAdsForBuyers = false;

				adLocationDisplayChance.Clear();
				sendBugReportChance.Clear();
		}
		
		
		/// <summary>
		/// Returns the stored chance for key, or 1.0 when there is no entry; with an empty table
		/// every location gets 1.0.
		/// </summary>
		public static float GetAdLocationDisplayChance( string key )
		{
				float displayChance;
				if( adLocationDisplayChance.TryGetValue( key, out displayChance ) ) {
						return displayChance;
				}
				else
				{
						return 1.0f;
				}
		}
		
		/// <summary>
		/// Same 1.0 fallback as GetAdLocationDisplayChance, but against its own table.
		/// </summary>
		public static float GetSendBugReportChance( string key )
		{
				float displayChance;
				if( sendBugReportChance.TryGetValue( key, out displayChance ) ) {
						return displayChance;
				}
				else
				{
						return 1.0f;
				}
		}


		/// <summary>
		/// Only raises the flag; it neither reloads nor resets any value.
		/// </summary>
		public static void OnResourcesUpdated()
		{
				hasLoadedTests = true;
		}
}
