/*
 * Holds the player's public profile as a lazily created singleton that loads itself from disk and
 * registers with the Synchronizer. AsDictionary and FromDictionary map between fields and the
 * stored form: known fields sit under a "version1" key, and other top-level keys are kept in
 * unknownData and written back. Save and Load pick plain JSON or an encrypted file from the same
 * debug setting. Merge keeps whichever side is newer by modification date.
 */
using UnityEngine;
using Drasania.Net;
using System.Collections.Generic;
using System.IO;
using System;

public class PublicProfile : Profile, Synchronizable
{
	private static PublicProfile myself = null;

	private BikeSkin m_bikeSkin	= null;
	private int m_bikeClass;

	public BikeSkin bikeSkin
	{
		get
		{
			// Created on first read, so the getter never returns null: parts 0,0 and an empty
			// plate text.
			if (m_bikeSkin == null)
			{
				// create default skin
				Debug.Log("Public profile has no skin. Creating default skin.");
				m_bikeSkin = new BikeSkin(0, 0);
				m_bikeSkin.numberPlateText = string.Empty;
			}
			return m_bikeSkin;
		}

		set
		{
			m_bikeSkin = value;
		}
	}

	public int bikeClass
	{
		get { return m_bikeClass; }
		set
		{
			// Skin parts are only rebuilt when the class changes; FromDictionary writes
			// m_bikeClass directly and so skips this.
			if (m_bikeClass != value)
			{
				m_bikeClass = value;
				RefreshSkin();
			}
		}
	}

	public BikeSound.RiderVoice voice = BikeSound.RiderVoice.Male;
	public int following;
	public int followers;

	DateTime modificationDate = DateTime.MinValue;

	Dictionary<string, object> unknownData = new Dictionary<string, object>();

	public void RefreshSkin()
	{
		bikeSkin.ChangeParts(m_bikeClass, "bike");
	}

	public static PublicProfile GetMe()
	{
		if (myself == null)
		{
			myself = new PublicProfile();
			// The default name is set before Load, so a saved name replaces it, while a stored
			// null keeps it through the ?? in FromDictionary.
			myself.name = "You";
			myself.Load();

			// let this class register itself with the Synchronizer
			// this means that we don't have to handle the syncing here...
			MonoSingleton<Synchronizer>.instance.AddSynchronizeable(myself);
		}
		return myself;
	}

	public static void DestroyMe()
	{
		// Unregisters and drops the instance, so the next GetMe builds a fresh one from disk.
		if (myself != null)
		{
			MonoSingleton<Synchronizer>.instance.RemoveSynchronizeable(myself);
			myself = null;
		}

	}

	public Profile ToProfile()
	{
		return new Profile(this);
	}

	public void CopyFromUser(User user)
	{
		if (user == null)
		{
			return;
		}

		userId = user.userId;
		name = user.username;
	}
	
	public void UpdateModificationDateAndSave()
	{
		// Call after local edits: the newer date is what lets Merge prefer this copy over the
		// server's.
		modificationDate = TimeUtil.serverTimeIfAvailable;

		Save();
	}

	public static string GetSaveDirectoryPath()
	{
		return Path.Combine(Paths.DocumentsPath, "Progress");
	}

	public static string GetSaveFilePath()
	{
		if (DebugSettings.instance.useRawUserFiles)
		{
			return Path.Combine(GetSaveDirectoryPath(), "public_profile.json");
		}
		else
		{
			return Path.Combine(GetSaveDirectoryPath(), "public_profile.msm2");
		}
	}

	void Load()
	{
		// Reset to DateTime.MinValue, the earliest date, which stays when no file exists or
		// reading fails; exceptions are logged, not rethrown, and fields read before a failure
		// keep their new values.
		modificationDate = DateTime.MinValue;
		try
		{
			string saveFile = GetSaveFilePath();
			if (File.Exists(saveFile))
			{
				MutableDictionary dictionary;
				if (DebugSettings.instance.useRawUserFiles)
				{
					dictionary = new MutableDictionary(saveFile);
				}
				else
				{
					dictionary = new MutableDictionary(ZipUtil.LoadJSONEncrypted(saveFile));
				}

				FromDictionary(dictionary.hashtable);
			}
		}
		catch (Exception ex)
		{
			Debug.LogError("Failed to load player profile.");
			Debug.LogException(ex);
		}
	}

	public string identifier
	{
		get { return "public-profile"; }
	}

	public bool isPublic
	{
		get { return true; }
	}

