/*
 * Keeps one account's identity fields together with at most one credentials object per credential
 * type, stored in a dictionary keyed by type. MergeIn folds a newer copy of the same account into
 * this one. Save writes the fields and every credential's playerId and alias as encrypted JSON.
 * Load reads the file back, either as encrypted JSON or as plain JSON, and rebuilds each
 * credential by reflection from its stored type name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Drasania.Net
{
	public class User
	{
		/// <summary>
		/// Keyed by type, so adding credentials of a type already present replaces the old entry
		/// rather than adding a second one.
		/// </summary>
		protected IDictionary<Type, Credentials> credentialsDict;
		
		public string userId { get; protected set; }
		public string password { get; protected set; }
		public string name { get; set; }
		public string username { get; set; }

		public User()
		{
			credentialsDict = new Dictionary<Type, Credentials>();
		}

		public User(string userId, string password, string username, string name, Credentials credentials)
		{
			credentialsDict = new Dictionary<Type, Credentials>();
			// The key is the runtime type here, while the generic methods use typeof(T), so they
			// find this entry only when T is exactly that runtime type.
			credentialsDict[credentials.GetType()] = credentials;
			
			this.userId = userId;
			this.password = password;
			this.name = name;
			this.username = username;
		}

		public void MergeIn(User user)
		{
			// On a userId mismatch the error is logged and this user is left completely unchanged.
			if (userId != user.userId)
			{
				Debug.LogError("The mergee user's userId (" + user.userId + ") is not the same as this user's userId (" + userId + "). Cannot merge.");
				return;
			}

			// Incoming values overwrite the current ones even when they are null.
			password = user.password;
			name = user.name;
			username = user.username;

			// Credentials of the same type are replaced by the incoming ones, and types that only
			// this user holds are kept.
			foreach (var pair in user.credentialsDict)
				credentialsDict[pair.Key] = pair.Value;
		}

		public bool LogOut<T>() where T : class, Credentials
		{
			return credentialsDict.Remove(typeof(T));
		}

		public bool IsLoggedIn<T>() where T : class, Credentials
		{
			return credentialsDict.ContainsKey(typeof(T));
		}

		public bool HasAnyCredentials()
		{
			return credentialsDict.Count > 0;
		}

		public T GetCredentials<T>() where T : class, Credentials
		{
			// Returns null when no credentials are stored under exactly typeof(T).
			if (IsLoggedIn<T>())
				return (T)credentialsDict[typeof(T)];

			return default(T);
		}

		public void AddCredentials<T>(T credential) where T : class, Credentials
		{
			credentialsDict[typeof(T)] = credential;
		}

		public void Save(string filepath)
		{
			try
			{
				Dictionary<string, object> dict = new Dictionary<string, object>();

				dict.Add("userId", userId);
				dict.Add("password", password);
				dict.Add("name", name);
				dict.Add("username", username);

				Dictionary<string, object> credentialsInnerDict = new Dictionary<string, object>();
				foreach (var pair in credentialsDict)
				{
					var credentials = (IdProviderCredentials)pair.Value;
					// Each credential is stored under its type's full name with only playerId and
					// alias, the two values Load passes back to the constructor.
					credentialsInnerDict.Add(pair.Key.FullName, new Dictionary<string, object> { { "playerId", credentials.playerId }, { "alias", credentials.alias } });
				}

				dict.Add("credentials", credentialsInnerDict);

				// Creates the parent folder first, so saving into a folder that does not exist yet
				// still works.
				System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(filepath));
				// Encrypted like the private profile, so the password is not kept in plain text.
				ZipUtil.SaveJSONEncrypted(dict, filepath);
			}
			catch (Exception err)
			{
				// Failures are only logged, and the caller gets no indication of them.
				Debug.LogError("Could not save User: " + err);
			}
		}

		public static User Load(string filepath)
		{
			string text = null;

			try
			{
				// A missing file returns null without logging anything.
				if (!System.IO.File.Exists(filepath))
					return null;

				text = System.IO.File.ReadAllText(filepath);

				// A login saved in plain JSON before logins were encrypted is still read.
				Dictionary<string, object> dict = text.StartsWith("{") ? JSON.DeserializeString(text) : ZipUtil.LoadJSONEncrypted(filepath);

				User user = new User();
				user.userId = dict.GetRequiredValue<string>("userId");
				user.password = dict.GetRequiredValue<string>("password");
				user.name = dict.GetValue<string>("name");
				user.username = dict.GetRequiredValue<string>("username");

				var credentialsInnerDict = dict.GetRequiredValue<Dictionary<string, object>>("credentials");
				foreach (var pair in credentialsInnerDict)
				{
					var credentials = (Dictionary<string, object>)pair.Value;
					// Builds each credential by reflection through a constructor that takes
					// playerId and alias, in that order.
					user.credentialsDict[Type.GetType(pair.Key)] = (Credentials)Activator.CreateInstance(Type.GetType(pair.Key), credentials.GetRequiredValue<string>("playerId"), credentials.GetValue<string>("alias"));
				}

				return user;
			}
			catch (Exception err)
			{
				// Any parse or reflection failure is logged and yields null, the same result a
				// caller gets for a missing file.
				Debug.LogError("Could not load User.\nException: " + err);
				return null;
			}
		}
	}
}
