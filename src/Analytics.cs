/*
 * Singleton that forwards app lifecycle events to the TalkingData bridge, which is set up once in
 * Init. It also offers helpers that turn names and store price tiers into analytics values. Track
 * catches and logs any exception from event sending, while TrackOnlyFlurry lets exceptions reach
 * the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public sealed class Analytics : MonoSingleton<Analytics>
{
	private bool inited;

	private string cachedUserId;

	private string m_sessionId;

	private bool? isTrackedBySegment;

	public void Track(string eventName, double? revenue = null)
	{
		try
		{
			this.TrackWithFlurry(eventName);
		}
		catch (Exception exception)
		{
			Debug.LogException(exception);
		}
	}

	public void TrackOnlyFlurry(string eventName)
	{
		this.TrackWithFlurry(eventName);
	}

	private void TrackWithFlurry(string eventName)
	{
	}

	private void TrackCompletedPurchase(PurchasableItem item, PurchaseReceipt receipt)
	{
		double price = Analytics.GetPrice(item);
		this.TrackPurchase("Purchased", item, price);
	}

	private void TrackCancelledPurchase(PurchasableItem item)
	{
	}

	private void TrackFailedPurchase(PurchasableItem item)
	{
		double num = Analytics.GetPrice(item);
	}

	/// <summary>
	/// Maps a store price tier to a price. Tiers 1 to 50 give tier - 1 + 0.99, so tier 3 gives 2.99
	/// and tier 50 gives 49.99. Above 50, the tier minus 50 indexes the table, so tier 51 gives
	/// index 1, which is 54.99. Tiers past the end of the table clamp to its last entry, 999.99,
	/// and tier 0 or less gives 0.
	/// </summary>
	internal static double GetPrice(PurchasableItem item)
	{
		int applePriceTier = item.GetApplePriceTier();
		if (applePriceTier > 50)
		{
			int num = applePriceTier - 50;
			double[] array = new double[]
			{
				49.99,
				54.99,
				59.99,
				64.99,
				69.99,
				74.99,
				79.99,
				84.99,
				89.99,
				94.99,
				99.99,
				109.99,
				119.99,
				124.99,
				129.99,
				139.99,
				149.99,
				159.99,
				169.99,
				174.99,
				179.99,
				189.99,
				199.99,
				209.99,
				219.99,
				229.99,
				239.99,
				249.99,
				299.99,
				349.99,
				399.99,
				449.99,
				499.99,
				599.99,
				699.99,
				799.99,
				899.99,
				999.99
			};
			num = Mathf.Clamp(num, 0, array.Length - 1);
			return array[num];
		}
		if (applePriceTier > 0)
		{
			double num2 = (double)(applePriceTier - 1) + 0.99;
			return num2;
		}
		return 0.0;
	}

	private void TrackPurchase(string eventName, PurchasableItem item, double price)
	{
	}

	public void Flush()
	{
	}

	/// <summary>
	/// Must run before the lifecycle handlers below, which call into TalkingData and need its
	/// Android bridge set up.
	/// </summary>
	protected override void Init()
	{
		TalkingData.Init();
		this.inited = true;
	}

	private string sessionId
	{
		get
		{
			return this.CheckAndGetSessionId();
		}
	}

	private void KeepSessionAlive()
	{
		this.CheckAndGetSessionId();
	}

	/// <summary>
	/// Returns the stored id, which is null until CreateNewSession sets one.
	/// </summary>
	private string CheckAndGetSessionId()
	{
		return this.m_sessionId;
	}

	private string CreateNewSession()
	{
		DateTime utcNow = DateTime.UtcNow;
		this.m_sessionId = UUID.Generate(null);
		UnityEngine.Debug.Log("Started new session: " + this.m_sessionId);
		return this.m_sessionId;
	}

	private void Update()
	{
	}

	private void Destroy()
	{
	}

	private void OnApplicationQuit()
	{
		UnityEngine.Debug.Log(" ______________________ Analytics OnApplicationQuit");
		TalkingData.Quit();
		this.Destroy();
	}

	private void OnApplicationPause()
	{
		TalkingData.Pause();
	}

	private void OnApplicationFocus()
	{
		TalkingData.Resume();
	}

	/// <summary>
	/// Tears down the TalkingData bridge before the base singleton cleanup runs.
	/// </summary>
	protected override void OnDestroy()
	{
		TalkingData.Destroy();
		this.Destroy();
		base.OnDestroy();
	}

	private string ToString(Dictionary<string, string> dict)
	{
		string text = "\n";
		foreach (KeyValuePair<string, string> current in dict)
		{
			text = text + current.Key + " = " + current.Value + "\n";
		}
		return text;
	}

	/// <summary>
	/// Lowercases the name, turns spaces into underscores and drops other non-alphanumerics, so
	/// "Best Lap Time!" becomes "best_lap_time".
	/// </summary>
	public static string ToAnalyticsName(string name)
	{
		StringBuilder stringBuilder = new StringBuilder();
		for (int i = 0; i < name.Count<char>(); i++)
		{
			char c = char.ToLower(name[i]);
			if (c == ' ')
			{
				stringBuilder.Append('_');
			}
			else if (char.IsLetterOrDigit(c))
			{
				stringBuilder.Append(c);
			}
		}
		return stringBuilder.ToString();
	}

	private static string ToAnalyticsPurchaseId(string purchaseId)
	{
		// Removes the prefix plus one separator character, so the prefix followed by ".coins"
		// becomes "coins". Other ids pass through unchanged.
		if (purchaseId.StartsWith("com.drasania.madskillsmotocross2"))
		{
			return purchaseId.Remove(0, "com.drasania.madskillsmotocross2".Length + 1);
		}
		return purchaseId;
	}
}
