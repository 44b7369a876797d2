/*
 * Bridges in-game purchases and system actions to an Android Java interface. Start runs this setup
 * only on Android: it caches the current activity and the interface class, then fills two static
 * tables. hashtable maps integer codes to product or action keys, and hashtable1 maps purchasable
 * keys back to codes. The Buy methods look up a code, log an analytics event and send BillingReq.
 * OnCallback receives a code as a decimal string and either grants rockets, a bike or the gift
 * pack, toggles sound, or quits; each grant is saved through Purchases at once.
 */
using UnityEngine;
using System.Collections;

public class RecvAndroidMessage : Popup
{
	
	#region 预付费


	
	static bool isDeveloper = true;
	public static bool cmcc_support = false;
	public const string Rocket20 = "rocket20";
	public const string Rocket80 = "rocket80";
	public const string Rocket500 = "rocket500";
	
	public const string Bike2 = "bike2";
	public const string Bike3 = "bike3";
	public const string Bike4 = "bike4";
	
	public const string GiftPackage = "gift";
	
	public static AndroidJavaClass unityPlayer;
	public static AndroidJavaObject curActivity;
	public static AndroidJavaClass androidInterface;
	
	public static string ComponentName;

	static BuyRocketsPopup BuyPopUp;
	public static int BikeNumber;
	static Pits pit;

	public static Hashtable hashtable = new Hashtable ();
	public static Hashtable hashtable1 = new Hashtable ();

	public static string DefaultFilename = "novice";
	public static string divisionFilename = "novice";
	void Start ()
	{
		// Kept across scene loads; its name is stored because every Java call is passed it along
		// with the activity.
		Object.DontDestroyOnLoad (transform.gameObject);
		ComponentName = transform.name;
		
		if (Application.platform == RuntimePlatform.Android) {
			unityPlayer = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
			curActivity = unityPlayer.GetStatic<AndroidJavaObject> ("currentActivity");
			androidInterface = new AndroidJavaClass ("org.renbemex.MainActivity.AndroidInterface");

	// --- 点击购买
			hashtable.Add (0, Bike2);

			hashtable.Add (1, Bike3);

			hashtable.Add (2, Bike4);

			hashtable.Add (6, GiftPackage);
	
			hashtable.Add (3, Rocket20);

			hashtable.Add (4, Rocket80);

			hashtable.Add (5, Rocket500);

			//声音需要保存
			hashtable.Add (100, "on");
			hashtable.Add (101, "off");
			hashtable.Add (102, "exit");

			// hashtable1 inverts only the product entries; the sound and exit codes 100 to 102
			// exist only in hashtable. Both tables are static and filled with Add, which throws on
			// a repeated key, so Start must run only once per process.
			hashtable1.Add (Bike2, 0);
			hashtable1.Add (Bike3, 1);
			hashtable1.Add (Bike4, 2);
	
			hashtable1.Add (Rocket20, 3);
			hashtable1.Add (Rocket80, 4);
			hashtable1.Add (Rocket500, 5);

			hashtable1.Add (GiftPackage, 6);

			if (cmcc_support) {
		// --- 声音控制	
				androidInterface.CallStatic ("isMusicEnabled", curActivity, ComponentName);//是否支持声音控制
			}
		}
	}

	public static void ExitReq ()
	{
		if (cmcc_support) {
			androidInterface.CallStatic ("exit", curActivity, ComponentName);
		}
	}

	private static void AddRocket (int num)
	{
		MonoSingleton<Purchases>.instance.AddPurchaseRockets (num);
		MonoSingleton<Purchases>.instance.Save ();
		// BuyPopUp is the popup passed to the last BuyRocket call; when set, its rocket display is
		// refreshed.
		if (BuyPopUp != null) {
			BuyPopUp.UpdateNumRockets ();
			BuyPopUp.ShowRocketCount ();
		}
	}

	static void OnUlockBike ()
	{
		pit = Object.FindObjectOfType<Pits> ();
		MonoSingleton<Purchases>.instance.PurchaseBike (BikeNumber);
		MonoSingleton<Purchases>.instance.Save ();
		AchievementSystem achievement_der = MonoSingleton<AchievementSystem>.instance;
		Achievements.Achievement achievement_der2 = achievement_der.GetAchievement ("bike" + BikeNumber);
		achievement_der2.Unlock (Achievements.DisplayMode.Notification);
		if (pit != null) {
			int i = 0;
			// Refreshes bike slots 0 through 6 of the Pits screen, when one is found in the scene.
			while (i < 7) {
				pit.RefreshBikeItem (i);
				i++;
			}
		}
	}

