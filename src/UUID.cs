using System;
using UnityEngine;


/// <summary>
/// Builds identifiers of the form prefix-a-deviceID-ticks-random. For example, Generate("track")
/// gives "track-a-", then the device ID, then ticks as 16 hex digits and a random value as 8 hex
/// digits. With no prefix, the result starts at "a-".
/// </summary>
public static class UUID
{
	static string device = null;

	public static string deviceID
	{
		get
		{
			if (device == null)
				device = SystemInfo.deviceUniqueIdentifier;
			return device;
		}
	}

    public static string Generate(string prefix = null)
    {
        string separator = "-";
        if (String.IsNullOrEmpty(prefix))
        {
            prefix = String.Empty;
            separator = String.Empty;
        }

        string version = "a";
        long ticks = TimeUtil.serverTimeIfAvailable.Ticks;
        // Negative values are formatted as 8-digit two's-complement hex.
        int random = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
        
        string uuid = String.Format("{0}{1}{2}-{3}-{4:x16}-{5:x8}", prefix, separator, version, deviceID, ticks, random);
        return uuid;
    }

    public static String Timestamp()
    {
        long ticks = TimeUtil.serverTimeIfAvailable.Ticks;
        String timestamp = String.Format("{0:x16}", ticks);
        return timestamp;
    }
}
