/*
 * Drives a pits menu that shows seven bikes in a scrollable grid, each with stats, buy or equip
 * buttons and a rendered model, plus toggles for a helmet and a frame color. Start (or OnEnter on
 * a later visit) builds the list items at once and then fills in bike models over a coroutine. A
 * purchase query started while building is polled from Update, and its callback sets price and
 * name labels. Equip, helmet and frame actions write to the private and public profiles and
 * refresh the affected items. The grid's scroll position is saved to PlayerPrefs on back and
 * restored on the next Start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Pits : Menu
{
	[Serializable]
	public class bikeStat
	{
		public int speed;

		public int acceleration;
	}

	[SerializeField]
	private UIScrollView bikeScrollView;

	[SerializeField]
	private UIGrid bikeGrid;

	[SerializeField]
	private GameObject scrollItemTemplate;

	[SerializeField]
	private EquipAchievementItem redbullItem;

	[SerializeField]
	private EquipAchievementItem goldenFrameItem;

	[SerializeField]
	private List<MenuButton> buttons;

	[SerializeField]
	private List<bikeStat> bikeStats;

	private BikePose bikePose;

	/// <summary>
	/// List items keyed by bike number 0 to 6; OnEnter relies on the keys being contiguous from 0.
	/// </summary>
	private Dictionary<int, PitsBikeItem> pitsBikes = new Dictionary<int, PitsBikeItem>();

	/// <summary>
	/// Set by InitBikes and polled every frame in Update so its callback can run.
	/// </summary>
	private Purchases.ItemRetriever purchaseRetriever;

	/// <summary>
	/// Set near the end of Start; until then ScrollToItem only records its target in itemToShow.
	/// </summary>
	private bool started;

	private string itemToShow;

	protected override void Start()
	{
		base.Start();
		// num counts the steps reached so a failure report shows where Start stopped; 100 is added
		// if the pose file fails to load and 1000 if a pending item was scrolled to.
		int num = 0;
		int num2 = 0;
		try
		{
			PrivateProfile instance = MonoSingleton<PrivateProfile>.instance;
			scrollItemTemplate.SetActive(false);
			num++;
			string path = Paths.Combine(Paths.AppContentDataPath, "Menus", "PitsBikePose.data");
			bikePose = new BikePose();
			num++;
			try
			{
				// A failed read falls back to an empty pose so the rest of setup can still run.
				bikePose.ReadFromFile(path);
			}
			catch (Exception exception)
			{
				Debug.LogException(exception);
				bikePose = new BikePose();
				num += 100;
			}
			bikePose.CenterBikeAt(0f, 0f);
			InitBikes();
			num++;
			bikeGrid.Start();
			num++;
			StartCoroutine(PopulateBikeItems());
			num++;
			redbullItem.UpdateItem(instance.hasRedbullHelmetEquipped);
			num++;
			if ((bool)goldenFrameItem)
			{
				goldenFrameItem.UpdateItem(instance.hasGoldenFrameEquipped);
			}
			num++;
			UIPanel component = GetComponent<UIPanel>();
			num++;
			component.Refresh();
			num++;
			started = true;
			// A pending ScrollToItem target takes priority over the saved scroll position.
			if (itemToShow == null)
			{
				bikeGrid.transform.position = new Vector3(PlayerPrefs.GetFloat("pits scroll"), bikeGrid.transform.position.y, bikeGrid.transform.position.z);
				num++;
			}
			else
			{
				ScrollToItem(itemToShow);
				num += 1000;
			}
		}
		catch (Exception ex)
		{
			string text;
			try
			{
				// Falls back to a fixed placeholder text if listing achievements itself throws, so
				// the report is still sent.
				text = MonoSingleton<AchievementSystem>.instance.GetAchievementsAsString();
			}
			catch
			{
				text = "Bork!";
			}
			string text2 = "Attempting to catch the issue with only 1 bike showing.\n";
			text2 = text2 + "redbullItem is " + ((redbullItem == null) ? string.Empty : "not ") + "null\n";
			text2 = text2 + "bikeGrid is " + ((bikeGrid == null) ? string.Empty : "not ") + "null\n";
			text2 = text2 + "bikePose is " + ((bikePose == null) ? string.Empty : "not ") + "null\n";
			text2 = text2 + "scrollItemTemplate is " + ((scrollItemTemplate == null) ? string.Empty : "not ") + "null\n";
			text2 = text2 + "goldenFrameItem is " + ((goldenFrameItem == null) ? string.Empty : "not ") + "null\n";
			text2 = text2 + "Tracer(v" + num2 + ") reached: " + num + "\n";
			text2 = text2 + "Listing achievements:\n" + text;
			BugReportUtil.SendReport("PitsStart", text2, ex);
			BugReportUtil.ShowDefaultAlert();
		}
	}

	private void InitBikes()
	{
		for (int i = 0; i < 7; i++)
		{
			CreatePitsBikeItem(i);
		}
		purchaseRetriever = MonoSingleton<Purchases>.instance.GetAllPurchasableItems(delegate(PurchasableItem[] items)
		{
			// Price suffixes indexed by the bike slot j in PurchaseId.Bikes, so slot 2 gets the
			// third entry.
			string[] array = new string[8]
			{
				"0" + TranlationStr.m_Yuan,
				"1" + TranlationStr.m_Yuan,
				"6" + TranlationStr.m_Yuan,
				"8" + TranlationStr.m_Yuan,
				"10" + TranlationStr.m_Yuan,
				"12" + TranlationStr.m_Yuan,
				"6",
				"7"
			};
			for (int j = 0; j < PurchaseId.Bikes.Length; j++)
			{
				string text = PurchaseId.Bikes[j];
				// Empty ids are skipped and keep their label text from the item template.
				if (!string.IsNullOrEmpty(text))
				{
					PurchasableItem purchasableItem = MonoSingleton<Purchases>.instance.GetPurchasableItem(text);
					PitsBikeItem pitsBikeItem = pitsBikes[j];
					pitsBikeItem.buyButtonLabel.text = TranlationStr.m_BuyCar + ":" + array[j];
					pitsBikeItem.label.text = purchasableItem.name;
				}
			}
		}, delegate
		{
		});
	}

	public void ScrollToItem(string itemId)
	{
		if (!started)
		{
			itemToShow = itemId;
			return;
		}
		Transform transform = bikeGrid.transform;
		// Every child with a matching id is scrolled to; the loop does not stop at the first
		// match. For a child at x 200 and a scroll view at x 10, the grid moves to x -210, then is
		// clamped to the view bounds.
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform child = transform.GetChild(i);
			PitsItem component = child.gameObject.GetComponent<PitsItem>();
			if (!(component == null) && !(component.id != itemId))
			{
				Vector3 localPosition = bikeGrid.transform.localPosition;
				localPosition.x = 0f - child.localPosition.x - bikeScrollView.transform.localPosition.x;
				bikeGrid.transform.localPosition = localPosition;
				bikeScrollView.RestrictWithinBounds(instant: true);
			}
		}
	}

	/// <summary>
	/// Expects PopulateBike to have already run for both this bike and bike 0, since it reads their
	/// bike models.
	/// </summary>
	public void RefreshBikeItem(int bikeNumber)
	{
		PitsBikeItem item = pitsBikes[bikeNumber];
		SetupPitsBikeItem(bikeNumber, item);
		if (IsPurchaseAllowed(bikeNumber))
		{
			item.bike.bikeNode.spriteMaterial.shader = pitsBikes[0].bike.bikeNode.spriteMaterial.shader;
		}
	}

	private void PopulateBike(PitsBikeItem item, BikeSkin playerSkin)
	{
		bool flag = IsPurchaseAllowed(item.bikeNumber);
		// Builds a skin for this bike model carrying the player's colors and number plate, so
		// every model is shown in the player's paint.
		BikeSkin skin = new BikeSkin(item.bikeNumber, 0);
		skin.CopyColorsFromSkin(playerSkin);
		skin.numberPlateText = (playerSkin.numberPlateText ?? string.Empty);
		Achievements.Achievement achievement = MonoSingleton<AchievementSystem>.instance.GetAchievement("bike" + item.bikeNumber);
		flag = false;
		// Bikes 0 and 1 always count as available; higher bikes need their achievement or a
		// purchase, and a purchase silently unlocks the achievement.
		if (item.bikeNumber >= 2)
		{
			if (achievement.unlocked || MonoSingleton<Purchases>.instance.IsBikePurchased(item.bikeNumber))
			{
				flag = true;
			}
			if (MonoSingleton<Purchases>.instance.IsBikePurchased(item.bikeNumber) && !achievement.unlocked)
			{
				achievement.Unlock(Achievements.DisplayMode.None);
				flag = true;
			}
		}
		else
		{
			flag = true;
		}
		// The third argument is true only for a bike 2 or higher that is neither unlocked nor
		// purchased.
		MenuBike menuBike = MenuBike.Create(skin, showRider: false, item.bikeNumber >= 2 && !flag, 60f);
		menuBike.SetPose(bikePose);
		menuBike.transform.localPosition = new Vector3(-64f, 96f, 0f);
		item.bike = menuBike;
		GameObjectTools.AddChild(item.bikePosition.transform, menuBike.transform);
		Resources.UnloadUnusedAssets();
		GC.Collect();
	}

	private IEnumerator PopulateBikeItems()
	{
		// Waits half a second, then adds one model every 0.1 seconds to spread the loading work
		// across frames.
		yield return new WaitForSeconds(0.5f);
		BikeSkin playerSkin = PublicProfile.GetMe().bikeSkin;
		foreach (PitsBikeItem value in pitsBikes.Values)
		{
			PopulateBike(value, playerSkin);
			yield return new WaitForSeconds(0.1f);
		}
	}

	public override void OnEnter()
	{
		int num = 0;
		int num2 = 0;
		try
		{
			GameAchievements.CheckShowBikeUnlocked();
			num++;
			// Rebuilds only when Start has already created the items; on the first entry the list
			// is still empty and Start does the building.
			if (pitsBikes.Any())
			{
				num++;
				for (int i = 0; i < pitsBikes.Count; i++)
				{
					// Destroys by index 0 to Count-1, which matches the keys InitBikes creates.
					UnityEngine.Object.DestroyImmediate(pitsBikes[i].gameObject);
				}
				num++;
				pitsBikes.Clear();
				num++;
				InitBikes();
				num++;
				bikeGrid.Reposition();
				num++;
				StartCoroutine(PopulateBikeItems());
				num++;
			}
		}
		catch (Exception ex)
		{
			string text;
			try
			{
				text = MonoSingleton<AchievementSystem>.instance.GetAchievementsAsString();
			}
			catch
			{
				text = "Bork!";
			}
			string text2 = "Attempting to catch the issue with only 1 bike showing.\n";
			text2 = text2 + "pitsBikes is " + ((pitsBikes == null) ? string.Empty : "not ") + "null\n";
			text2 = text2 + "bikeGrid is " + ((bikeGrid == null) ? string.Empty : "not ") + "null\n";
			text2 = text2 + "Tracer(v" + num2 + ") reached: " + num + "\n";
			text2 = text2 + "Listing achievements:\n" + text;
			BugReportUtil.SendReport("PitsOnEnter", text2, ex);
			BugReportUtil.ShowDefaultAlert();
		}
	}

	private void SetupPitsBikeItem(int bikeNumber, PitsBikeItem item)
	{
		int bikeClass = PublicProfile.GetMe().bikeClass;
		bool flag = IsPurchaseAllowed(bikeNumber);
		bool flag2 = IsBikeUnlocked(bikeNumber);
		item.pits = this;
		item.bikeNumber = bikeNumber;
		// The stop sign shows for a bike that can be neither bought nor is unlocked, except bike
		// 1, which never shows it.
		item.ShowStopSign(!flag && !flag2 && bikeNumber != 1);
		// Names such as Item03 give the grid a zero-padded name for each bike.
		item.name = $"Item{bikeNumber:00}";
		item.equipped.gameObject.SetActive(bikeNumber == bikeClass);
		item.SetupStats(bikeStats[bikeNumber].speed, bikeStats[bikeNumber].acceleration);
		item.gameObject.SetActive(value: true);
		string key = "bike" + bikeNumber;
		item.SetAchievements((!MonoSingleton<AchievementSystem>.instance.HasAchievement(key)) ? null : MonoSingleton<AchievementSystem>.instance.GetAchievement(key));
		SetBuyEquipButtons(item);
	}

	private void CreatePitsBikeItem(int bikeNumber)
	{
		PitsBikeItem pitsBikeItem = GameObjectTools.Instantiate<PitsBikeItem>(scrollItemTemplate);
		SetupPitsBikeItem(bikeNumber, pitsBikeItem);
		GameObjectTools.AddChild(bikeGrid.transform, pitsBikeItem.transform);
		pitsBikes[bikeNumber] = pitsBikeItem;
	}

	/// <summary>
	/// Bike 2 can always be bought; bikes 0 and 1 never can. A higher bike can be bought only if
	/// the highest unlocked or purchased bike below it is right before it: for bike 4 with bikes 1
	/// and 2 unlocked, num is 2 and 4 - 2 = 2, so false; with bike 3 unlocked too, num is 3 and the
	/// result is true.
	/// </summary>
	private bool IsPurchaseAllowed(int bikeNumber)
	{
		if (bikeNumber == 2)
		{
			return true;
		}
		if (bikeNumber >= 2)
		{
			int num = 0;
			for (int i = 1; i < bikeNumber; i++)
			{
				Achievements.Achievement achievement = MonoSingleton<AchievementSystem>.instance.GetAchievement("bike" + i);
				if (achievement.unlocked || MonoSingleton<Purchases>.instance.IsBikePurchased(i))
				{
					num = i;
				}
				// As a side effect, any bike below the one checked that is purchased but not yet
				// unlocked gets its achievement unlocked without display.
				if (MonoSingleton<Purchases>.instance.IsBikePurchased(i) && !achievement.unlocked)
				{
					achievement.Unlock(Achievements.DisplayMode.None);
				}
			}
			return bikeNumber - num <= 1;
		}
		return false;
	}

	private void SetBuyEquipButtons(PitsBikeItem item)
	{
		bool flag = IsPurchaseAllowed(item.bikeNumber);
		bool flag2 = IsBikeUnlocked(item.bikeNumber);
		int bikeClass = PublicProfile.GetMe().bikeClass;
		// Bikes 5 and 6 never show a buy button; they can only be equipped once unlocked.
		if (item.bikeNumber == 6 || item.bikeNumber == 5)
		{
			item.buyButton.gameObject.SetActive(value: false);
			item.equipButton.gameObject.SetActive(item.bikeNumber != bikeClass && flag2);
		}
		else
		{
			// The buy button shows only when the bike is not equipped, not unlocked and allowed
			// for purchase; the equip button shows when it is unlocked but not equipped.
			item.buyButton.gameObject.SetActive(item.bikeNumber != bikeClass && !flag2 && flag);
			item.equipButton.gameObject.SetActive(item.bikeNumber != bikeClass && flag2);
		}
	}

	private bool IsBikeUnlocked(int bikeNumber)
	{
		// Bike 0 is always unlocked; others are unlocked by a purchase or by their achievement.
		if (bikeNumber == 0)
		{
			return true;
		}
		bool flag = false;
		flag |= MonoSingleton<Purchases>.instance.IsBikePurchased(bikeNumber);
		string text = "bike" + bikeNumber;
		if (MonoSingleton<AchievementSystem>.instance.HasAchievement(text))
		{
			Achievements.Achievement achievement = MonoSingleton<AchievementSystem>.instance.GetAchievement(text);
			flag |= achievement.unlocked;
			global::UnityEngine.Debug.Log("________ IsBikeUnlocked unlocked  bikeNumber=" + bikeNumber + " key=" + text + " isUnlocked=" + flag);
		}
		return flag;
	}

	/// <summary>
	/// Refreshes every item's buttons and moves the equipped marker to the chosen bike, and always
	/// hides that bike's buy button.
	/// </summary>
	public void OnClickEquip(int bikeNumber)
	{
		foreach (PitsBikeItem value in pitsBikes.Values)
		{
			SetBuyEquipButtons(value);
			value.equipped.gameObject.SetActive(value.bikeNumber == bikeNumber);
			if (value.bikeNumber == bikeNumber)
			{
				value.buyButton.gameObject.SetActive(value: false);
			}
		}
	}

	public void OnClickBuy(int bikeNumber)
	{
		RecvAndroidMessage.BuyBike("bike", bikeNumber);
	}

	public void OnClickCustomize()
	{
		MonoSingleton<MenuSystem>.instance.Push("CustomizeCharacter");
	}

	public void OnClickToggleHelmet()
	{
		PrivateProfile instance = MonoSingleton<PrivateProfile>.instance;
		bool flag = !instance.hasRedbullHelmetEquipped;
		instance.hasRedbullHelmetEquipped = flag;
		instance.UpdateModificationDateAndSave();
		BikeSkin bikeSkin = PublicProfile.GetMe().bikeSkin;
		// When the helmet is turned on the head part uses bike id 1337; when turned off it falls
		// back to the bike id of the body part.
		int bikeId = flag ? 1337 : bikeSkin.skinParts[BikePart.Body].bikeId;
		bikeSkin.ReplacePart(BikePart.Head, bikeId, "rider");
		PublicProfile.GetMe().UpdateModificationDateAndSave();
		redbullItem.UpdateItem(instance.hasRedbullHelmetEquipped);
	}

	public void OnClickToggleGoldenFrame()
	{
		PrivateProfile instance = MonoSingleton<PrivateProfile>.instance;
		bool flag = !instance.hasGoldenFrameEquipped;
		instance.hasGoldenFrameEquipped = flag;
		instance.UpdateModificationDateAndSave();
		PublicProfile me = PublicProfile.GetMe();
		me.RefreshSkin();
		BikeSkin bikeSkin = me.bikeSkin;
		if (flag)
		{
			// Sets one fixed color for the frame when it is turned on and a grey one when it is
			// turned off; the other color slots are passed as null.
			bikeSkin.SetColor(rider: false, null, null, new Color32(252, 213, 78, byte.MaxValue));
		}
		else
		{
			bikeSkin.SetColor(rider: false, null, null, new Color32(127, 127, 127, byte.MaxValue));
		}
		me.UpdateModificationDateAndSave();
		// Pushes the new colors into the already built bike models, one every 0.1 seconds.
		StartCoroutine(UpdateBikeItems(bikeSkin));
		goldenFrameItem.UpdateItem(instance.hasGoldenFrameEquipped);
	}

	private IEnumerator UpdateBikeItems(BikeSkin skin)
	{
		// Walks the items in reverse dictionary order, which is from bike 6 down to bike 0 when
		// they were added in ascending order.
		foreach (PitsBikeItem item in pitsBikes.Values.Reverse())
		{
			item.bike.skin.CopyColorsFromSkin(skin);
			item.bike.ResetBikeNode();
			yield return new WaitForSeconds(0.1f);
		}
		Resources.UnloadUnusedAssets();
	}

	protected override void DoBack()
	{
		OnClickBack();
	}

	protected override void OnClickBack()
	{
		Vector3 position = bikeGrid.transform.position;
		// Saves the world x of the grid, which Start reads back under the same key.
		PlayerPrefs.SetFloat("pits scroll", position.x);
		base.OnClickBack();
	}

	protected override void Update()
	{
		base.Update();
		if (purchaseRetriever != null)
		{
			// Each poll lets the purchase query started in InitBikes move forward and run its
			// callback.
			purchaseRetriever.Poll();
		}
	}
}
