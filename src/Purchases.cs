using System;
using System.Collections.Generic;
using System.IO;

using UnityEngine;

#if UNITY_ANDROID
using Unibill.Android;
#endif
#if UNITY_IOS
using Unibill.Apple;
#endif
using Drasania.Net;

using Random = UnityEngine.Random;

public class Purchases : MonoSingleton<Purchases>
, Synchronizable {

  public enum Store {
    Apple,
    Google,
    Amazon,
    CM,
    None
  }

  public enum PurchaseStatus {
    Initializing,
    Ready,
    CriticalError
  }

  private enum PurchaseMode {
    UserNewPurchase,
    UserRestore,
    Background
  }

  public class ItemRetriever {
    internal Action<PurchasableItem[]> onSuccess;
    internal Action onFailure;

    public ItemRetriever() {}

    public void Poll() {
      if (onSuccess == null && onFailure == null ) {
        return;
      }

      PurchaseStatus status = Purchases.instance.purchaseStatus;

      if (status == PurchaseStatus.Ready) {
        PurchasableItem[] list = Unibiller.AllPurchasableItems;
        onSuccess(list);
        onSuccess = null;
        onFailure = null;
      } else if (status == PurchaseStatus.CriticalError) {
        onFailure();
        onSuccess = null;
        onFailure = null;
      }
    }
  }

  internal MutableDictionary dictionary;

  internal long rocketsUsed;
  internal long rocketsObtainedPurchase;
  internal long rocketsObtainedFree;

  internal long previousRocketsUsed = 0;

  private static string saveDirectoryPath;
  private static string saveFilePath;

  public PurchaseStatus purchaseStatus { get; private set; }
  public bool isDirty { get; private set; }

  private PurchaseMode purchaseMode = PurchaseMode.Background;

  private Action<PurchasableItem> purchaseComplete;
  private Action<PurchasableItem> purchaseCancelled;
  private Action<PurchasableItem> purchaseFailed;
  private Action<bool> onRestorePurchases;

  private Dictionary<string, int> rocketPurchaseCounts = new Dictionary<string, int>();
  private Dictionary<string, int> premiumPurchaseCounts = new Dictionary<string, int>();

  public Action<string> purchaseStartedListener;
  public Action<PurchasableItem, PurchaseReceipt> purchaseCompletedListener;
  public Action<PurchasableItem> purchaseCancelledListener;
  public Action<PurchasableItem> purchaseFailedListener;
  public Action purchaseSaveListener;

  public Purchases() { // Don't make constructor private!
  }

  public Store store {
    get {
      switch (Unibiller.biller.InventoryDatabase.CurrentPlatform) {
        case Unibill.Impl.BillingPlatform.GooglePlay: return Store.Google;
        case Unibill.Impl.BillingPlatform.iOS: return Store.Apple;
        case Unibill.Impl.BillingPlatform.AmazonAppStore: return Store.Amazon;
        case Unibill.Impl.BillingPlatform.CM: return Store.CM;
      }
      return Store.Google;
    }
  }

  public string storeName {
    get {
      switch (store) {
        case Store.Apple: return "Apple App Store";
        case Store.Google: return "Google Play Store";
        case Store.Amazon: return "Amazon App Store";
        case Store.CM: return "Cm Store";
      }
      return "App Store";
    }
  }

  protected override void Init() {
  	  UnityEngine.Debug.Log("_____________________ init");
      DontDestroyOnLoad(gameObject);
      
      if(saveFilePath == null) {
  	   	if(DebugSettings.instance.useRawUserFiles) {
  	  	    SetSaveFilePath(
  	  	  	  System.IO.Path.Combine(
  	  			System.IO.Path.Combine(Paths.DocumentsPath, "Progress"),
  	  			"purchases.json"
  	  	      )
  	      );
  	  	  } else {
  	  	    SetSaveFilePath(
  	  	  	  System.IO.Path.Combine(
  	  			System.IO.Path.Combine(Paths.DocumentsPath, "Progress"),
  	  		  	"purchases.msm2"
  	  	      )
  	      );
  	  	  }
      }

      purchaseStatus = PurchaseStatus.Initializing;

      try {
        Unibiller.onBillerReady += OnUnibillerReady;
        Unibiller.onTransactionsRestored += (success) => {};
        Unibiller.onPurchaseComplete += OnPurchaseComplete;
        Unibiller.onPurchaseCancelled += OnPurchaseCancelled;
        Unibiller.onPurchaseFailed += OnPurchaseFailed;
        Unibiller.onTransactionsRestored += OnTransactionsRestored;
        
        Unibiller.Initialise();
      } catch (System.Exception e) {
        Debug.LogException(e);
        purchaseStatus = PurchaseStatus.CriticalError;
      }

      isDirty = false;
      LoadPurchases();
      
      Synchronizer.instance.AddSynchronizeable(this);
  }

  public void Startup() {
  }

  private void OnUnibillerReady(UnibillState state) {
    Debug.Log("Unibiller ready: " + state + ".");
    UnityEngine.Debug.Log("_____________________ bOnUnibillerReady");
    if (state == UnibillState.SUCCESS) {
      purchaseStatus = PurchaseStatus.Ready;
    } else if (state == UnibillState.SUCCESS_WITH_ERRORS) {
      purchaseStatus = PurchaseStatus.Ready;
    } else {
      purchaseStatus = PurchaseStatus.CriticalError;
    }
  }

  public void SetRocketPurchaseCount(string purchaseId, int numRockets) {
    rocketPurchaseCounts[purchaseId] = numRockets;
  }

  public bool TryGetRocketPurchaseCount(string purchaseId, out int numRockets) {
    return rocketPurchaseCounts.TryGetValue(purchaseId, out numRockets);
  }

  public void SetPremiumPurchaseCount(string purchaseId, int numRounds) {
    premiumPurchaseCounts[purchaseId] = numRounds;
  }

  public bool TryGetPremiumPurchaseCount(string purchaseId, out int numRounds) {
    return premiumPurchaseCounts.TryGetValue(purchaseId, out numRounds);
  }

  public ItemRetriever GetAllPurchasableItems(Action<PurchasableItem[]> onSuccess, Action onFailure) {
    return new ItemRetriever() { 
      onSuccess = onSuccess,
      onFailure = onFailure
    };
  }

  public PurchasableItem GetPurchasableItem(string id) {
    return Unibiller.GetPurchasableItemById(id);
  }

  public void InitiatePurchase(string purchasableId, Action<PurchasableItem> onSuccess, Action<PurchasableItem> onCancel, Action<PurchasableItem> onFailure) {
    UnityEngine.Debug.Log(" ____________________ Initiate purchase: " + purchasableId);
    if (purchaseStartedListener != null) {
      purchaseStartedListener(purchasableId);
    }
  
    // In Amazon sandbox mode, Unibiller will never become ready, so enable the store so that
    // player can test their purchases without live in-app purchases.
    if (purchaseStatus == PurchaseStatus.Initializing
      && store == Store.Amazon
      && Unibill.Impl.AmazonAppStoreBillingService.isSandbox) { // This isn't exactly public API.

      Debug.Log("Forcing Unibiller to become ready in Amazon sandbox mode.");
      purchaseStatus = PurchaseStatus.Ready;
    }

    if (purchaseStatus == PurchaseStatus.Initializing) {
      Alert.Show("You need an Internet connection to access the store. Please make sure you have a connection and try again.", Alert.Type.Ok, (Alert.Delegate)null);
      onFailure(null);
    } else if (purchaseStatus == PurchaseStatus.CriticalError) {
      string error = ArrayUtil.ToString(Unibiller.Errors);
      Alert.ShowError("The store couldn't be initialized. Please restart the game and try again.", "Errors: " + error, Alert.Type.Ok, (Alert.Delegate)null);
      onFailure(null);
    } else {
      Unibiller.clearTransactions();

      purchaseComplete = onSuccess;
      purchaseCancelled = onCancel;
      purchaseFailed = onFailure;

      ActivityPopup.Show("Contacting Store...");

      purchaseMode = PurchaseMode.UserNewPurchase;
      Unibiller.initiatePurchase(purchasableId, string.Empty);
    }
  }

  public void RestorePurchases(Action<bool> onRestore) {
    Debug.Log(" _________________ Restoring purchases.");

    if (purchaseStatus == PurchaseStatus.Initializing) {
      Alert.Show("You need an Internet connection to access the store. Please make sure you have a connection and try again.", Alert.Type.Ok, (Alert.Delegate)null);
      onRestore(false);
    } else if (purchaseStatus == PurchaseStatus.CriticalError) {
      string error = ArrayUtil.ToString(Unibiller.Errors);
      Alert.ShowError("The store couldn't be initialized. Please restart the game and try again.", "Errors: " + error, Alert.Type.Ok, (Alert.Delegate)null);
      onRestore(false);
    } else {
      ActivityPopup.Show("清空中:...");
      onRestorePurchases = onRestore;

      purchaseMode = PurchaseMode.UserRestore;
      Unibiller.restoreTransactions();
    }
  }
  
  private void OnTransactionsRestored(bool success) {
		MonoSingleton<PopupSystem>.instance.Pop (); // ActivityPopupBox
    if (success) {
      Save();
      GameAchievements.CheckShowBikeUnlocked();
      MonoSingleton<AchievementSystem>.instance.SaveIfDirty(); // Bike unlocks.
    } else {
      string error = ArrayUtil.ToString(Unibiller.Errors);
      Alert.ShowError("Your purchases couldn't be restored. Please try again.", "Errors: " + error, Alert.Type.Ok, (Alert.Delegate)null);
    }

    purchaseMode = PurchaseMode.Background;
    if (onRestorePurchases != null) {
      Action<bool> callbackCopy = onRestorePurchases;
      onRestorePurchases = null;
      callbackCopy(success);
    }
  }

  public PurchaseReceipt GetLastReceipt(PurchasableItem item) {
    string[] receipts = Unibiller.GetAllPurchaseReceipts(item);
    
    if (receipts == null || receipts.Length == 0) {
      return null;
    }
    
    PurchaseReceipt receipt = new PurchaseReceipt(store, receipts[receipts.Length - 1]);
    return receipt;
  }

  private void OnPurchaseComplete(PurchasableItem item) {
    Debug.Log("_______________ Purchase complete for " + item.Id + " in mode " + purchaseMode);

    AddPurchase(item);
    if (purchaseMode != PurchaseMode.UserRestore) {
      Save();
      
      GameAchievements.CheckShowBikeUnlocked();
      MonoSingleton<AchievementSystem>.instance.SaveIfDirty(); // Bike unlocks.

      if (purchaseMode == PurchaseMode.UserNewPurchase) {
        // Get receipt.
        PurchaseReceipt receipt = GetLastReceipt(item);

        // Acknowledge.
        purchaseMode = PurchaseMode.Background;
        NotifyPurchaseResult(purchaseComplete, item);
        NotifyGlobalPurchaseListener(purchaseCompletedListener, item, receipt);

        MonoSingleton<GameSoundManager>.instance.PlayMenuBuy();
      } else {
        purchaseMode = PurchaseMode.Background;
      }
    }
  }

  private void OnPurchaseCancelled(PurchasableItem item) {
    Debug.Log("___________________ Purchase cancelled for " + item.Id + " in mode " + purchaseMode);
    bool notify = purchaseMode == PurchaseMode.UserNewPurchase;
    purchaseMode = PurchaseMode.Background;
    if (notify) {
      NotifyPurchaseResult(purchaseCancelled, item);
      NotifyGlobalPurchaseListener(purchaseCancelledListener, item);
    }
  }

  private void OnPurchaseFailed(PurchasableItem item) {
    Debug.Log("____________________ Purchase failed for " + item.Id + " in mode " + purchaseMode);
    bool notify = purchaseMode == PurchaseMode.UserNewPurchase;
    purchaseMode = PurchaseMode.Background;
    if (notify) {
      NotifyPurchaseResult(purchaseFailed, item);
      NotifyGlobalPurchaseListener(purchaseFailedListener, item);
    }
  }

  public void ShowPurchaseFailedAlert() {
    string error = GetPurchaseErrors();

    if (string.IsNullOrEmpty(error)) {
      Alert.Show(GetPurchaseFailedMessage(), Alert.Type.Ok, (Alert.Delegate)null);
    } else {  
      Alert.ShowError("The purchase failed.", error, Alert.Type.Ok, (Alert.Delegate)null);
    }
  }
  
  public string GetPurchaseFailedMessage() {
    return "The purchase failed. Please verify that In-App Purchases are enabled and that you're logged in to the " + MonoSingleton<Purchases>.instance.storeName + ".";
  }

  // Returns null on no error.
  public string GetPurchaseErrors() {
    UnibillError[] errors = Unibiller.Errors;
    if (errors == null || errors.Length == 0) {
      return null;
    }

    string error = ArrayUtil.ToString(Unibiller.Errors);
    return error;
  }

  private void NotifyGlobalPurchaseListener(Action<PurchasableItem, PurchaseReceipt> callback, PurchasableItem item, PurchaseReceipt receipt) {
    if (callback != null) {
      callback(item, receipt);
    }
  }

  private void NotifyGlobalPurchaseListener(Action<PurchasableItem> callback, PurchasableItem item) {
    if (callback != null) {
      callback(item);
    }
  }

  private void NotifyPurchaseResult(Action<PurchasableItem> callback, PurchasableItem item) {
	MonoSingleton<PopupSystem>.instance.Pop(); // Popup for waiting for result.
    purchaseComplete = null;
    purchaseCancelled = null;
    purchaseFailed = null;

    if (callback != null) {
      callback(item);
    }
  }

  private void AddPurchase(PurchasableItem item) {
    dictionary[BoughtAnythingKey] = true;

    if (rocketPurchaseCounts.ContainsKey(item.Id)) {
      int numRockets = rocketPurchaseCounts[item.Id];
      AddPurchaseRockets(numRockets);
    } else {
      for (int j = 0; j < PurchaseId.Bikes.Length; j++) {
        if (item.Id == PurchaseId.Bikes[j] || item.Id == PurchaseId.BikesCut50[j]) {
          PurchaseBike(j);
          return;
        }
      }
    
      string key = PurchaseId.GetCustomizeItemKey(item.Id);
      if (key != null) {
        PurchaseCustomizeItem(key);
        return;
      }
      
      if (item.Id == PurchaseId.ProColorBikeNumbers) {
      	string proColorsKey = PurchaseId.GetCustomizeItemKey(PurchaseId.ProColors);
      	string bikeNumbersKey = PurchaseId.GetCustomizeItemKey(PurchaseId.BikeNumbers);
      	
      	PurchaseCustomizeItem(proColorsKey);
      	PurchaseCustomizeItem(bikeNumbersKey);
      	return;
      }
    }
  }

  public void AddFreeRockets(int numberOfRockets, string reason) {
    rocketsObtainedFree += numberOfRockets;
    isDirty = true;
  }

  internal void AddPurchaseRockets(int numberOfRockets) {
    rocketsObtainedPurchase += numberOfRockets;
    Config.instance.enableRockets = true;
    isDirty = true;
  }

  public long GetNumberOfAvailableRockets() {
    return rocketsObtainedPurchase + rocketsObtainedFree - rocketsUsed;
  }

  public long GetNumberOfUsedRockets() {
    return rocketsUsed;
  }

  public long GetNumberOfFreeRockets() {
    return rocketsObtainedFree;
  }

  public long GetNumberOfBoughtRockets() {
    return rocketsObtainedPurchase;
  }

  public long GetPreviousNumberOfUsedRockets() {
    return previousRocketsUsed;
  }

  public bool UseRocket() {
    bool rocketAvailable = GetNumberOfAvailableRockets() > 0;
    if (rocketAvailable) {
      rocketsUsed++;
      isDirty = true;
    }
    return rocketAvailable;
  }

  private static readonly string BikesKey = "Bikes";

  public void PurchaseBike(int bikeNumber) {
    MutableDictionary newBikes = (MutableDictionary)dictionary[BikesKey];
    newBikes["" + bikeNumber] = true;
    Achievements.Achievement achievement = MonoSingleton<AchievementSystem>.instance.GetAchievement("bike" + bikeNumber);
    if (achievement != null) {
      achievement.Unlock(Achievements.DisplayMode.None);
    }
  }

  private static readonly string CustomizeItemsKey = "Customize Items";

  public void PurchaseCustomizeItem(string key) {
    MutableDictionary newItems = (MutableDictionary)dictionary[CustomizeItemsKey];
    newItems[key] = true;
  }

  public bool IsBikePurchased(int bikeNumber) {
    return dictionary[BikesKey]["" + bikeNumber].WithDefault(false);
  }

  public bool IsCustomizeItemPurchased(string key) {
    MutableDictionary newItems = (MutableDictionary)dictionary[CustomizeItemsKey];
    return newItems[key].WithDefault(false);
  }

  public bool HasBoughtAnything() {
    return dictionary[BoughtAnythingKey].WithDefault(false);
  }

  private static readonly string BoughtRocketsKey = "Bought Rockets";
  private static readonly string FreeRocketsKey = "Free Rockets";
  private static readonly string UsedRocketsKey = "Used Rockets";
  private static readonly string BoughtAnythingKey = "Bought Anything";

  public void LoadPurchases() {
    string filePath = GetSaveFilePath();
    if (File.Exists(filePath)) {
      try {
		if (DebugSettings.instance.useRawUserFiles) {
	      dictionary = new MutableDictionary(filePath);
	    } else {
	      dictionary = new MutableDictionary(ZipUtil.LoadJSONEncrypted(filePath));
	    }

        rocketsObtainedPurchase = (long)dictionary[BoughtRocketsKey];
        rocketsObtainedFree = (long)dictionary[FreeRocketsKey];
        rocketsUsed = (long)dictionary[UsedRocketsKey];
        previousRocketsUsed = rocketsUsed;
      } catch (Exception e) {
        Debug.LogException(e);
      }
    }

    if (dictionary == null) {
      dictionary = new MutableDictionary();
    }

    if (!dictionary.HasKey(BikesKey)) {
      dictionary[BikesKey] = new MutableDictionary();
    }
    if (!dictionary.HasKey(CustomizeItemsKey)) {
		dictionary[CustomizeItemsKey] = new MutableDictionary();
    }

    if (BackwardsCompabilityMoveAvailableRocket()) {
      Save();
    }
  }

  internal bool BackwardsCompabilityMoveAvailableRocket() {
    string backwardsRocketsKey = "Available Rockets";
    if (dictionary.HasKey(backwardsRocketsKey)) {
      rocketsObtainedFree += (long)dictionary[backwardsRocketsKey];
      dictionary.hashtable.Remove(backwardsRocketsKey);
      return true;
    } else {
      return false;
    }
  }

  public string GetSaveDirectoryPath() {
    return saveDirectoryPath;
  }

  public string GetSaveFilePath() {
    return saveFilePath;
  }

  internal static void SetSaveFilePath(string path) {
    saveFilePath = path;
    saveDirectoryPath = System.IO.Path.GetDirectoryName(path);
  }

  public void SaveIfDirty() {
    if (isDirty) {
      Save();
    }
  }

  public string identifier { get { return "Purchases"; } }

  public void Save() {
    try {
      Directory.CreateDirectory(GetSaveDirectoryPath());
      string path = GetSaveFilePath();
      
	  if (DebugSettings.instance.useRawUserFiles) {
	    new MutableDictionary(AsDictionary()).SaveToFile(path);
	  } else {
	    ZipUtil.SaveJSONEncrypted(AsDictionary(), path);
	  }

      if (purchaseSaveListener != null) {
        purchaseSaveListener();
      }

      previousRocketsUsed = rocketsUsed;
      isDirty = false;
    } catch (Exception e) {
      Debug.LogException(e);
    }
  }

  public bool isPublic { get { return false; } }

  public void FromDictionary(Dictionary<string, object> dict) {
    // For now, don't pay attention. Controlled entirely by initiative of server.
  }

  public bool Merge(Dictionary<string, object> dictionayToMerge) {
    bool merged = false;
  
    MutableDictionary clientDictionary = new MutableDictionary(dictionayToMerge);
    
    Dictionary<string, object> localBikes = dictionary.hashtable.GetRequiredValue<Dictionary<string, object>>(BikesKey);
    Dictionary<string, object> localItems = dictionary.hashtable.GetRequiredValue<Dictionary<string, object>>(CustomizeItemsKey);
    Dictionary<string, object> serverBikes = dictionayToMerge.GetValue<Dictionary<string, object>>(BikesKey);
    Dictionary<string, object> serverItems = dictionayToMerge.GetValue<Dictionary<string, object>>(CustomizeItemsKey);
    
    merged |= MergeBoolDictionary(localBikes, serverBikes, !merged);
    merged |= MergeBoolDictionary(localItems, serverItems, !merged);

    long newBoughtRockets = dictionayToMerge.GetValue<long>(BoughtRocketsKey, 0);
    long newFreeRockets = dictionayToMerge.GetValue<long>(FreeRocketsKey, 0);
    long newUsedRockets = dictionayToMerge.GetValue<long>(UsedRocketsKey, 0);

    if (this.rocketsObtainedPurchase < newBoughtRockets) {
      this.rocketsObtainedPurchase = newBoughtRockets;
    } else if (this.rocketsObtainedPurchase > newBoughtRockets) {
      merged = true;
    }

    if (this.rocketsObtainedFree < newFreeRockets) {
      this.rocketsObtainedFree = newFreeRockets;
    } else if (this.rocketsObtainedFree > newFreeRockets) {
      merged = true;
    }

    if (this.rocketsUsed < newUsedRockets) {
      this.rocketsUsed = newUsedRockets;
      this.previousRocketsUsed = this.rocketsUsed;
    } else if (this.rocketsUsed > newUsedRockets) {
      merged = true;
    }

    bool localBoughtAnything = dictionary[BoughtAnythingKey].WithDefault(false);
    bool serverBoughtAnything = clientDictionary[BoughtAnythingKey].WithDefault(false);
    if (!localBoughtAnything && serverBoughtAnything) {
      dictionary[BoughtAnythingKey] = true;
    } else if (localBoughtAnything && !serverBoughtAnything) {
      merged = true;
    }

    return merged;
  }

  /**
  * @param local The destination, or "local", dictionary.
  * @param server The dictionary from the server.
  *
  * @return Whether the local dictionary holds values the server lacks.
  **/
  private static bool MergeBoolDictionary(Dictionary<string, object> local, Dictionary<string, object> server, bool checkLocalUpdates) {
    bool merged = false;

    if (server == null) {
      // Trivial.
      return true;
    }

    if (checkLocalUpdates) {
      foreach (KeyValuePair<string, object> kvp in local) {
        object obj = null;
        if (server.TryGetValue(kvp.Key, out obj) && (bool)obj == (bool)kvp.Value) {
          // Do nothing.
        } else {
          merged = true;
          break;
        }
      }
    }

    foreach (KeyValuePair<string, object> kvp in server) {
      object obj = null;
      if (local.TryGetValue(kvp.Key, out obj) && (bool)obj == true) {
        // do nothing.
      } else {
        local[kvp.Key] = kvp.Value;
      }
    }

    return merged;
  }

  public Dictionary<string, object> AsDictionary() {
    dictionary[BoughtRocketsKey] = rocketsObtainedPurchase;
    dictionary[FreeRocketsKey] = rocketsObtainedFree;
    dictionary[UsedRocketsKey] = rocketsUsed;
    return dictionary.hashtable;
  }

  public void Wipe() {
    dictionary = new MutableDictionary();
    Save();
  }
}
