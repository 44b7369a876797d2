/*
 * Schedules Android local notifications through EtceteraAndroid, storing each returned handle so
 * CancelAll can cancel them and empty the list. Any exception is logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class LocalNotification
{
	private static List<int> handles = new List<int>();

	public static void Schedule(DateTime when, string text, string action = "")
	{
	    try
	    {
            if (when > DateTime.Now)
            {
                // The cast truncates and the delay is at least 10 seconds, e.g. 3.7 seconds ahead
                // becomes 3 and then 10; times not in the future schedule nothing.
                int seconds = Mathf.Max((int)(when - DateTime.Now).TotalSeconds, 10);
                handles.Add(EtceteraAndroid.scheduleNotification(seconds, "Mad Skills Motocross 2", text, text, action));
            }
        }
        catch (Exception e)
	    {
	        Debug.LogException(e);
	    }
	}

	public static void ClearBadge()
	{
        try
        {
        }
        catch (Exception e)
	    {
	        Debug.LogException(e);
	    }
	}

	public static void CancelAll()
	{
	    try
	    {
            foreach (int handle in handles)
            {
                EtceteraAndroid.cancelNotification(handle);
            }
            // Handles are dropped only after every cancel succeeds; if one throws, the list keeps
            // all of them.
            handles.Clear();
        }
        catch (Exception e)
	    {
	        Debug.LogException(e);
	    }
	}
}
