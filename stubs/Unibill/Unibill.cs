// Stands in for the Unibill purchase library (Unibiller and its types): the inventory comes from
// Resources/unibillInventory.json; billing answers unpaid, so nothing is ever owned.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Unibill.Impl;
using UnityEngine;

public enum UnibillState { SUCCESS, SUCCESS_WITH_ERRORS, CRITICAL_ERROR }

public enum UnibillError { UNIBILLER_MISSING_INVENTORY, UNIBILLER_INVALID_INVENTORY }

public class PurchasableItem
{
	public string Id;
	public string name;
	public string localizedPriceString;
	public decimal priceInLocalCurrency;
	public Dictionary<BillingPlatform, Dictionary<string, object>> platformBundles;
}

/// <summary>
/// Initialise reads Resources/unibillInventory.json:
/// {"items": [{"id": "...", "name": "...", "price": 6, "priceString": "¥6", "appleAppStorePriceTier": 7}]}.
/// Without it the biller reports CRITICAL_ERROR, as Unibill does with no inventory. Events are raised
/// before the call that caused them returns.
/// </summary>
public static class Unibiller
{
	public static event Action<UnibillState> onBillerReady;
	public static event Action<bool> onTransactionsRestored;
	public static event Action<PurchasableItem> onPurchaseComplete;
	public static event Action<PurchasableItem> onPurchaseCancelled;
	public static event Action<PurchasableItem> onPurchaseFailed;

	public static readonly Biller biller = new Biller();

	static PurchasableItem[] items = new PurchasableItem[0];
	static readonly List<UnibillError> errors = new List<UnibillError>();

	public static PurchasableItem[] AllPurchasableItems { get { return items; } }
	public static UnibillError[] Errors { get { return errors.ToArray(); } }

	public static void Initialise()
	{
		errors.Clear();
		items = new PurchasableItem[0];
		TextAsset inventory = null;
		try { inventory = Resources.Load<TextAsset>("unibillInventory"); }
		catch (Exception e) { Debug.LogWarning("Unibill: no inventory (" + e.Message + ")"); }
		if (inventory == null) errors.Add(UnibillError.UNIBILLER_MISSING_INVENTORY);
		else
		{
			try { items = ReadInventory(inventory.text); }
			catch (Exception e) { Debug.LogWarning("Unibill: bad inventory (" + e.Message + ")"); errors.Add(UnibillError.UNIBILLER_INVALID_INVENTORY); }
		}
		onBillerReady?.Invoke(errors.Count == 0 ? UnibillState.SUCCESS : UnibillState.CRITICAL_ERROR);
	}

	static PurchasableItem[] ReadInventory(string json)
	{
		using (JsonDocument doc = JsonDocument.Parse(json))
			return doc.RootElement.GetProperty("items").EnumerateArray().Select(e => new PurchasableItem
			{
				Id = e.GetProperty("id").GetString(),
				name = e.TryGetProperty("name", out JsonElement n) ? n.GetString() : "",
				localizedPriceString = e.TryGetProperty("priceString", out JsonElement s) ? s.GetString() : "",
				priceInLocalCurrency = e.TryGetProperty("price", out JsonElement p) ? p.GetDecimal() : 0m,
				platformBundles = new Dictionary<BillingPlatform, Dictionary<string, object>>
				{
					[BillingPlatform.iOS] = new Dictionary<string, object>
					{
						["appleAppStorePriceTier"] = e.TryGetProperty("appleAppStorePriceTier", out JsonElement t) ? t.GetInt32() : (object)null
					}
				}
			}).ToArray();
	}

	public static PurchasableItem GetPurchasableItemById(string id)
	{
		return items.FirstOrDefault(i => i.Id == id);
	}

	/// <summary>None: nothing was ever bought.</summary>
	public static string[] GetAllPurchaseReceipts(PurchasableItem item) { return new string[0]; }

	public static void clearTransactions() { }

	/// <summary>Nobody pays: the purchase fails at once (unknown ids fail too, with no item).</summary>
	public static void initiatePurchase(string purchasableId, string developerPayload)
	{
		onPurchaseFailed?.Invoke(GetPurchasableItemById(purchasableId) ?? new PurchasableItem { Id = purchasableId });
	}

	/// <summary>Succeeds with nothing to restore: nothing was ever bought.</summary>
	public static void restoreTransactions() { onTransactionsRestored?.Invoke(true); }
}

namespace Unibill.Impl
{
	public enum BillingPlatform { GooglePlay, AmazonAppStore, iOS, CM }

	public class Biller
	{
		public readonly InventoryDatabase InventoryDatabase = new InventoryDatabase();
	}

	/// <summary>The game is built for Android, so the store is Google Play.</summary>
	public class InventoryDatabase
	{
		public BillingPlatform CurrentPlatform { get { return BillingPlatform.GooglePlay; } }
	}

	public static class AmazonAppStoreBillingService
	{
		public static bool isSandbox { get { return false; } }
	}
}

// The platform services' namespaces, which the game imports but takes nothing from.
namespace Unibill.Android { }
namespace Unibill.Apple { }
