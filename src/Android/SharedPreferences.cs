/*
 * Read-only wrapper over Java SharedPreferences. Each getter forwards the key and the default to
 * the Java getter of the same type, which returns the default when the key is absent.
 */
using UnityEngine;

namespace Android
{
	public class SharedPreferences
        : Object
	{
		public SharedPreferences(AndroidJavaObject raw)
            :base(raw)
		{

		}
	

		public bool GetBoolean(string key, bool defValue) {
			return raw.Call<bool>("getBoolean", key, defValue);
		}

		public float GetFloat(string key, float defValue) {
			return raw.Call<float>("getFloat", key, defValue);
		}
	
		public int GetInt(string key, int defValue) {
			return raw.Call<int>("getInt", key, defValue);
		}

		public long GetLong(string key, long defValue) {
			return raw.Call<long>("getLong", key, defValue);
		}

		public string GetString(string key, string defValue) {
			return raw.Call<string>("getString", key, defValue);
		}

		/// <summary>
		/// Checks only whether the key exists, so callers can tell a stored value that equals the
		/// default from a missing key.
		/// </summary>
		public bool Contains(string key) {
			return raw.Call<bool>("contains", key);
		}
	}
}
