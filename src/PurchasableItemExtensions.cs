using System;
using UnityEngine;
using Unibill.Impl;

/// <summary>
/// 	Convenience extension methods on PurchasableItem.
/// </summary>
public static class PurchasableItemExtensions {

	/// <summary>
	/// Returns the formatted price string.
	/// </summary>
	/// <returns> locale and currency aware string such as £999.00</returns>
	/// <param name="item">Item.</param>
	public static string GetPriceString(this PurchasableItem item) {
		return item.localizedPriceString;
	}
	
	/// <summary>
	/// Returns the Apple price tier.
	/// </summary>
	/// <returns>The apple price tier.</returns>
	/// <param name="item">Item.</param>
	public static int GetApplePriceTier(this PurchasableItem item) {
		// Items without platform bundles report tier 0.
		if(item.platformBundles == null) {
			return 0;
		}
		var platformBundleInfo = item.platformBundles[BillingPlatform.iOS];
		object rawTier = platformBundleInfo["appleAppStorePriceTier"];
		// A null tier converts to 0, and a numeric string is parsed. A non-numeric string throws
		// FormatException.
		return Convert.ToInt32(rawTier);
	}
}
