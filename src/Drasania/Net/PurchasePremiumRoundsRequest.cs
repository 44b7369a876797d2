/*
 * Builds the request body for a premium-rounds purchase. The round count is always present, each
 * non-null receipt is wrapped in its own object under a "receipt" key, and null fields are left
 * out. For example, with only an Apple receipt set, the result holds premiumRoundsPurchased plus
 * appleReceipt containing that receipt.
 */
using System.Collections.Generic;

namespace Drasania.Net
{
	public class PurchasePremiumRoundsRequest
	{
		public long premiumRoundsPurchased;
		public string googleReceipt;
		public string appleReceipt;
		public string amazonReceipt;
		public string giftCode;
		public PurchasePremiumRoundsRequest ()
		{
			
		}

		public Dictionary<string, object> ToDictionary ()
		{
			var dict = new Dictionary<string, object>();
			dict["premiumRoundsPurchased"] = premiumRoundsPurchased;
			if (googleReceipt != null)
			{
				var googleDict = new Dictionary<string, object>();
				googleDict["receipt"] = googleReceipt;
				dict["googleReceipt"] = googleDict;
			}
			if (appleReceipt != null)
			{
				var appleDict = new Dictionary<string, object>();
				appleDict["receipt"] = appleReceipt;
				dict["appleReceipt"] = appleDict;
			}
			if (amazonReceipt != null)
			{
				var amazonDict = new Dictionary<string, object>();
				amazonDict["receipt"] = amazonReceipt;
				dict["amazonReceipt"] = amazonDict;
			}
			if (giftCode != null)
			{
				dict["giftCode"] = giftCode;
			}
			return dict;
		}
	}
}
