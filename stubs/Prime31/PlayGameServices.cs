// Stands in for Prime31's Google Play Game Services plug-in (PlayGameServices, GPGManager, GPGPlayerInfo):
// one local player who is signed in on request; achievement unlocks are kept in memory.
using System;
using System.Collections.Generic;

public class GPGPlayerInfo
{
	public string playerId;
	public string name;
}

/// <summary>The plug-in's events; the Java side raised them, here PlayGameServices does, at once.</summary>
public static class GPGManager
{
	public static event Action<string> authenticationSucceededEvent;
	public static event Action<string> authenticationFailedEvent;
	public static event Action<string, bool> unlockAchievementSucceededEvent;
	public static event Action<string, string> unlockAchievementFailedEvent;

	internal static void RaiseAuthenticationSucceeded(string playerId) { authenticationSucceededEvent?.Invoke(playerId); }
	internal static void RaiseUnlockAchievementSucceeded(string id, bool newlyUnlocked) { unlockAchievementSucceededEvent?.Invoke(id, newlyUnlocked); }
	internal static void RaiseUnlockAchievementFailed(string id, string error) { unlockAchievementFailedEvent?.Invoke(id, error); }
}

public static class PlayGameServices
{
	/// <summary>The one local player; the host may rename it before the game signs in.</summary>
	public static readonly GPGPlayerInfo localPlayer = new GPGPlayerInfo { playerId = "local-player", name = "Player" };

	static bool signedIn;
	static readonly HashSet<string> unlockedAchievements = new HashSet<string>();

	public static bool isSignedIn() { return signedIn; }

	/// <summary>Signs the local player in and raises the success event before returning.</summary>
	public static void authenticate()
	{
		signedIn = true;
		GPGManager.RaiseAuthenticationSucceeded(localPlayer.playerId);
	}

	public static void signOut() { signedIn = false; }

	/// <summary>Null while signed out, as the plug-in answers.</summary>
	public static GPGPlayerInfo getLocalPlayerInfo() { return signedIn ? localPlayer : null; }

	public static void showAchievements() { }

	/// <summary>Kept in memory; the success event says whether it is new. Signed out, it fails.</summary>
	public static void unlockAchievement(string achievementId, bool showsCompletionNotification)
	{
		if (!signedIn)
		{
			GPGManager.RaiseUnlockAchievementFailed(achievementId, "not signed in");
			return;
		}
		GPGManager.RaiseUnlockAchievementSucceeded(achievementId, unlockedAchievements.Add(achievementId));
	}
}
