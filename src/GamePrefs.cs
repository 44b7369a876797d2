/*
 * Typed properties over PlayerPrefs keys for social flags, jam round markers, analytics counters
 * and streaks. Setters write straight to PlayerPrefs, and most also set the dirty flag. Save
 * flushes to disk and clears that flag, so isDirty shows whether a Save is pending.
 */
using UnityEngine;

public static class GamePrefs
{
    static private bool dirty = false;
    
    /// <summary>
    /// True after a setter that marks changes, until the next Save.
    /// </summary>
    static public bool isDirty                  { get { return dirty; } }
    
    static public bool isFacebookLiked
    {
        // Booleans are stored as 1 or 0, and any non-zero stored value reads as true.
        get                                     { return (PlayerPrefs.GetInt("liked facebook", 0) != 0);   }
        set 
        { 
            PlayerPrefs.SetInt("liked facebook", value ? 1 : 0); 
            dirty = true; 
        }
    }

    static public bool isTwitterFollowed
    {
        get                                     { return (PlayerPrefs.GetInt("followed twitter", 0) != 0); }
        set 
        {
            PlayerPrefs.SetInt("followed twitter", value ? 1 : 0); 
            dirty = true; 
        }
    }

    static public int? lastEnteredJamRound
    {
        get  
        { 
            // -1 marks unset: reading -1 returns null and writing null stores -1, so a real value
            // of -1 cannot be kept.
            int? prefVal = PlayerPrefs.GetInt("last entered jam round", -1);
            return prefVal == -1 ? null : prefVal;       
        }
        set 
        { 
            PlayerPrefs.SetInt("last entered jam round", value ?? -1); 
        }
    }

    static public int lastNotifiedJamRound
    {
        get  
        { 
            // Returns -1 when the key has never been written.
            int prefVal = PlayerPrefs.GetInt("last notified jam round", -1);
            return prefVal;       
        }
        set 
        { 
            PlayerPrefs.SetInt("last notified jam round", value);
            dirty = true;
        }
    }

    static public int analyticsPremiumRoundsLeft
    {
        get
        {
            // Reads 0 until first written.
            return PlayerPrefs.GetInt("analytics premium rounds left", 0);
        }
        set
        {
            PlayerPrefs.SetInt("analytics premium rounds left", value);
            dirty = true;
        }
    }

    static public int? numFacebookFriends
    {
        get
        {
            int value = PlayerPrefs.GetInt("num facebook friends", -1);
            // Same -1 sentinel: storing 12 reads back 12, and storing null reads back null.
            return value == -1 ? null : (int?)value;
        }
        set
        {
            PlayerPrefs.SetInt("num facebook friends", value ?? -1);
            dirty = true;
        }
    }

    static public int? numTwitterFollowers
    {
        get
        {
            int value = PlayerPrefs.GetInt("num twitter followers", -1);
            return value == -1 ? null : (int?)value;
        }
        set
        {
            PlayerPrefs.SetInt("num twitter followers", value ?? -1);
            dirty = true;
        }
    }        

    static public int winStreak
    {
        get
        {
            return PlayerPrefs.GetInt("win streak", 0);
        }
        set
        {
            PlayerPrefs.SetInt("win streak", value);
            dirty = true;
        }
    }
    
    static public int loseStreak
    {
        get
        {
            return PlayerPrefs.GetInt("lose streak", 0);
        }
        set
        {
            PlayerPrefs.SetInt("lose streak", value);
            dirty = true;
        }
    }

    static public int? numGumblerRaces
    {
        get
        {
            int value = PlayerPrefs.GetInt("num gumbler races", -1);
            return value == -1 ? null : (int?)value;
        }
        set
        {
            PlayerPrefs.SetInt("num gumbler races", value ?? -1);
            dirty = true;
        }
    }
            
    static public void Save()
    {
        // PlayerPrefs.Save writes pending changes to disk; the flag is cleared afterwards, so
        // every write since the last Save counts as saved.
        PlayerPrefs.Save();
        dirty = false;
    }
}
