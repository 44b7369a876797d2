// Stands in for Prime31's Etcetera Android plug-in (local notifications): scheduling only hands out ids, nothing is shown.
public static class EtceteraAndroid
{
	static int lastId;

	/// <summary>Returns the notification's id, for cancelNotification.</summary>
	public static int scheduleNotification(long secondsFromNow, string title, string subtitle, string tickerText, string extraData)
	{
		return ++lastId;
	}

	public static void cancelNotification(int notificationId) { }
}
