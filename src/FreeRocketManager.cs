/*
 * Grants at most one free rocket per UTC day of the year, and one more for a win on a day, storing
 * the last grant days as JSON inside a zip in the documents folder. State loads lazily on the
 * first call, and Save rewrites the zip after each grant. The daily grant also waits ten minutes
 * after the previous grant in the same session.
 */
using System;
using UnityEngine;

public static class FreeRocketManager
{
	/// <summary>
	/// Day-of-year values, 1 to 366; 0 means none.
	/// </summary>
	private static int dailyFreeRocketDayOfYear;
	private static int dailyWinRocketDayOfYear;
	private static bool loaded;
	
	/// <summary>
	/// Set by Load; Save needs it, so it loads first.
	/// </summary>
	private static string zipPath;
	private static readonly string fileName = "frm.json";
	
	private static void Load()
	{
		// Set first so the Save call below does not re-enter Load.
		loaded = true;
		
		zipPath = System.IO.Path.Combine(Paths.DocumentsPath, "frm.msm2");

		if (System.IO.File.Exists(zipPath))
		{
			try
			{
				using (System.IO.FileStream fs = System.IO.File.OpenRead(zipPath))
				using (System.IO.MemoryStream json_ms = new System.IO.MemoryStream())
				{
					if (!ZipUtil.UnpackFile(fileName, fs, json_ms))
					{
						Debug.LogError("Failed to extract: " + fileName);
					}

					json_ms.Seek(0, System.IO.SeekOrigin.Begin);

					MutableDictionary d = new MutableDictionary(json_ms);

					// If reading fails before these are set, they stay 0, which never equals a day
					// of year, so the next call grants.
					dailyFreeRocketDayOfYear = d["dailyFreeRocketDayOfYear"];
					dailyWinRocketDayOfYear = d["dailyWinRocketDayOfYear"];
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}
		else
		{
			// Without a file, today counts as already given for the daily rocket; the win rocket
			// is still open.
			int day = DateTime.UtcNow.DayOfYear;
			dailyFreeRocketDayOfYear = day;
			dailyWinRocketDayOfYear = 0; // 0 indicates you haven't won today!
			Save();
		}
	}
	
	private static void Save()
	{
		if (!loaded)
			Load();


		try
		{
			MutableDictionary d = new MutableDictionary();
			d["dailyFreeRocketDayOfYear"] = dailyFreeRocketDayOfYear;
			d["dailyWinRocketDayOfYear"] = dailyWinRocketDayOfYear;

			string contentToZip = d.Serialize();
			using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
			{
				System.IO.StreamWriter sw = new System.IO.StreamWriter(ms);
				sw.Write(contentToZip);
				sw.Flush();
				// Rewinds so PackFile reads the JSON from the start.
				ms.Seek(0, System.IO.SeekOrigin.Begin);

				// Create truncates, so a shorter new zip leaves none of the old file's tail bytes
				// in place.
				using (System.IO.FileStream fs = System.IO.File.Create(zipPath))
				{
					if (!ZipUtil.PackFile(fileName, ms, fs))
					{
						Debug.LogError("Failed to pack file: " + fileName);
					}
				}
			}
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
	}

    private static float lastRewardTimeSinceStartupForDaily = -1;
    public static void TryGetDailyFreeRocket()
    {
		if (!loaded)
			Load();

        // if maybe the user scored two consecutive races, don't double give. We prefer to allow second giving after the time interval, though.
        if (lastRewardTimeSinceStartupForDaily > 0 && Time.realtimeSinceStartup - lastRewardTimeSinceStartupForDaily < 10*60)
        {
            return;
        }

        if (DateTime.UtcNow.DayOfYear != dailyFreeRocketDayOfYear)
        {
            dailyFreeRocketDayOfYear = DateTime.UtcNow.DayOfYear;
            Purchases.instance.AddFreeRockets(1, "daily_rocket");
            Purchases.instance.Save();
            Show("每日奖励", "你已获得一个火箭");

            lastRewardTimeSinceStartupForDaily = Time.realtimeSinceStartup;

            Save();
        }
    }

    public static void TryGetDailyWinRocket()
    {
		if (!loaded)
			Load();

		if (DateTime.UtcNow.DayOfYear != dailyWinRocketDayOfYear)
        {
            dailyWinRocketDayOfYear = DateTime.UtcNow.DayOfYear;
            Purchases.instance.AddFreeRockets(1, "daily_win");
			Purchases.instance.Save();
            Show("每日奖励", "你已获得一个火箭！");

            Save();
        }
    }

    private static void Show(string text, string subText)
    {
        AchievementDisplay.instance.ShowDailyRocket(text, subText);
    }
}
