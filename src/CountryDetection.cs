using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Finds the player's country as a two-letter code like the nation ids ("US", "SE"), from the
/// region the device is set to. countryCode stays null until LocateNow has found one, and also
/// when the device names no country (the invariant region).
/// </summary>
public class CountryDetection : MonoSingleton<CountryDetection>
{
    // RegionInfo's name for the invariant culture's region, which is no country.
    private const string invariantRegionCode = "IV";

    public string countryCode
    {
        get;
        private set;
    }

    /// <summary>
    /// Looks the country up and then calls onLocated, also when no country was found. The lookup
    /// reads the device's setting, so it is done before this returns.
    /// </summary>
    public void LocateNow(Action onLocated)
    {
        try
        {
            string code = RegionInfo.CurrentRegion.TwoLetterISORegionName;
            if (!String.IsNullOrEmpty(code) && code != invariantRegionCode)
            {
                countryCode = code.ToUpperInvariant();
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }

        if (onLocated != null)
        {
            onLocated();
        }
    }

    /// <summary>
    /// Drops a lookup still under way, so its onLocated is never called. LocateNow finishes before
    /// it returns, so there is never one left to drop.
    /// </summary>
    public void StopLocating()
    {
    }
}
