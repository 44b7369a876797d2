using System;

public static class SyncUtil
{
    /// <summary>
    /// Returns true when local data should win. With server time known, a server timestamp beyond
    /// it is treated as invalid and local wins, while a local timestamp beyond it loses.
    /// </summary>
    public static bool IsLocalNewerThanServer(DateTime local, DateTime server)
    {
        DateTime? s = TimeUtil.serverTimeAccurate;
        if (s != null)
        {
            // Server time is available, use that for syncing.
            if (local <= s && server <= s)
            {
                // Both timestamps are within server time, compare them.
                return local >= server;
            }
            else if (local <= s && server > s)
            {
                // Server timestamp is ahead of server time.
                return true;
            }

            return false;
        }
        else
        {
            // Just compare the two timestamps.
            return local >= server;
        }
    }
}
