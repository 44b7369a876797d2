/*
 * Collects player state for analytics and keeps a few analytics counters in GamePrefs. Init
 * subscribes to purchase saves and takes a first snapshot. IsTimeToUpdateSessionUserProperties
 * lets callers rebuild the snapshot about every 20 seconds at most. The snapshot turns career
 * progress, race jam ranks, social counts, bike upgrades, rocket and premium counts and profile
 * location into string properties. The other methods track streaks, spent premium rounds and the
 * last played track, and name the current game mode.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Drasania.Net;

public static class GameAnalytics
{
    /// <summary>
    /// Minimum interval between session property snapshots.
    /// </summary>
    private const double UserPropertiesUpdateSeconds = 20.0;

    private static string lastPlayedTrack = "unknown";
    /// <summary>
    /// MinValue makes the first IsTimeToUpdateSessionUserProperties check return true.
    /// </summary>
    private static DateTime lastUserPropertiesUpdate = DateTime.MinValue;

    public static void Init()
    {
        // listen for saved purchases
        Purchases.instance.purchaseSaveListener += TrackPurchasesSaved;

        // update session user properties
        UpdateSessionUserProperties();
    }

    public static bool IsTimeToUpdateSessionUserProperties()
    {
        DateTime now = DateTime.UtcNow;
        DateTime nextScheduledUpdate = lastUserPropertiesUpdate.AddSeconds(UserPropertiesUpdateSeconds);
        // A last update at time t gives true only after t + 20 s. The second test also gives true
        // if the clock now reads earlier than t, so a clock moved backwards cannot hold updates
        // off.
        return now > nextScheduledUpdate || now < lastUserPropertiesUpdate;
    }

    public static void UpdateSessionUserProperties()
    {
        // The timestamp is set first, so the interval restarts at the start of every rebuild.
        lastUserPropertiesUpdate = DateTime.UtcNow;

        // career
        int tracksCompleted;
        int tracksAced;
        Divisions.instance.CountCompletedTracks(out tracksCompleted, out tracksAced);

        long? globalRank = null;
        long? divisionRank = null;
        long? nationalRank = null;
        long? regionalRank = null;
        // Ranks default to null and percents to 100, so without a cached jam round the rank
        // properties are left out below.
        float globalRankPercent = 100f;
        float divisionRankPercent = 100f;
        float nationalRankPercent = 100f;
        float regionalRankPercent = 100f;

        JamRound jamRound = null;
        JamDivision jamDivision = null;

        // race jam
        if (TurboNet.instance.IsAuthenticated())
        {
            JamManager jamManager = TurboNet.instance.jamManager;
            jamRound = jamManager.cachedJamRound.Get();
            if (jamRound != null)
            {
                jamDivision = jamManager.jamDivision;

                globalRank = jamDivision.lastGlobalRank;
                divisionRank = jamDivision.lastDivisionRank;
                nationalRank = jamDivision.lastNationalRank;
                regionalRank = jamDivision.lastRegionalRank;

                globalRankPercent = CalcRankPercent(globalRank, jamDivision.lastGlobalNumScores);
                divisionRankPercent = CalcRankPercent(divisionRank, jamDivision.lastDivisionNumScores);
                nationalRankPercent = CalcRankPercent(nationalRank, jamDivision.lastNationalNumScores);
                regionalRankPercent = CalcRankPercent(regionalRank, jamDivision.lastRegionalNumScores);
            }
        }

        // social
        int? numFacebookFriends = GamePrefs.numFacebookFriends;
        int? numTwitterFollowers = GamePrefs.numTwitterFollowers;
        // Social info counts as loaded when either count is known; in the total, an unknown count
        // adds 0.
        bool didLoadSocialInfo = numFacebookFriends.HasValue || numTwitterFollowers.HasValue;
        int numSocialFollowers = (numFacebookFriends.HasValue ? numFacebookFriends.Value : 0)
            + (numTwitterFollowers.HasValue ? numTwitterFollowers.Value : 0);

        // bike upgrades
        AchievementSystem achievementSystem = AchievementSystem.instance;
        Achievements.Achievement bikeAchievement = null;
        int numBikeUpgrades = 0;
        // Records the highest unlocked bike index from 1 to 6, not how many are unlocked; with
        // bike1 and bike3 unlocked the value is 3.
        for (int bikeIndex = 1; bikeIndex < 7; ++bikeIndex)
        {
            bikeAchievement = achievementSystem.GetAchievement("bike" + bikeIndex);
            if (bikeAchievement != null && bikeAchievement.unlocked)
                numBikeUpgrades = bikeIndex;
        }

        // profile
        PublicProfile myProfile = PublicProfile.GetMe();

        // private profile
        PrivateProfile privProf = PrivateProfile.instance;

        // purchases
        Purchases purchases = Purchases.instance;

        // These jam totals come from the private profile and are added below only when
        // authenticated.
        long totalNumPlayedJamRounds = privProf.numPlayedJamRounds;
        long? lastJamRoundPlayed = privProf.lastPlayedJamRound;
        long totalJamAttempts = privProf.totalJamAttempts;

        // session user properties
        Dictionary<string, string> userProps = new Dictionary<string, string>();
        userProps["career.tracks.completed"] = tracksCompleted.ToString();
        userProps["career.tracks.aced"] = tracksAced.ToString();
        userProps["bike.unlocked"] = numBikeUpgrades.ToString();
        userProps["rockets.available"] = purchases.GetNumberOfAvailableRockets().ToString();
        userProps["rockets.bought"] = purchases.GetNumberOfBoughtRockets().ToString();
        userProps["rockets.free"] = purchases.GetNumberOfFreeRockets().ToString();
        userProps["controls.throttle"] = Config.instance.useAutoThrottle ? "auto" : "regular";
        userProps["controls.has_joystick"] = Config.instance.wasJoystickConnected.ToString();
        userProps["android.version_code"] = Game.androidVersionCode.ToString();

        // Premium counts, jam totals, division, ranks and profile location are each added only
        // when their source exists, so the set of properties varies between snapshots.
        if (jamRound != null)
        {
            userProps["premium.available"] = jamRound.premiumRoundsLeft.ToString();
            userProps["premium.bought"] = privProf.premiumRoundsBought.ToString();
            userProps["premium.free"] = privProf.premiumRoundsFree.ToString();
        }

        if (didLoadSocialInfo)
        {
            userProps["social.num_friends"] = numSocialFollowers.ToString();
        }

        if (TurboNet.instance.IsAuthenticated())
        {
            userProps["jam.num_played_rounds"] = totalNumPlayedJamRounds.ToString();
            userProps["jam.total_attempts"] = totalJamAttempts.ToString();

            if (lastJamRoundPlayed.HasValue)
            {
                userProps["jam.last_played_round"] = lastJamRoundPlayed.ToString();
            }
        }

        if (jamDivision != null)
        {
            userProps["jam.division"] = jamDivision.division.ToString();
        }

        if (globalRank.HasValue)
        {
            userProps["jam.rank.global"] = globalRank.ToString();
            userProps["jam.rank.percent.global"] = globalRankPercent.ToString();
        }

        if (divisionRank.HasValue)
        {
            userProps["jam.rank.division"] = divisionRank.ToString();
            userProps["jam.rank.percent.division"] = divisionRankPercent.ToString();
        }

        if (nationalRank.HasValue)
        {
            userProps["jam.rank.nation"] = nationalRank.ToString();
            userProps["jam.rank.percent.nation"] = nationalRankPercent.ToString();
        }

        if (regionalRank.HasValue)
        {
            userProps["jam.rank.region"] = regionalRank.ToString();
            userProps["jam.rank.percent.region"] = regionalRankPercent.ToString();
        }

        if (myProfile.nation != null)
        {
            userProps["profile.nation"] = myProfile.nation.id;
        }

        if (myProfile.region != null)
        {
            userProps["profile.region"] = myProfile.region.id;
        }
    }

    private static float CalcRankPercent(long? rank, long? numScores)
    {
        // Rank as a share of all scores: rank 25 of 200 gives 12.5. A missing rank, a missing
        // score count or zero scores gives 100.
        if (rank.HasValue && numScores.HasValue && numScores.HasValue && numScores.Value > 0)
            return 100f * ((float)rank.Value / (float)numScores.Value);

        return 100f;
    }

    public static void SetLastPlayedTrack(GameSystem.GameMode gameMode, TrackDescriptor track)
    {
        string trackNumber = track.ToTrackNumberName();

        // Career and attack keys combine mode, division file name and track number; challenge and
        // jam keys leave out the division. Any other mode keeps the previous value.
        if (gameMode == GameSystem.GameMode.Career)
            lastPlayedTrack = "career." + track.division.filename + "." + trackNumber;

        else if (gameMode == GameSystem.GameMode.ReplayAttack)
            lastPlayedTrack = "attack." + track.division.filename + "." + trackNumber;

        else if (gameMode == GameSystem.GameMode.Challenge)
            lastPlayedTrack = "challenge." + trackNumber;

        else if (gameMode == GameSystem.GameMode.Jam)
            lastPlayedTrack = "jam." + trackNumber;
    }

    public static void UpdateWinLoseStreak(bool didWin)
    {
        // A win resets the losing streak, and a loss resets the winning streak. E.g. 3 wins then a
        // loss gives 0 and 1. Both streaks are saved together.
        int winStreak = GamePrefs.winStreak;
        int loseStreak = GamePrefs.loseStreak;

        if (didWin)
        {
            ++winStreak;
            loseStreak = 0;
        }
        else
        {
            winStreak = 0;
            ++loseStreak;
        }

        Dictionary<string, string> eventData = new Dictionary<string, string>();
        eventData["winning_streak"] = winStreak.ToString();
        eventData["losing_streak"] = loseStreak.ToString();

        GamePrefs.winStreak = winStreak;
        GamePrefs.loseStreak = loseStreak;
        GamePrefs.Save();
    }

    public static void UpdateLoginStatus(User user)
    {
        Dictionary<string, string> userProps = new Dictionary<string, string>();
    }

    public static void SpendPremiumRounds(JamRound round)
    {
        int oldPremiumRoundsLeft = GamePrefs.analyticsPremiumRoundsLeft;

        // Writes only when the count changed. The stored value is the baseline for the next call,
        // and rounds spent is the old count minus the new one.
        if (oldPremiumRoundsLeft != round.premiumRoundsLeft)
        {
            int premiumRoundsSpent = (int)(oldPremiumRoundsLeft - round.premiumRoundsLeft);
            GamePrefs.analyticsPremiumRoundsLeft = (int)round.premiumRoundsLeft;
            GamePrefs.Save();
        }
    }

    public static string GetGameModeName()
    {
        GameSystem.GameMode gameMode;
        // Before a GameSystem exists, the mode comes from GameMode.chosenMode.
        if (GameSystem.hasInstance) // if game started
            gameMode = GameSystem.instance.gameMode;
        else // if game hasn't started yet
            gameMode = GameMode.chosenMode;

        switch (gameMode)
        {
            case GameSystem.GameMode.Career: return "career";
            case GameSystem.GameMode.ReplayAttack: return "attack";
            case GameSystem.GameMode.Jam: return "jam";
            case GameSystem.GameMode.Challenge: return "challenge";
        }

        // Modes without a case map to "unknown".
        return "unknown";
    }

    // rockets used since the previous save
    private static void TrackPurchasesSaved()
    {
        long numRocketsUsed = Purchases.instance.GetNumberOfUsedRockets();
        long prevNumRocketsUsed = Purchases.instance.GetPreviousNumberOfUsedRockets();
        // Runs on each purchase save registered in Init; the long difference is cast to int.
        int diff = (int)(numRocketsUsed - prevNumRocketsUsed);
    }
}
