/*
 * Mirrors internal achievement unlocks to Google Play Games. The external ids of unlocks not yet
 * confirmed are kept in a pending set, which is saved to disk after each change. Init sets the
 * file paths and loads the pending set, then registers as the achievement system's external
 * display hook and subscribes to the Google Play unlock results. An unlock made while signed out
 * is only queued. A success callback removes the id, and Update retries whatever is still pending
 * about once a minute while signed in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class ExternalAchievementService : MonoSingleton<ExternalAchievementService>
{
	private const float retrySeconds = 60f;

	/// <summary>
	/// Used as a set, with the external id as both key and value.
	/// </summary>
	private Dictionary<string, object> pendingAchievementUnlocksSet = new Dictionary<string, object>();

	private DateTime latestRetryTime = DateTime.MinValue;

	public string pathProgressDirectory
	{
		get;
		private set;
	}

	public string pathProgressFile
	{
		get;
		private set;
	}

	protected override void Init()
	{
		UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
		this.pathProgressDirectory = Path.Combine(Paths.DocumentsPath, "Progress");
		// The debug setting chooses plain JSON or encrypted storage and also the file extension,
		// so switching it reads a different file.
		if (DebugSettings.instance.useRawUserFiles)
		{
			this.pathProgressFile = Path.Combine(this.pathProgressDirectory, "pending_ext_ach.json");
		}
		else
		{
			this.pathProgressFile = Path.Combine(this.pathProgressDirectory, "pending_ext_ach.msm2");
		}
		this.Load();
		Achievements.Achievement.ShownByExternalService = new Achievements.Achievement.ShownByExternalServiceDelegate(this.AchievementUnlockedListener);
		GPGManager.unlockAchievementSucceededEvent += new Action<string, bool>(this.GooglePlayUnlockSucceeded);
		GPGManager.unlockAchievementFailedEvent += new Action<string, string>(this.GooglePlayUnlockFailed);
		this.VerifyAchievements();
	}

	private void VerifyAchievements()
	{
	}

	/// <summary>
	/// Returns whether the external service was asked to display the unlock. It returns false when
	/// there is no external id, when signed out, or on an exception.
	/// </summary>
	private bool AchievementUnlockedListener(Achievements.Achievement internalAchievement, Achievements.DisplayMode displayMode)
	{
		string externalAchievementId = internalAchievement.externalAchievementId;
		if (externalAchievementId == null)
		{
			return false;
		}
		if (!this.isSignedIn)
		{
			if (!this.pendingAchievementUnlocksSet.ContainsKey(externalAchievementId))
			{
				this.pendingAchievementUnlocksSet.Add(externalAchievementId, externalAchievementId);
				this.Save();
			}
			return false;
		}
		// Nothing is shown when the display mode is None or the achievement is not set to display.
		bool flag = displayMode != Achievements.DisplayMode.None && internalAchievement.display;
		bool result = false;
		try
		{
			result = this.UnlockAchievement(externalAchievementId, flag);
		}
		catch (Exception exception)
		{
			Debug.LogException(exception);
		}
		return result;
	}

	private bool UnlockAchievement(string achievementId, bool displayIt)
	{
		// The id stays pending until the success callback clears it, so a request that fails or
		// gets no reply is retried by Update.
		if (!this.pendingAchievementUnlocksSet.ContainsKey(achievementId))
		{
			this.pendingAchievementUnlocksSet.Add(achievementId, achievementId);
			this.Save();
		}
		PlayGameServices.unlockAchievement(achievementId, displayIt);
		return displayIt;
	}

	private void GooglePlayUnlockSucceeded(string achievementId, bool newlyUnlocked)
	{
		this.UnlockSucceeded(achievementId);
	}

	private void GooglePlayUnlockFailed(string achievementId, string error)
	{
		UnityEngine.Debug.Log("Failed to externally unlock achievement: " + achievementId + " due to: " + error);
	}

	private void GameCenterUnlockSucceeded(string achievementId)
	{
		this.UnlockSucceeded(achievementId);
	}

	private void GameCenterUnlockFailed(string error)
	{
		UnityEngine.Debug.Log("Failed to externally unlock achievement due to: " + error);
	}

	private void UnlockSucceeded(string achievementId)
	{
		if (this.pendingAchievementUnlocksSet.ContainsKey(achievementId))
		{
			this.pendingAchievementUnlocksSet.Remove(achievementId);
			this.Save();
		}
	}

	private void Update()
	{
		// Retries are skipped entirely while the network layer asks for low resource use.
		if (MonoSingleton<TurboNet>.instance.useLowResources)
		{
			return;
		}
		DateTime utcNow = DateTime.UtcNow;
		if (!TimeUtil.IsUpToDate(utcNow, this.latestRetryTime, 60f))
		{
			this.latestRetryTime = utcNow;
			if (this.pendingAchievementUnlocksSet.Count > 0 && this.isSignedIn)
			{
				// Iterates a copy of the keys so the set can change during the loop without
				// breaking enumeration. Retries pass false for display.
				List<string> list = new List<string>(this.pendingAchievementUnlocksSet.Keys);
				foreach (string current in list)
				{
					this.UnlockAchievement(current, false);
				}
			}
		}
	}

	private bool isSignedIn
	{
		get
		{
			return GameService.Binding.isPlayerAuthenticated;
		}
	}

	public void Save()
	{
		try
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary["pendingAchievementUnlocksSet"] = this.pendingAchievementUnlocksSet;
			Directory.CreateDirectory(this.pathProgressDirectory);
			if (DebugSettings.instance.useRawUserFiles)
			{
				new MutableDictionary(dictionary).SaveToFile(this.pathProgressFile);
			}
			else
			{
				ZipUtil.SaveJSONEncrypted(dictionary, this.pathProgressFile);
			}
		}
		catch (Exception ex)
		{
			UnityEngine.Debug.LogError("Could not save ExternalAchievementsService: " + ex);
		}
	}

	public void Load()
	{
		try
		{
			MutableDictionary mutableDictionary = null;
			if (File.Exists(this.pathProgressFile))
			{
				try
				{
					if (DebugSettings.instance.useRawUserFiles)
					{
						mutableDictionary = new MutableDictionary(this.pathProgressFile);
					}
					else
					{
						mutableDictionary = new MutableDictionary(ZipUtil.LoadJSONEncrypted(this.pathProgressFile));
					}
					// A file without the key leaves the set as it was. A read or decrypt failure
					// is logged and also leaves the set unchanged.
					if (mutableDictionary.HasKey("pendingAchievementUnlocksSet"))
					{
						MutableDictionary mutableDictionary2 = (MutableDictionary)mutableDictionary["pendingAchievementUnlocksSet"];
						this.pendingAchievementUnlocksSet = mutableDictionary2.hashtable;
					}
				}
				catch (Exception ex)
				{
					UnityEngine.Debug.LogException(ex);
				}
			}
		}
		catch (Exception ex2)
		{
			UnityEngine.Debug.LogError("Could not load ExternalAchievementsService, \nException: " + ex2);
		}
	}
}