	public static void UnlockGift ()
	{
		int level = 0;
		// Follows the division chain from divisionFilename through each nextDivFilename, unlocking
		// and saving each division at level 0, 1, 2 and so on. divisionFilename ends at the final
		// empty or null link, so a later call skips this walk.
		while (divisionFilename != null && divisionFilename.Length > 0) {
			DivisionDescriptor division = new DivisionDescriptor (divisionFilename, level);
			division.unlocked = true;
			UnlockDivision (division);
			division.Save ();
			Divisions.instance.LoadDivisions (divisionFilename);
			divisionFilename = division.nextDivFilename;
			level++;
		}
		// Loading DefaultFilename last leaves the default division set loaded.
		Divisions.instance.LoadDivisions (DefaultFilename);
		
		
		AddRocket (30);
		BikeNumber = 5;
		OnUlockBike ();

		PlayerPrefs.SetInt (GiftPackage, 1);
		Object.FindObjectOfType<MainMenu> ().BuyGiftButton.SetActive (false);
		MonoSingleton<PopupSystem>.instance.Pop (null);

	}

	public static void UnlockDivision (DivisionDescriptor division)
	{
		division.unlocked = true;
		 // Tracks form a flat array of 3 rows of 4, so index i*4+j covers 0 to 11 and the division
		 // must hold at least 12 tracks; only Locked ones change.
		 for (int i = 0; i < 3; i++)
			 {
			 for (int j = 0; j < 4; j++)
				 {
				TrackDescriptor track = division.tracks [i * 4 + j];
				if (track.status == TrackDescriptor.Status.Locked)
				 {
					division.tracks [i * 4 + j].status = TrackDescriptor.Status.Unlocked;
				 }
			 }
		 }
		division.Save ();
	}
	 
	void OnCallback (string key)
	{
		// E.g. key "4" looks up Rocket80 and adds 80 rockets. An unknown code yields null, which
		// matches no case. A non-numeric key makes Convert.ToInt32 throw.
		string _index = (string)hashtable [System.Convert.ToInt32 (key)];
		switch (_index) {
		case "exit":
			Debug.Log (" ___________ exit");
			Application.Quit ();
			break;
		case "off":
			Debug.Log (" ___________ sound off");
			Config.instance.enableSound = false;
			Config.instance.enableMusic = false;
			break;
		case "on":
			Debug.Log (" ___________ sound on");
			Config.instance.enableSound = true;
			Config.instance.enableMusic = true;
			break;
		case Rocket20:
			AddRocket (20);
			break;
		case Rocket80:
			AddRocket (80);
			break;
		case Rocket500:
			AddRocket (500);
			break;
		case Bike2:
			BikeNumber = 2;
			OnUlockBike ();
			break;
		case Bike3:
			BikeNumber = 3;
			OnUlockBike ();
			break;
		case Bike4:
			BikeNumber = 4;
			OnUlockBike ();
			break;
		case GiftPackage:
			UnlockGift ();
			break;
		}
	}


	public static void BuyRocket (BuyRocketsPopup Pop, string key)
	{
		// The key must be a rocket key, giving code 3, 4 or 5.
		int index = (int)hashtable1 [key];
		string rocket_name = "Class" ;
		if (index == 3) {
			rocket_name = "20Missile_click";
			TalkingData.logEvent (rocket_name);
		} else if (index == 4) {
			rocket_name = "20Missile_click";
			TalkingData.logEvent (rocket_name);
		} else if (index == 5) {
			rocket_name = "20Missile_click";
			TalkingData.logEvent (rocket_name);
		} 
		// Stored so AddRocket can update this popup when OnCallback grants rockets.
		BuyPopUp = Pop;
		androidInterface.CallStatic ("BillingReq", curActivity, index, ComponentName);
	}



	public static void BuyBike (string key, int bike)
	{
		string _bike_key = "bike" + bike;
		// The bike number picks the key: bike 3 gives "bike3", code 1 and event "Class4_click".
		int index = (int)hashtable1 [_bike_key];
		GameObject menu = GameObject.Find ("Pits");
		pit = menu.GetComponent<Pits> ();
		BikeNumber = bike;
		string bike_name = "Class" + (BikeNumber + 1) + "_click";
		TalkingData.logEvent (bike_name);
		androidInterface.CallStatic ("BillingReq", curActivity, index, ComponentName);
	}

	public static void BuyGift ()
	{
		int index = (int)hashtable1 [GiftPackage];
		string gift_name = "BigGift_click";
		TalkingData.logEvent (gift_name);
		androidInterface.CallStatic ("BillingReq", curActivity, index, ComponentName);
	}

	#endregion


}