	public Dictionary<string,object> AsDictionary()
	{
		Dictionary<string, object> version1 = new Dictionary<string,object>();
		version1["userId"] = userId;
		version1["name"] = name;
		// Region is only written along with a nation, since FromDictionary looks regions up
		// through the nation.
		if (nation != null)
		{
			version1["nation"] = nation.id;
			if (region != null)
			{
				version1["region"] = region.id;
			}
		}
		version1["following"] = following;
		version1["followers"] = followers;
		version1["twitterId"] = twitterId;
		version1["twitterHandle"] = twitterHandle;
		version1["facebookId"] = facebookId;
		version1["division"] = division;
		version1["skin"] = bikeSkin.ToDictionary();
		version1["bike class"] = m_bikeClass;
		version1["modification date"] = modificationDate.Ticks;

		Dictionary<string, object> res = new Dictionary<string, object>();
		res["version1"] = version1;

		// include unknown data, must not overwrite
		foreach (var pair in unknownData)
		{
			// unknownData never holds "version1", because FromDictionary and Merge only store
			// other keys, so this can't replace the current data.
			res[pair.Key] = pair.Value;
		}
		
		return res;
	}

	public void FromDictionary(Dictionary<string, object> dictionary)
	{
		foreach (var pair in dictionary)
		{
			if (pair.Key == "version1")
			{
				MutableDictionary mutableDict = new MutableDictionary((Dictionary<string,object>)pair.Value);
				userId = (string) mutableDict["userId"];
				name = (string) mutableDict["name"] ?? name;
				nation = Nation.GetNation((string) mutableDict["nation"]);
				if (nation != null)
				{
					region = nation.GetRegion((string) mutableDict["region"]);
				}
				following = (int) mutableDict["following"];
				followers = (int) mutableDict["followers"];
				twitterId = (string) mutableDict["twitterId"];
				twitterHandle = (string) mutableDict["twitterHandle"];
				facebookId = (string) mutableDict["facebookId"];
				division = (int) mutableDict["division"];

				// Optional values are reset first so a record without them can't leave the
				// previous class or skin in place; a null skin becomes the default through the
				// bikeSkin getter. modificationDate gets no such reset and keeps its old value
				// when the key is absent.
				m_bikeClass = Bike.defaultClass;
				m_bikeSkin = null;

				if (mutableDict.HasKey("bike class"))
				{
					m_bikeClass = (int)mutableDict["bike class"];
				}
				if (mutableDict.HasKey("skin"))
				{
					m_bikeSkin = new BikeSkin((MutableDictionary) mutableDict["skin"]);
				}
				if (mutableDict.HasKey("modification date"))
				{
					var ticks = (long) mutableDict["modification date"];
					modificationDate = new DateTime(ticks);
				}
			}
			else
			{
				// keep unknown data

				unknownData[pair.Key] = pair.Value;
			}
		}
	}

	public void Save()
	{
		if (DebugSettings.instance.useRawUserFiles)
		{
			new MutableDictionary(AsDictionary()).SaveToFile(GetSaveFilePath());
		}
		else
		{
			ZipUtil.SaveJSONEncrypted(AsDictionary(), GetSaveFilePath());
		}
	}

	// return true for experience updates
	public bool Merge(Dictionary<string, object> server)
	{
		bool localHigherXP = false;

		Dictionary<string, object> server_dict = server.GetRequiredValue<Dictionary<string, object>>("version1");

		MutableDictionary mutableDict = new MutableDictionary(server_dict);

		// A missing server date becomes DateTime.MaxValue, the latest possible date.
		long modticks = mutableDict["modification date"].WithDefault(DateTime.MaxValue.Ticks);
		DateTime serverModificationDate = new DateTime(modticks);

		if (SyncUtil.IsLocalNewerThanServer(modificationDate, serverModificationDate))
		{
			// True only when local wins and the dates differ, so equal dates report no update.
			if (modificationDate != serverModificationDate)
			{
				localHigherXP = true;
			}

			// keep local
			// don't throw away the data though, so save it as unknown data
			
			foreach (var pair in server)
			{
				// Server keys beyond "version1" are kept as unknown data so the next Save writes
				// them back.
				if (pair.Key != "version1")
				{
					unknownData[pair.Key] = pair.Value;
				}
			}
		}
		else
		{
			FromDictionary(server);
		}

		return localHigherXP;
	}

	public void Wipe()
	{
		try
		{
			// Deleting the file and reloading only resets modificationDate; other in-memory fields
			// keep their values, and any exception is ignored.
			File.Delete(GetSaveFilePath());
			Load();
		}
		catch
		{}
    }
}
