/*
 * Parses a URL query string into a dictionary. The characters ?, & and = split the text into
 * tokens, and EndQueryStringToken adds each finished key with its value, or with null when there
 * is none. Keys and values are kept exactly as they appear.
 */
using System.Collections.Generic;
using UnityEngine;

public class HTTPUtil
{
	
	public static Dictionary<string, string> ParseQueryString (string queryString)
	{
		Dictionary<string, string> result = new Dictionary<string, string>();
		// A null string yields an empty dictionary.
		if (queryString == null)
		{
			return result;
		}
		
		string key = null;
		
		int keyEndIndex = 0;
		for (int i = 0; i < queryString.Length; i++)
		{
			switch (queryString[i])
			{
			// For "?a=1&b=2", the leading ? adds nothing and each = stores the key; the & and the
			// end of the string add a=1 and b=2.
			case '?':
			case '&':
				EndQueryStringToken(queryString, result, key, keyEndIndex, i);
				key = null;
				keyEndIndex = i + 1;
				break;
			case '=':
				string thisKey = queryString.Substring(keyEndIndex, i - keyEndIndex);
				if (thisKey.Length > 0)
				{
					if (key == null)
					{
						key = thisKey;
					}
					else
					{
						// A second = within one pair ends it: "a=1=2" gives a=1 plus a key 2 with
						// a null value.
						EndQueryStringToken(queryString, result, key, keyEndIndex, i);
						key = null;
					}
				}
					keyEndIndex = i + 1;
				break;
			}
		}
		
		EndQueryStringToken(queryString, result, key, keyEndIndex, queryString.Length);
		return result;
	}
	
	
	private static void EndQueryStringToken (string queryString, Dictionary<string, string> dict, string key, int start, int i)
	{
		string value = queryString.Substring(start, i - start);
		string item1 = null;
		if (value.Length > 0)
		{
			if (key == null)
			{
				key = value;
			}
			else
			{
				item1 = value;
			}
		}
		if (key != null)
		{
			// A key without a value, as in "flag" or "a=", maps to null; a repeated key makes
			// Dictionary.Add throw.
			dict.Add(key, item1);
		}
	}
}
